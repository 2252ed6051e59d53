using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;

namespace KNmRerswBD.Tests
{
    // Runs the stand-in server (stubs/KactusServer, built with the solution) with Mono on a free port.
    public sealed class ServerFixture : IDisposable
    {
        public const string User = "prueba";
        public const string Password = "clave-prueba";
        public readonly string Port;
        int processId;

        public ServerFixture()
        {
            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            Port = ((IPEndPoint)listener.LocalEndpoint).Port.ToString();
            listener.Stop();
            Start();
        }

        public void Start()
        {
            string bin = AppContext.BaseDirectory.TrimEnd(Path.DirectorySeparatorChar);
            string configuration = Path.GetFileName(Path.GetDirectoryName(bin));
            // For a bin of .../tests/KNmRerswBD.Tests/bin/Debug/<framework>, configuration is
            // Debug, and five levels up is the repository root.
            string exe = Path.GetFullPath(Path.Combine(bin, "../../../../../stubs/KactusServer/bin", configuration, "net48/KactusServer.exe"));
            Process server = Process.Start(new ProcessStartInfo("mono", exe + " " + Port + " " + User + " " + Password) { RedirectStandardOutput = true });
            processId = server.Id;
            // This blocks until the server's first line, which it writes once its host is open.
            server.StandardOutput.ReadLine();
            Task.Run(() => server.StandardOutput.ReadToEnd());
        }

        public void Stop()
        {
            Process server = Process.GetProcessById(processId);
            server.Kill();
            server.WaitForExit();
        }

        public void Dispose()
        {
            Stop();
        }
    }
}
