/*
 * Integration tests that run stored procedures and connection scopes over System.Data.SqlClient
 * against the database of the default connection string. DatabaseFixture creates the TestItem
 * table and the procedures once per test class. The tests send query objects through the SQL
 * Server executor from QueryObjectExecutor.Factory, which calls OnCompleted with either the
 * results or the affected row count. Other tests check that scopes of the same name nest through
 * ConnectionScopeBase.Current, that LowDeadlockPriorityScope changes what GetDeadlockPriority
 * returns, and that DocumentDalc takes the connection of its scope.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using Jalmevo.Shared.ConnectionScope;
using Jalmevo.Shared.ConnectionScope.Exceptions;
using Jalmevo.Shared.Interfaces;
using Jalmevo.Shared.QueryObjects;
using Jalmevo.Shared.QueryObjects.BE;
using Jalmevo.Shared.QueryObjects.Interfaces;
using RalleTro.WELTERIX.Common.DALC;
using Xunit;

namespace Jalmevo.Shared.Tests
{
    /// <summary>Таблица и процедуры тестов, созданные одним пакетом через SQL Server stand-in (диалект MariaDB)</summary>
    public class DatabaseFixture
    {
        public DatabaseFixture()
        {
            using (var scope = new SimpleConnectionScope())
            using (var command = scope.Connection.CreateCommand())
            {
                // One batch using CREATE OR REPLACE, so each run starts from an empty table.
                // Procedure parameters are named like the @-names the tests pass, minus the @.
                // GetItem returns two result sets, GetDeadlockPriority reads a session variable,
                // and RaiseDeadlock signals error 1213.
                command.CommandText = @"
CREATE OR REPLACE TABLE TestItem (Id CHAR(36) PRIMARY KEY, Number INT, Big BIGINT, Flag BOOLEAN, Name LONGTEXT, Body LONGBLOB, Created DATETIME);
CREATE OR REPLACE PROCEDURE SaveItem(IN ItemId CHAR(36), IN Number INT, IN Big BIGINT, IN Flag BOOLEAN, IN Name LONGTEXT, IN Body LONGBLOB, IN Created DATETIME)
BEGIN
    INSERT INTO TestItem VALUES (ItemId, Number, Big, Flag, Name, Body, Created);
END;
CREATE OR REPLACE PROCEDURE GetItem(IN ItemId CHAR(36))
BEGIN
    SELECT * FROM TestItem WHERE Id = ItemId;
    SELECT COUNT(*) AS Total FROM TestItem WHERE Id = ItemId;
END;
CREATE OR REPLACE PROCEDURE GetDeadlockPriority()
BEGIN
    SELECT @deadlock_priority AS Priority;
END;
CREATE OR REPLACE PROCEDURE RaiseDeadlock()
BEGIN
    SIGNAL SQLSTATE '40001' SET MYSQL_ERRNO = 1213, MESSAGE_TEXT = 'Deadlock found when trying to get lock';
END;";
                command.ExecuteNonQuery();
            }
        }
    }

    /// <summary>Области подключения, приоритет взаимоблокировок, объекты запросов и подключение DALC через SQL Server stand-in</summary>
    public class DatabaseTests : IClassFixture<DatabaseFixture>
    {
        /// <summary>
        /// A query with result sets: OnCompleted passes the results to the Results callback, which
        /// each test sets on its query.
        /// </summary>
        private class Query : IDbQuery
        {
            public Query(string command, params DbQueryParameter[] parameters)
            {
                Command = command;
                Parameters = parameters;
            }

            public string Command { get; }
            public IEnumerable<DbQueryParameter> Parameters { get; }
            public Action<IDbQueryExecutorResults> Results { get; set; }

            /// <summary>
            /// Results must be set before Execute, or the call has no delegate to invoke.
            /// </summary>
            public void OnCompleted(IDbQueryExecutorResults results) => Results(results);
        }

        /// <summary>
        /// No-result-set query for SaveItem with one parameter per column, covering
        /// uniqueidentifier, int, bigint, bit, nvarchar, varbinary and datetime.
        /// </summary>
        private class Save : IDbQueryNoResultSet
        {
            public Save(Guid id, object name, object body)
            {
                // 1L << 40 is 1,099,511,627,776, beyond int range, so a value cut to 32 bits would
                // fail the read-back.
                Parameters = new[]
                {
                    new DbQueryParameter("@ItemId", SqlDbType.UniqueIdentifier, id),
                    new DbQueryParameter("@Number", SqlDbType.Int, 42),
                    new DbQueryParameter("@Big", SqlDbType.BigInt, 1L << 40),
                    new DbQueryParameter("@Flag", SqlDbType.Bit, true),
                    new DbQueryParameter("@Name", SqlDbType.NVarChar, name),
                    new DbQueryParameter("@Body", SqlDbType.VarBinary, body),
                    new DbQueryParameter("@Created", SqlDbType.DateTime, new DateTime(2024, 5, 6, 7, 8, 9))
                };
            }

            public string Command => "dbo.SaveItem";
            public IEnumerable<DbQueryParameter> Parameters { get; }
            /// <summary>
            /// Stays -1 until OnCompleted runs, so the assertion can tell a completed save from one
            /// that never reported.
            /// </summary>
            public int RecordsAffected { get; private set; } = -1;

            public void OnCompleted(int recordsAffected) => RecordsAffected = recordsAffected;
        }

        /// <summary>
        /// Implements only IDbQueryBase, neither with nor without result sets, so the executor
        /// refuses it with ArgumentException.
        /// </summary>
        private class OtherQuery : IDbQueryBase
        {
            public string Command => "GetDeadlockPriority";
            public IEnumerable<DbQueryParameter> Parameters => null;
        }

        private class Provider : IConnectionStringProvider
        {
            /// <summary>
            /// Returns the default string only for the name FromProvider, and null for every other
            /// name.
            /// </summary>
            public string GetString(string connectionStringName) => connectionStringName == "FromProvider" ? DatabaseConfigurationHelper.GetConnectionString() : null;

            public string[] GetStrings(string connectionStringPrefix) => null;
        }

        /// <summary>
        /// Runs GetDeadlockPriority on the provider's connection and returns the first row's single
        /// column, which is DBNull when the session variable was never set.
        /// </summary>
        private static object DeadlockPriority(ISqlConnectionProvider provider)
        {
            object priority = null;
            QueryObjectExecutor.Factory.CreateSqlServerExecutor(provider).Execute(
                new Query("GetDeadlockPriority") { Results = r => { r.MoveNext(); priority = r["Priority"]; } });
            return priority;
        }

        [Fact]
        public void StoredProceduresTakeEachTypeAndReturnEveryResultSet()
        {
            var id = Guid.NewGuid();
            // 5000 characters of two bytes each and 20000 bytes cycling through 0 to 255 check
            // that long text and binary values come back unchanged.
            var name = new string('я', 5000);
            var body = Enumerable.Range(0, 20000).Select(i => (byte)i).ToArray();
            using (var scope = new SimpleConnectionScope())
            {
                var executor = QueryObjectExecutor.Factory.CreateSqlServerExecutor(scope);
                var save = new Save(id, name, body);
                executor.Execute(save);
                // A second row with null Name and Body; GetItem filters by id, so this row must
                // not appear in its result.
                executor.Execute(new Save(Guid.NewGuid(), DBNull.Value, DBNull.Value));

                var rows = new List<object[]>();
                long total = 0;
                var get = new Query("[dbo].[GetItem]", new DbQueryParameter("@ItemId", SqlDbType.UniqueIdentifier, id))
                {
                    Results = r =>
                    {
                        while (r.MoveNext())
                        {
                            // r[1] reads by position: column 1 is Number, so each row ends with 42
                            // again.
                            rows.Add(new[] { r["Id"], r["Number"], r["Big"], r["Flag"], r["Name"], r["Body"], r["Created"], r[1] });
                        }
                        // GetItem returns two result sets, and there must be no third after the
                        // count.
                        Assert.True(r.NextResult());
                        Assert.True(r.MoveNext());
                        // COUNT(*) is read back as long.
                        total = (long)r["Total"];
                        Assert.False(r.NextResult());
                    }
                };
                executor.Execute(get);

                Assert.Equal(1, save.RecordsAffected);
                // The Guid read from the CHAR(36) column must equal the Guid that was passed, and
                // Flag must come back as a bool.
                Assert.Equal(new object[] { id, 42, 1L << 40, true, name, body, new DateTime(2024, 5, 6, 7, 8, 9), 42 }, Assert.Single(rows));
                Assert.Equal(1, total);
            }
        }

        [Fact]
        public void NullValuesComeBackAsDbNull()
        {
            var id = Guid.NewGuid();
            using (var scope = new SimpleConnectionScope())
            {
                var executor = QueryObjectExecutor.Factory.CreateSqlServerExecutor(scope);
                executor.Execute(new Save(id, DBNull.Value, DBNull.Value));
                object[] row = null;
                executor.Execute(new Query("GetItem", new DbQueryParameter("@ItemId", SqlDbType.UniqueIdentifier, id))
                {
                    Results = r => { r.MoveNext(); row = new[] { r["Name"], r["Body"] }; }
                });

                Assert.Equal(new object[] { DBNull.Value, DBNull.Value }, row);
            }
        }

        [Fact]
        public void ServerErrorsReachTheCallerAsSqlException()
        {
            var id = Guid.NewGuid();
            using (var scope = new SimpleConnectionScope())
            {
                var executor = QueryObjectExecutor.Factory.CreateSqlServerExecutor(scope);
                executor.Execute(new Save(id, "first", new byte[] { 1 }));

                // The second insert with the same id breaks the primary key.
                var duplicate = Assert.Throws<SqlException>(() => executor.Execute(new Save(id, "second", new byte[] { 2 })));
                var deadlock = Assert.Throws<SqlException>(() => executor.Execute(new Query("RaiseDeadlock")));

                // The duplicate arrives with the duplicate-key number from SqlErrorNumbers and is
                // not a deadlock; the signalled error 1213 counts as a deadlock, and null does
                // not.
                Assert.Equal((int)SqlErrorNumbers.DuplicateKeyRow, duplicate.Number);
                Assert.False(DeadlocksHelper.IsDeadlock(duplicate));
                Assert.True(DeadlocksHelper.IsDeadlock(deadlock));
                Assert.Contains("Deadlock found", deadlock.Message);
                Assert.False(DeadlocksHelper.IsDeadlock(null));
            }
        }

        [Fact]
        public void NullOrUnknownQueryIsRefused()
        {
            using (var scope = new SimpleConnectionScope())
            {
                var executor = QueryObjectExecutor.Factory.CreateSqlServerExecutor(scope);

                // A null query is an argument-null error, and a query of no known kind is an
                // argument error.
                Assert.Throws<ArgumentNullException>(() => executor.Execute(null));
                Assert.Throws<ArgumentException>(() => executor.Execute(new OtherQuery()));
            }
        }

        [Fact]
        public void NestedScopesOfOneNameShareOneConnectionUntilTheLastDispose()
        {
            SqlConnection connection;
            using (var outer = new SimpleConnectionScope())
            {
                connection = outer.Connection;
                // Same name as the outer scope, so it shares the outer connection and is Current
                // while it is open.
                using (var inner = new SimpleConnectionScope(DatabaseConfigurationHelper.DefaultConnectionStringName))
                {
                    Assert.Same(connection, inner.Connection);
                    Assert.Same(inner, ConnectionScopeBase.Current);
                    // A different name gets its own connection.
                    using (var other = new SimpleConnectionScope("Failover"))
                    {
                        Assert.NotSame(connection, other.Connection);
                    }
                }
                // Disposing the inner scope makes the outer one Current again and leaves the
                // shared connection open; only the last dispose closes the connection and clears
                // Current.
                Assert.Same(outer, ConnectionScopeBase.Current);
                Assert.Equal(ConnectionState.Open, connection.State);
            }
            Assert.Null(ConnectionScopeBase.Current);
            Assert.Equal(ConnectionState.Closed, connection.State);
        }

        [Fact]
        public void ConnectionStringProviderIsUsedOverTheConfig()
        {
            // The static provider is asked before the config; it is reset in finally so later
            // tests read the config again.
            ConnectionStringProvider.Instance = new Provider();
            try
            {
                using (var scope = new SimpleConnectionScope("FromProvider"))
                {
                    Assert.Equal(ConnectionState.Open, scope.Connection.State);
                }
            }
            finally
            {
                ConnectionStringProvider.Instance = null;
            }
            // Once the provider is cleared, FromProvider is not in the config; the failure shows
            // on access to Connection, not when the scope is built.
            using (var scope = new SimpleConnectionScope("FromProvider"))
            {
                Assert.Throws<ConnectionStringNotFoundException>(() => scope.Connection);
            }
        }

        [Fact]
        public void AdhocScopeWrapsAnOpenConnectionOnly()
        {
            // Null and closed connections are refused at construction; the scope wraps only an
            // already open connection.
            Assert.Throws<ArgumentNullException>(() => new AdhocConnectionScope(null));
            using (var closed = new SqlConnection(DatabaseConfigurationHelper.GetConnectionString()))
            {
                Assert.Throws<ArgumentOutOfRangeException>(() => new AdhocConnectionScope(closed));
                closed.Open();
                using (var scope = new AdhocConnectionScope(closed))
                {
                    Assert.Same(closed, scope.Connection);
                    // Wrapping sets no deadlock priority, so the session variable is still unset.
                    Assert.Equal(DBNull.Value, DeadlockPriority(scope));
                }
            }
        }

        [Fact]
        public void FailoverStringIsUsedWhenThePrimaryIsNotConfigured()
        {
            // Missing is not configured, so the failover name's string is used; with the
            // configured CS name the primary string is used.
            using (var scope = new FailoverConnectionStringSharableConnectionScope("Missing", "Failover"))
            {
                Assert.Contains("failover", scope.Connection.ConnectionString);
            }
            using (var scope = new FailoverConnectionStringSharableConnectionScope("CS", "Failover"))
            {
                Assert.DoesNotContain("failover", scope.Connection.ConnectionString);
            }
        }

        [Fact]
        public void LowDeadlockPriorityHoldsOnlyInsideTheScope()
        {
            // The priority scope opens before the connection scope, so the new connection runs at
            // -10; the next scope, opened outside it, gets no priority.
            using (new LowDeadlockPriorityScope())
            using (var scope = new SimpleConnectionScope())
            {
                Assert.Equal(-10L, Convert.ToInt64(DeadlockPriority(scope)));
            }
            using (var scope = new SimpleConnectionScope())
            {
                Assert.Equal(DBNull.Value, DeadlockPriority(scope));
            }
        }

        [Fact]
        public void DalcTakesTheConnectionOfItsScope()
        {
            using (var scope = new SimpleConnectionScope())
            {
                // Without an explicit scope a DocumentDalc takes the current, innermost scope's
                // connection; given a scope, it keeps that scope's connection.
                Assert.Same(scope.Connection, new DocumentDalc().OpenConnection);
                using (var current = new SimpleConnectionScope("Failover"))
                {
                    Assert.Same(current.Connection, new DocumentDalc().OpenConnection);
                    Assert.Same(scope.Connection, new DocumentDalc(scope).OpenConnection);
                }
            }
        }

        [Fact]
        public void DalcReopeningAConnectionInsideTheScopeLowersItsPriority()
        {
            using (var scope = new SimpleConnectionScope())
            {
                // The connection is closed before the priority scope starts, so the DALC reopens
                // it inside that scope, and the -10 set then stays on the connection after the
                // priority scope ends.
                scope.Connection.Close();
                using (new LowDeadlockPriorityScope())
                {
                    new DocumentDalc(scope).OpenConnection.ToString();
                }
                Assert.Equal(-10L, Convert.ToInt64(DeadlockPriority(scope)));
            }
        }
    }
}
