/*
 * Connection scope that falls back to a second connection-string name when the first cannot be
 * found in configuration. The choice is made once per instance, on the first request for the name
 * or key. From then on it drives both the pool key and the string used to open the connection.
 */
namespace RalleTro.WELTERIX.Common.DALC
{
    /// <summary>Область скриптов подключения к БД. Представляет собой основной функционал для работы с БД. Реализует аварийное переключение</summary>
    public class FailoverConnectionStringSharableConnectionScope : SharableConnectionScope
    {
        /// <summary>Конструктор</summary>
        /// <param name="connectionStringName">Имя строки подключения</param>
        /// <param name="failoverConnectionStringName">Имя строки аварийного подключения</param>
        public FailoverConnectionStringSharableConnectionScope(string connectionStringName, string failoverConnectionStringName)
            : base(connectionStringName)
        {
            FailoverConnectionStringName = failoverConnectionStringName;
        }

        protected string FailoverConnectionStringName { get; private set; }

        private SharableConnectionScopeKey _key;
        /// <summary>
        /// Built from the active name with no context, so it equals a SimpleConnectionScope key for
        /// the same name, and the two share a pooled connection.
        /// </summary>
        public override SharableConnectionScopeKey Key { get { return _key ?? (_key = new SharableConnectionScopeKey(GetConnectionStringName(), null)); } }

        private string _activeConnectionStringName;
        protected override string GetConnectionStringName() { return _activeConnectionStringName ?? (_activeConnectionStringName = GetActiveConnectionStringName()); }

        private string GetActiveConnectionStringName() {
            try {
                var connectionStringName = base.GetConnectionStringName();
                // если не задан провайдер строки подключения - пытаемся напрямую:
                if (Jalmevo.Shared.ConnectionScope.ConnectionStringProvider.Instance != null) return connectionStringName;
                var cs = DatabaseConfigurationHelper.GetConnectionString(connectionStringName);
                if (cs != null) return connectionStringName;
            } catch (ConnectionStringNotFoundException) { }

            // Reached when the configuration lookup of the primary name throws the not-found
            // exception or yields null. If the failover name is null or empty, building the Key
            // then throws ArgumentNullException.
            return FailoverConnectionStringName;
        }

        /// <summary>
        /// Resolution follows the same order as the name check: the provider first, configuration
        /// otherwise.
        /// </summary>
        protected override string GetConnectionString(string connectionStringName)
        {
            if(Jalmevo.Shared.ConnectionScope.ConnectionStringProvider.Instance != null)
                return Jalmevo.Shared.ConnectionScope.ConnectionStringProvider.Instance.GetString(connectionStringName);
            return DatabaseConfigurationHelper.GetConnectionString(connectionStringName);
        }
    }
}
