/*
 * Runs the server built from stubs/SqlServer as a child process for the lifetime of a test class,
 * and gives clsGlobal the fixed workstation values the tests assert on. The constructor blocks
 * until the server prints its first line, and Dispose clears pooled connections before killing the
 * process.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Data.SqlClient;
using OAP;

namespace OAP.Tests
{
    /// <summary>
    /// Starts the built SQL Server stand-in on a free port with src/OAP.sql, and sets clsGlobal as the
    /// calling program does at its start.
    /// </summary>
    public class Server : IDisposable
    {
        readonly Process process;

        public Server()
        {
            string root = AppDomain.CurrentDomain.BaseDirectory;
            while (!File.Exists(Path.Combine(root, "OAP.sln"))) root = Path.GetDirectoryName(root.TrimEnd('/'));
            int port = FreePort();
            process = Process.Start(new ProcessStartInfo("dotnet",
                $"\"{root}/stubs/SqlServer/bin/Debug/net10.0/SqlServer.dll\" {port} \"{root}/src/OAP.sql\"")
            { UseShellExecute = false, RedirectStandardOutput = true });
            // ReadLine waits for the server's listening line; null means its output ended before
            // any line was printed.
            if (process.StandardOutput.ReadLine() == null) throw new InvalidOperationException("the SQL Server stand-in did not start");
            clsGlobal.connection_string = ConnectionString(port);
            clsGlobal.bizman.ConnectionString = clsGlobal.connection_string;
            clsGlobal.BaseStation = "DXB";
            clsGlobal.UserId = "tester";
            clsGlobal.Computer = "PC1";
            clsGlobal.Mac = "00-11-22-33-44-55";
        }

        public static string ConnectionString(int port)
        {
            return $"data source=127.0.0.1,{port};initial catalog=OAP;user id=test;password=test;connect timeout=5";
        }

        /// <summary>
        /// Binding to port 0 lets the system choose an unused port, and stopping at once leaves it
        /// free, either for the server or as an address where nothing listens.
        /// </summary>
        public static int FreePort()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        public void Dispose()
        {
            // Pooled connections would still refer to the killed process, so the pools are cleared
            // first.
            SqlConnection.ClearAllPools();
            process.Kill();
        }
    }
}
