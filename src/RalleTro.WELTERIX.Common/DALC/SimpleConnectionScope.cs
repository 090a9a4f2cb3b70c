/*
 * Basic shareable scope whose pool key is the constructor's connection-string name with no
 * context, or the default name when none is given. The connection string comes from the installed
 * ConnectionStringProvider when there is one, and from configuration otherwise. Scopes with the
 * same name on one thread therefore share a connection.
 */
using Jalmevo.Shared.ConnectionScope;

namespace RalleTro.WELTERIX.Common.DALC
{
    /// <summary>Реализует общий функционал для доступа к базе данных через разделяемое подключение</summary>
    public class SimpleConnectionScope : SharableConnectionScope
    {
        public SimpleConnectionScope() : base() { }
        public SimpleConnectionScope(string connectionStringName) : base(connectionStringName) { }

        private SharableConnectionScopeKey _key;
        /// <summary>Ключ в пуле подключений</summary>
        public override SharableConnectionScopeKey Key { get { return _key ?? (_key = new SharableConnectionScopeKey(GetConnectionStringName(), null)); } }

        protected override string GetConnectionString(string connectionStringName)
        {
            if (ConnectionStringProvider.Instance != null)
                return ConnectionStringProvider.Instance.GetString(connectionStringName);
            return DatabaseConfigurationHelper.GetConnectionString(connectionStringName);
        }
    }
}
