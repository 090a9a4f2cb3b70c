using System.Data.SqlClient;
using System.Collections.Generic;


namespace RalleTro.WELTERIX.Common.DALC
{
    /// <summary>Пул подключений</summary>
    public class SharableConnectionPool : Dictionary<SharableConnectionScopeKey, SharableConnectionInfo>
    { }
}
