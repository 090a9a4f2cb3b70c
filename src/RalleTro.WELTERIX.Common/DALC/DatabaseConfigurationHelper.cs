/*
 * Resolves SQL connection strings by name from the connectionStrings section of the configuration
 * source created by the Enterprise Library ConfigurationSourceFactory. A fresh source is opened
 * and disposed on every uncached lookup. Empty names fall back to the default name, and an
 * optional per-name cache keeps the first result for the life of the process. A prefix lookup
 * returns every matching string ordered by name. Misses are reported as
 * ConnectionStringNotFoundException, which, like the other exceptions defined here, derives from
 * DatabaseException.
 */
using System;
using System.Collections.Concurrent;
using System.Configuration;
using System.Linq;
using Microsoft.Practices.EnterpriseLibrary.Common.Configuration;
using System.Collections.Generic;

namespace RalleTro.WELTERIX.Common.DALC
{
    public static class DatabaseConfigurationHelper
    {
        /// <summary>
        /// Used whenever a caller passes a null or empty name, and also in the message of the
        /// parameterless ConnectionStringNotFoundException.
        /// </summary>
        public const string DefaultConnectionStringName = "CS";
        public static string GetConnectionString() {
            return GetConnectionString(DefaultConnectionStringName);
        }

        public static string GetConnectionString(string connectionStringName)
        {
            // Example: GetConnectionString(null) and GetConnectionString("") both look up "CS".
            if (string.IsNullOrEmpty(connectionStringName)) connectionStringName = DefaultConnectionStringName;
            return GetConnectionStringInternal(connectionStringName);
        }

        private static string GetConnectionStringInternal(string connectionStringName)
        {
            using (var configurationSource = ConfigurationSourceFactory.Create())
            {
                // A missing section, or one of another type, falls through to the not-found
                // exception, just as an unknown name does.
                if (configurationSource.GetSection("connectionStrings") is ConnectionStringsSection connectionConfiguration)
                {
                    // The name indexer returns null for an absent entry rather than throwing.
                    ConnectionStringSettings connection = connectionConfiguration.ConnectionStrings[connectionStringName];
                    if (connection != null) return connection.ConnectionString;
                }
            }
        
            throw ConnectionStringNotFoundException.Create(connectionStringName);
        }

        #region cache

        /// <summary>
        /// Entries are never removed, so after the first successful lookup of a name, later
        /// configuration changes for that name are not seen.
        /// </summary>
        private static ConcurrentDictionary<string, string> Cache = new ConcurrentDictionary<string, string>();

        public static string GetConnectionStringWithCache(string connectionStringName)
        {
            if (string.IsNullOrEmpty(connectionStringName)) connectionStringName = DefaultConnectionStringName;
            // A failed lookup throws out of GetOrAdd and stores nothing, so the next call retries.
            // Under concurrent first calls the lookup may run more than once, but only one value
            // is kept.
            return Cache.GetOrAdd(connectionStringName, GetConnectionStringInternal);
        }


        #endregion

        public static string[] GetConnectionStringList(string connectionStringNamePrefix) {
            if (string.IsNullOrEmpty(connectionStringNamePrefix)) {
                // An empty prefix is rejected up front, because StartsWith("") is true for every
                // name.
                throw new ArgumentException("Параметр connectionStringNamePrefix не может быть пустым");
            }
            using (var configurationSource = ConfigurationSourceFactory.Create()) {
                var connectionConfiguration = configurationSource.GetSection("connectionStrings") as ConnectionStringsSection;
                if (connectionConfiguration == null) {
                    throw ConnectionStringNotFoundException.Create(connectionStringNamePrefix);
                }
                var res = new SortedDictionary<string, string>();
                // StartsWith here is culture-sensitive and case-sensitive. The SortedDictionary
                // then orders the matches by name, so with prefix "DB" the names DB2 and DB1
                // return DB1's string first.
                var filtered = connectionConfiguration.ConnectionStrings.Cast<ConnectionStringSettings>().Where(setting => setting.Name.StartsWith(connectionStringNamePrefix));
                foreach (var conn in filtered) {
                    res.Add(conn.Name, conn.ConnectionString);
                }
                // No match is treated like a missing section, and the prefix goes into the
                // not-found message.
                if (res.Count == 0) {
                    throw ConnectionStringNotFoundException.Create(connectionStringNamePrefix);
                }
                return res.Select(kvp => kvp.Value).ToArray();
            }
        }
    }
    [Serializable]
    public class ConnectionStringNotFoundException : DatabaseException
    {
        private const string DefaultMessageWith1Param = "Строка подключения к базе данных (параметр {0}) не найдена. Проверьте настройки подключения к базе данных.";

        public ConnectionStringNotFoundException()
            : base(string.Format(DefaultMessageWith1Param, DatabaseConfigurationHelper.DefaultConnectionStringName))
        { }
        public ConnectionStringNotFoundException(string message) : base(message) { }
        public ConnectionStringNotFoundException(string message, Exception inner) : base(message, inner) { }
        protected ConnectionStringNotFoundException(
            System.Runtime.Serialization.SerializationInfo info,
            System.Runtime.Serialization.StreamingContext context)
            : base(info, context) { }

        public static ConnectionStringNotFoundException Create(string connectionStringName)
        { 
            // Empty names are rejected, so a call with an empty name throws ArgumentNullException
            // instead of returning the exception.
            if(string.IsNullOrEmpty(connectionStringName))
                throw new ArgumentNullException("connectionStringName");

            // The name fills the {0} placeholder of the default message.
            return new ConnectionStringNotFoundException(string.Format(DefaultMessageWith1Param, connectionStringName));
        }
    }

    /// <summary>
    /// Common base of the database exceptions here. The protected constructors taking
    /// SerializationInfo let these Serializable types be deserialized.
    /// </summary>
    [Serializable]
    public class DatabaseException : Exception
    {
        private const string DefaultMessage = "Произошла ошибка при подключении к базе данных";
        public DatabaseException() : base(DefaultMessage) { }
        public DatabaseException(string message) : base(message) { }
        public DatabaseException(string message, Exception inner) : base(message, inner) { }
        protected DatabaseException(
          System.Runtime.Serialization.SerializationInfo info,
          System.Runtime.Serialization.StreamingContext context)
            : base(info, context) { }
    }

    [Serializable]
    public class DatabaseLoginFailedNotFoundException : DatabaseException
    {
        public const int DatabaseLoginFailedErrorNumber = 4060;

        private const string DefaultMessage = "У вас нет прав на подключение к указанной базе данных. Возможные решения: 1) проверьте настройки сервера баз данных 2) проверьте настройки подключения к базе данных";
        public DatabaseLoginFailedNotFoundException() : base(DefaultMessage) { }
        public DatabaseLoginFailedNotFoundException(string message) : base(message) { }
        public DatabaseLoginFailedNotFoundException(string message, Exception inner) : base(message, inner) { }
        protected DatabaseLoginFailedNotFoundException(
          System.Runtime.Serialization.SerializationInfo info,
          System.Runtime.Serialization.StreamingContext context)
            : base(info, context) { }
    }

    [Serializable]
    public class UnspecifiedDatabaseException : DatabaseException
    {
        private const string DefaultMessageWith1Params = "Произошла ошибка при попытке обратиться к базе данных. Подробности: {0}";

        public UnspecifiedDatabaseException() : base() { }
        /// <summary>
        /// Wraps a SqlException, copying its Message into the text and keeping it as
        /// InnerException. A null argument fails while the message is being built.
        /// </summary>
        public UnspecifiedDatabaseException(System.Data.SqlClient.SqlException innerSqlException)
            : base(string.Format(DefaultMessageWith1Params, innerSqlException.Message), innerSqlException) { }

        public UnspecifiedDatabaseException(string message) : base(message) { }
        public UnspecifiedDatabaseException(string message, Exception inner) : base(message, inner) { }
        protected UnspecifiedDatabaseException(
          System.Runtime.Serialization.SerializationInfo info,
          System.Runtime.Serialization.StreamingContext context)
            : base(info, context) { }
    }
}
