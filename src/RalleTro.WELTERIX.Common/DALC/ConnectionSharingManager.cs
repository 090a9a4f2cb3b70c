/*
 * Per-thread, reference-counted registry of open connections keyed by SharableConnectionScopeKey.
 * A scope that finds its key absent opens a connection and stores it with one reference. Later
 * scopes on the same thread with an equal key reserve it, adding a reference, and each release
 * removes one. When the count reaches zero the entry is dropped and the connection is closed and
 * disposed, with errors swallowed.
 */
using System;
using System.Data.SqlClient;

namespace RalleTro.WELTERIX.Common.DALC
{
    /// <summary>Пул соединения</summary>
    internal static class ConnectionSharingManager
    {
        [ThreadStatic]
        private static SharableConnectionPool _theSharingPool;

        /// <summary>Пул соединений</summary>
        private static SharableConnectionPool SharingPool { get { return _theSharingPool ?? (_theSharingPool = new SharableConnectionPool()); } }

        public static bool DoesPoolContainKey(SharableConnectionScopeKey key) {
            return SharingPool.ContainsKey(key);
        }

        /// <summary>
        /// Overwrites any entry with the same key and starts its count at one.
        /// </summary>
        public static void PutToPool(SharableConnectionScopeKey key, SqlConnection connection) {
            SharingPool[key] = new SharableConnectionInfo(key, connection);
            SharingPool[key].AddReference();
        }

        public static SqlConnection Reserve(SharableConnectionScopeKey key) {
            SharableConnectionInfo connectionInfo;
            if (SharingPool.TryGetValue(key, out connectionInfo)) {
                connectionInfo.AddReference();
                return connectionInfo.Connection;
            }
            // Reserve needs an existing entry, so callers check DoesPoolContainKey first.
            throw new ArgumentOutOfRangeException("key", string.Format("Key {0} not found in the internal pool", key));
        }

        /// <summary>
        /// Unknown keys are ignored. Example: two reservations give a count of 2; the first Release
        /// leaves 1, and the second reaches 0 and closes the connection.
        /// </summary>
        public static void Release(SharableConnectionScopeKey key) {
            SharableConnectionInfo connectionInfo;
            if (SharingPool.TryGetValue(key, out connectionInfo))
            {
                connectionInfo.ReleaseReference();
                if (connectionInfo.ReferenceCount == 0)
                {
                    SharingPool.Remove(key);
                    CloseConnectionSilently(connectionInfo.Connection);
                }
            }
        }

        private static void CloseConnectionSilently(System.Data.IDbConnection connection)
        {
            try
            {
                if (connection != null)
                {
                    if (connection.State != System.Data.ConnectionState.Closed)
                    {
                        connection.Close();
                    }
                    connection.Dispose();
                }
            }
            catch (Exception) { }
        }
    }
}
