using System;
using System.Data;
using System.Data.SqlClient;
using Jalmevo.Shared.QueryObjects.Interfaces;
namespace RalleTro.WELTERIX.Common.DALC
{
    /// <summary>Использует переданное подключение вместо создания нового</summary>
    public class AdhocConnectionScope : IConnectionScope
    {
        /// <summary>
        /// Wraps a connection the caller already opened and still owns. It is not pushed onto the
        /// ConnectionScopeBase stack.
        /// </summary>
        private SqlConnection _sqlConnection;

        /// <summary>Конструктор</summary>
        /// <param name="connection">Подключение к БД</param>
        /// <exception cref="T:System.ArgumentException">Не передано подключение или оно в состоянии отличном от <see cref="F:System.Data.ConnectionState.Open"/></exception>
        public AdhocConnectionScope(SqlConnection connection) {
            if (connection == null) {
                throw new ArgumentNullException("connection");
            }
            if (connection.State != ConnectionState.Open) {
                // Only open connections are accepted. The message shows the connection object's
                // ToString, not its state.
                throw new ArgumentOutOfRangeException("connection", string.Format("Недопустимое состояние подключения: {0}", connection));
            }
            _sqlConnection = connection;
        }

        public SqlConnection Connection {
            get { return _sqlConnection; }
        }

        public void Dispose() {
            // Only drops the reference. The connection is never closed here; its owner must close
            // it.
            _sqlConnection = null;
        }
    }
}
