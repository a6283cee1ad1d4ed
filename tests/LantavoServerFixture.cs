using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;
using De.Lantavo.Client.Example;
using De.Lantavo.Common;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace De.Lantavo.Client.Tests
{
    /// <summary>
    /// Starts the stand-in server with mono on a free loopback port for the tests of a class.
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
                RedirectStandardError = true,
                UseShellExecute = false
            });
            // Both outputs are read to their end, so that the server never waits for a full pipe.
            var listening = new TaskCompletionSource<bool>();
            _server.OutputDataReceived += (s, e) => listening.TrySetResult(e.Data?.Contains("listening") == true);
            _server.BeginOutputReadLine();
            _server.BeginErrorReadLine();
            Assert.True(listening.Task.Wait(TimeSpan.FromSeconds(30)) && listening.Task.Result, "The stand-in server did not start.");
        }

        public int Port { get; }

        public LantavoExampleClient NewClient(Guid? clientId = null)
        {
            return new LantavoExampleClient("localhost", Port, clientId ?? Guid.NewGuid());
        }

        /// <summary>
        /// A client that is logged on and whose controllers have read the server's data.
        /// </summary>
        public async Task<LantavoExampleClient> LoggedOnClientAsync()
        {
            var client = NewClient();
            await LogOnAsync(client);
            await client.WaitForControllersAsync();
            return client;
        }

        /// <summary>
        /// Logs the client on. Mono's net.tcp listener now and then accepts a connection without
        /// ever reading it; the client's open then times out, and a second connection is served.
        /// </summary>
        public static async Task<IEnumerable<LantavoClaim>> LogOnAsync(LantavoExampleClient client)
        {
            IEnumerable<LantavoClaim> claims = null;
            client.ConnectionController.LogOnSuccessful += (s, e) => claims = e.Claims;
            for (var attempt = 0; attempt < 3 && !client.ConnectionController.IsLoggedOn; attempt++)
            {
                client.ConnectionController.LogOn();
                await LantavoExampleClient.WaitForAsync(() => claims != null, 5);
            }
            Assert.True(client.ConnectionController.IsLoggedOn);
            return claims;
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
}
