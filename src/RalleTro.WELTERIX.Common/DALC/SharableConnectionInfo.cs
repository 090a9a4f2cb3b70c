/*
 * Pool entry that pairs a key with its open connection and a plain reference counter. The counter
 * starts at zero; ConnectionSharingManager raises it to one on insert and closes the connection
 * when releases bring it back to zero.
 */
using System.Data.SqlClient;

namespace RalleTro.WELTERIX.Common.DALC{
    /// <summary>Информация о подключении в пуле</summary>
    public class SharableConnectionInfo {
        /// <summary>Конструктор</summary>
        public SharableConnectionInfo(SharableConnectionScopeKey key, SqlConnection connection) {
            _key = key;
            _connection = connection;
        }

        private readonly SharableConnectionScopeKey _key;
        public SharableConnectionScopeKey Key { get { return _key; } }

        private readonly SqlConnection _connection;
        public SqlConnection Connection { get { return _connection; } }

        private int _referenceCount;
        public int ReferenceCount { get { return _referenceCount; } }

        public int AddReference() { return ++_referenceCount; }
        public int ReleaseReference() { return --_referenceCount; }
    }
}
