// Stand-in for SQL Server: listens on 127.0.0.1 and speaks TDS to System.Data.SqlClient,
// handing every request to MariaDB (one MariaDB session per client connection).
// SQLSERVER_PORT sets the port (1433), MARIADB_CONNECTION the MariaDB connection string.
using System;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace SqlServerStandIn
{
    public static class Program
    {
        public static void Main()
        {
            var port = int.Parse(Environment.GetEnvironmentVariable("SQLSERVER_PORT") ?? "1433");
            var mariaDb = Environment.GetEnvironmentVariable("MARIADB_CONNECTION")
                ?? "Server=127.0.0.1;Port=3306;User ID=backend;Password=backend;Database=backend";

            var listener = new TcpListener(IPAddress.Loopback, port);
            listener.Start();
            Console.WriteLine("SQL Server stand-in listening on 127.0.0.1:{0}", port);
            while (true)
            {
                var client = listener.AcceptTcpClient();
                new Thread(() => new TdsSession(client, mariaDb).Run()) { IsBackground = true }.Start();
            }
        }
    }
}
