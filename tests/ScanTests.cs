/*
 * Checks scanner selection, scan execution, scan counting, scans that wait for each other and
 * scans that fail, against the server of a shared fixture. Each test logs on its own client and
 * creates scan controllers that write into a temporary folder owned by the test instance. Every
 * scan controller is disposed in a finally block, and Dispose removes the folder afterwards. One
 * test starts two scans through OnOneThreadAsync, whose single thread and synchronization context
 * make the scans' continuations queue up behind each other as they would on a UI thread.
 */
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using De.Lantavo.Client.Common.Controllers;
using De.Lantavo.Client.Example;
using De.Lantavo.Common.Model;
using De.Lantavo.Scanner;
using Xunit;

namespace De.Lantavo.Client.Tests
{
    /// <summary>
    /// Job 13: scanners and scans.
    /// </summary>
    public sealed class ScanTests : IClassFixture<LantavoServerFixture>, IDisposable
    {
        private readonly LantavoServerFixture _server;
        /// <summary>
        /// xUnit creates a new instance for each test, so the GUID gives each test its own folder;
        /// Dispose deletes it recursively, and only if something created it.
        /// </summary>
        private readonly string _folder = Path.Combine(Path.GetTempPath(), "lantavo-scans-" + Guid.NewGuid().ToString("N"));

        public ScanTests(LantavoServerFixture server)
        {
            _server = server;
        }

        public void Dispose()
        {
            if (Directory.Exists(_folder))
            {
                Directory.Delete(_folder, true);
            }
        }

        /// <summary>
        /// Calls the function on a thread of its own whose synchronization context posts to that
        /// thread alone, and then runs what is posted there.
        /// </summary>
        private static Task<T> OnOneThreadAsync<T>(Func<Task<T>> function)
        {
            // RunContinuationsAsynchronously keeps SetResult on the worker from running the
            // caller's continuation inline, which would hold up that thread before it reaches its
            // queue loop.
            var started = new TaskCompletionSource<Task<T>>(TaskCreationOptions.RunContinuationsAsynchronously);
            var queue = new BlockingCollection<Action>();
            // The thread never leaves its consuming loop, and as a background thread it does not
            // keep the test process alive.
            new Thread(() =>
            {
                // The context is set before the function runs, so each await inside it captures
                // this context and posts its continuation to the queue.
                SynchronizationContext.SetSynchronizationContext(new OneThreadContext(queue));
                // The function runs synchronously until its first incomplete await; after that its
                // continuations arrive through Post and run in the loop below on this same thread.
                started.SetResult(function());
                foreach (var action in queue.GetConsumingEnumerable())
                {
                    action();
                }
            }) { IsBackground = true }.Start();
            // Unwrap hands out the function's own task instead of the outer task that only signals
            // that the function was started.
            return started.Task.Unwrap();
        }

        /// <summary>
        /// Only Post is overridden; Send keeps the base behaviour, which runs the callback inline
        /// on the calling thread.
        /// </summary>
        private sealed class OneThreadContext : SynchronizationContext
        {
            private readonly BlockingCollection<Action> _queue;

            public OneThreadContext(BlockingCollection<Action> queue)
            {
                _queue = queue;
            }

            public override void Post(SendOrPostCallback callback, object state) => _queue.Add(() => callback(state));
        }

        /// <summary>
        /// Every scan uses the same 50 x 40 mm colour area, and only the resolution varies; a
        /// resolution of 0 is used for the scan the scanner refuses.
        /// </summary>
        private static LantavoScanSetting Setting(int resolution) => new LantavoScanSetting { Resolution = resolution, Width = 50, Height = 40, ColorMode = LantavoColorMode.Color };

        [Fact]
        public async Task ScannerIsSelectedAndAScanIsCountedOnTheServer()
        {
            using var client = await _server.LoggedOnClientAsync();
            var scanners = client.ScannerController;
            Assert.True(await LantavoExampleClient.WaitForAsync(() => scanners.AvailableScanners.Count == 1));
            scanners.SetActiveScanner(scanners.AvailableScanners[0]);
            Assert.True(await LantavoExampleClient.WaitForAsync(() => scanners.ActiveScanner?.ScannerIndex == 1));
            var stored = client.SettingController.Setting.ScannerSetting.ScanSpeed;
            // Taking the opposite of the stored speed makes the next two assertions tell a local
            // change apart from a stored one.
            var speed = stored == LantavoScanSpeed.Slow ? LantavoScanSpeed.Fast : LantavoScanSpeed.Slow;
            // With false the new speed is only held by the controller, and the stored scanner
            // setting keeps the old value.
            scanners.SetScanSpeed(speed, false);
            Assert.Equal(speed, scanners.ScanSpeed);
            Assert.Equal(stored, client.SettingController.Setting.ScannerSetting.ScanSpeed);
            var scan = client.CreateScanController(false, _folder);
            try
            {
                // The counter is read before the scan, so the expected value is exactly one more.
                var count = scanners.ScanCounter.Count;

                // Worked example: 50 mm / 25.4 × 50 dpi ≈ 98.4 and 40 mm gives ≈ 78.7, which the
                // expected size takes as 98 and 79; 98 × 3 = 294 bytes per row pad to 296, after a
                // 54-byte BMP header.
                var result = await scan.StartScanAsync(Setting(100), false, LantavoDocumentFormatType.Bmp, LantavoScanSpeed.Fast, 0.5);

                Assert.True(result.ScanSuccessful);
                // 50 x 40 mm at half of 100 dpi: 98 x 79 pixels of 3 bytes, rows padded to 4 bytes.
                Assert.Equal(54 + 296 * 79, new FileInfo(result.FilePath).Length);
                // The counter and the hardware status change after the scan's result arrives, so
                // both are polled rather than read once.
                Assert.True(await LantavoExampleClient.WaitForAsync(() => scanners.ScanCounter.Count == count + 1));
                Assert.True(await LantavoExampleClient.WaitForAsync(() => scan.ScannerHardwareStatus == LantavoScannerHardwareStatus.Ready));
                scan.ResetScanner();
                Assert.False(scan.ScanInProgress);
            }
            finally
            {
                scan.Dispose();
            }
            // The status poll that ran before the service was set must not leave empty values on the server.
            using (var other = await _server.LoggedOnClientAsync())
            {
                // A second client only sees serial number and firmware if the server kept the
                // values reported by the scan service.
                Assert.True(await LantavoExampleClient.WaitForAsync(() => other.ScannerController.ScannerSerialNumber == "SN-internal"));
                Assert.Equal("FW 1.0-internal", other.ScannerController.ScannerFirmware);
            }
            // A null job item throws, while an item with one job file is accepted without an
            // exception.
            Assert.Throws<ArgumentNullException>(() => client.ScanAccountingController.DoScanAccounting(null));
            client.ScanAccountingController.DoScanAccounting(new LantavoJobItem { Id = 7, JobFiles = { new LantavoJobFile() } });
        }

        [Fact]
        public async Task ScansWaitForEachOtherAndARefusedOrFailedScanIsNotSuccessful()
        {
            using var client = await _server.LoggedOnClientAsync();
            var scan = client.CreateScanController(false, _folder);
            try
            {
                // The scanner refuses a request while a scan is open, so the second scan succeeds only by waiting.
                var scans = await Task.WhenAll(Task.Run(() => scan.StartScanAsync(Setting(100), false, LantavoDocumentFormatType.Pnm, LantavoScanSpeed.Slow, 0)),
                    Task.Run(() => scan.StartScanAsync(Setting(100), false, LantavoDocumentFormatType.Pnm, LantavoScanSpeed.Slow, 0)));
                Assert.All(scans, x => Assert.True(x.ScanSuccessful));
                // Concurrent scans still get separate output files.
                Assert.NotEqual(scans[0].FilePath, scans[1].FilePath);
                // Started one after the other on one thread that runs their continuations, as a program's UI thread does.
                scans = await OnOneThreadAsync(() => Task.WhenAll(scan.StartScanAsync(Setting(100), false, LantavoDocumentFormatType.Pnm, LantavoScanSpeed.Fast, 0),
                    scan.StartScanAsync(Setting(100), false, LantavoDocumentFormatType.Pnm, LantavoScanSpeed.Fast, 0))).WaitAsync(TimeSpan.FromSeconds(60));
                Assert.All(scans, x => Assert.True(x.ScanSuccessful));

                // A refused request comes back as an unsuccessful result, not as an exception.
                Assert.False((await scan.StartScanAsync(Setting(0), false, LantavoDocumentFormatType.Pnm, LantavoScanSpeed.Fast, 0)).ScanSuccessful);
            }
            finally
            {
                scan.Dispose();
            }
            // A scan that fails in the device ends instead of polling on.
            var notAFolder = _folder + ".txt";
            File.WriteAllText(notAFolder, "not a folder");
            var failing = client.CreateScanController(false, notAFolder);
            try
            {
                // The 30-second bound fails the test if the scan keeps polling after the device
                // failure.
                Assert.False((await failing.StartScanAsync(Setting(100), false, LantavoDocumentFormatType.Pnm, LantavoScanSpeed.Fast, 0).WaitAsync(TimeSpan.FromSeconds(30))).ScanSuccessful);
            }
            finally
            {
                failing.Dispose();
                // The file lies beside the test folder, so Dispose would not remove it.
                File.Delete(notAFolder);
            }
        }

        [Fact]
        public async Task ExternalScanControllerThatCannotReachItsServiceStaysDisconnected()
        {
            using var client = await _server.LoggedOnClientAsync();
            // True creates the external controller; with no reachable service it reports
            // Disconnected before and after a scan attempt, and the scan does not succeed.
            var scan = client.CreateScanController(true, _folder);
            try
            {
                Assert.Equal(ConnectionStatus.Disconnected, scan.ScanServiceConnectionStatus);
                Assert.False((await scan.StartScanAsync(Setting(100), false, LantavoDocumentFormatType.Pnm, LantavoScanSpeed.Fast, 0)).ScanSuccessful);
                Assert.Equal(ConnectionStatus.Disconnected, scan.ScanServiceConnectionStatus);
            }
            finally
            {
                scan.Dispose();
            }
        }
    }
}
