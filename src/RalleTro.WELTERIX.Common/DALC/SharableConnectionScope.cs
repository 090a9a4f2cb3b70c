/*
 * Connection scope whose connection is fetched lazily and shared through ConnectionSharingManager.
 * On first access to Connection, the scope either reserves the pooled connection for its Key or
 * opens a new one and pools it. Dispose releases that single reference, so the last scope with a
 * given key on a thread closes the connection. Subclasses choose the key and decide how a name
 * becomes a connection string.
 */
using System;
using System.Collections.Concurrent;
using System.Data.SqlClient;
using Microsoft.Practices.EnterpriseLibrary.Common.Configuration;
using Jalmevo.Shared.ConnectionScope;
using Jalmevo.Shared.QueryObjects.Interfaces;

namespace RalleTro.WELTERIX.Common.DALC
{
    /// <summary>Область скриптов подключения к БД. Представляет собой основной функционал для работы с БД</summary>
    public abstract class SharableConnectionScope : ConnectionScopeBase
    {
        /// <summary>
        /// Holds the default connection-string name, not a connection string.
        /// </summary>
        protected static readonly string DefaultConnectionString = DatabaseConfigurationHelper.DefaultConnectionStringName;

        private readonly string _connectionStringName;
        private SqlConnection _connection;

        public abstract SharableConnectionScopeKey Key { get;}

        protected abstract string GetConnectionString(string connectionStringName);

        protected SharableConnectionScope() : this(DefaultConnectionString)
        { }

        protected SharableConnectionScope(string connectionStringName)
        {
            // Null or empty names are rejected here, so every scope starts with a usable name.
            if (string.IsNullOrEmpty(connectionStringName)) 
                throw new ArgumentNullException("connectionStringName");
            _connectionStringName = connectionStringName;
        }

        protected string ConnectionStringName { get { return _connectionStringName; } }
        protected virtual string GetConnectionStringName()
        {
            return ConnectionStringName;
        }

        protected virtual SqlConnection CreateAndOpenConnection(string connectionStringName)
        {
            string connectionString = GetConnectionString(connectionStringName);

            if (string.IsNullOrEmpty(connectionString))
                throw new InvalidOperationException("Connection string cannot be empty. Incorrect 'GetConnectionString' behaviour");

            var sqlConnection = new SqlConnection(connectionString);
            sqlConnection.Open();
            // Applied only when this scope opens the connection itself; a reserved pooled
            // connection keeps whatever settings it was opened with.
            if (LowDeadlockPriorityScope.Active) {
                DeadlocksHelper.SetLowDeadlockPriority(sqlConnection);
            }
            return sqlConnection;
        }

        public override SqlConnection Connection
        {
            get
            {
                // Each instance takes at most one pool reference, however often Connection is
                // read. Example: an outer scope opens (count 1), an inner scope with an equal key
                // reserves (2), the inner Dispose leaves 1, and the outer Dispose reaches 0 and
                // closes.
                if (_connection != null) return _connection;

                var key = Key;

                if (ConnectionSharingManager.DoesPoolContainKey(key))
                {
                    _connection = ConnectionSharingManager.Reserve(key);
                }
                else
                {
                    _connection = CreateAndOpenConnection(GetConnectionStringName());
                    ConnectionSharingManager.PutToPool(key, _connection);
                }

                return _connection;
            }
        }

        public override void Dispose()
        {
            // A scope that never read Connection holds no reference and releases nothing, but it
            // still runs base.Dispose to pop the scope stack.
            if (_connection != null)
            {
                CloseConnectionSilently();

                _connection = null;
            }
            base.Dispose();
        }

        private void CloseConnectionSilently()
        {
            try
            {
                ConnectionSharingManager.Release(Key);
            }
            catch (Exception)
            {
            }
        }
    }
}
