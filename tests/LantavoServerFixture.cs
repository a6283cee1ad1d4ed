using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using De.Lantavo.Client.Example;
using Xunit;

namespace De.Lantavo.Client.Tests
{
    /// <summary>
    /// Starts the stand-in server with mono on a free loopback port for the tests of a collection.
    /// </summary>
    public sealed class LantavoServerFixture : IDisposable
    {
        private readonly Process _server;

        public LantavoServerFixture()
        {
            Port = FreePort();
            var root = AppContext.BaseDirectory;
            while (!File.Exists(Path.Combine(root, "Lantavo.slnx")))
            {
                root = Path.GetDirectoryName(root.TrimEnd(Path.DirectorySeparatorChar));
            }
            var exe = Directory.GetFiles(Path.Combine(root, "stubs", "LantavoServer", "bin"), "LantavoServer.exe", SearchOption.AllDirectories)
                .OrderByDescending(File.GetLastWriteTimeUtc).First();
            _server = Process.Start(new ProcessStartInfo("mono", $"\"{exe}\" {Port}")
            {
                RedirectStandardInput = true,
                RedirectStandardOutput = true,
                UseShellExecute = false
            });
            var line = _server.StandardOutput.ReadLine();
            Assert.Contains("listening", line ?? "server ended");
        }

        public int Port { get; }

        public LantavoExampleClient NewClient(Guid? clientId = null)
        {
            return new LantavoExampleClient("localhost", Port, clientId ?? Guid.NewGuid());
        }

        public static int FreePort()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        public void Dispose()
        {
            _server.StandardInput.WriteLine("quit");
            if (!_server.WaitForExit(10000))
            {
                _server.Kill();
            }
        }
    }

    [CollectionDefinition("server")]
    public sealed class LantavoServerCollection : ICollectionFixture<LantavoServerFixture>
    {
    }
}
