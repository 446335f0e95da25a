// Stand-in for Microsoft SQL Server: a TDS listener that runs the SQL it receives on MariaDB.
using System;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace SqlServerStandIn
{
    /// <summary>
    /// Usage: SqlServerStandIn.exe [-port 1433] [-instance SQLEXPRESS] [-mariadb "connection string"]
    /// </summary>
    internal static class Program
    {
        private static int Main(string[] args)
        {
            int port = 1433;
            string instance = "SQLEXPRESS";
            string mariaDb = "Server=127.0.0.1;Port=3306;User ID=sqlstandin;Password=sqlstandin";

            for (int i = 0; i + 1 < args.Length; i += 2)
            {
                switch (args[i].TrimStart('-').ToLowerInvariant())
                {
                    case "port": port = int.Parse(args[i + 1]); break;
                    case "instance": instance = args[i + 1]; break;
                    case "mariadb": mariaDb = args[i + 1]; break;
                    default: Console.Error.WriteLine("Unknown option " + args[i]); return 1;
                }
            }

            MariaDb.ConnectionString = mariaDb;
            MariaDb.EnsureDatabase("master");

            // This listens on loopback only, so other machines cannot connect, even where a SQL
            // Server would take remote TCP connections.
            TcpListener listener = new TcpListener(IPAddress.Loopback, port);
            listener.Start();
            Browser.Start(instance, port);
            Console.WriteLine("SQL Server stand-in listening on 127.0.0.1:{0}, instance {1}", port, instance);

            while (true)
            {
                TcpClient client = listener.AcceptTcpClient();
                Thread thread = new Thread(() => new TdsSession(client).Run()) { IsBackground = true };
                thread.Start();
            }
        }
    }
}
