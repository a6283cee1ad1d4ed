/*
 * Runs the scanner commands. Listing and selection use the client's ScannerController. The scan
 * and status commands each create a scan controller, internal or external depending on
 * arguments[0], that writes into a folder under the temp path; they wait for its connection or
 * scanner data and dispose it in a finally block, even when parsing throws. The scan command
 * compares the server's scan counter before and after the scan to see the booking arrive.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using De.Lantavo.Client.Common.Controllers;
using De.Lantavo.Common.Model;
using De.Lantavo.Scanner;

namespace De.Lantavo.Client.Example
{
    /// <summary>
    /// Job 13: scanners and scans.
    /// </summary>
    public static partial class Program
    {
        private static async Task<int?> RunScanCommandAsync(LantavoExampleClient client, string command, string[] arguments)
        {
            var scanners = client.ScannerController;
            switch (command)
            {
                case "scanners":
                    foreach (var scanner in scanners.AvailableScanners)
                    {
                        // The scanner equal to ActiveScanner is marked "(active)".
                        Console.WriteLine($"Scanner {scanner.ScannerIndex}: {scanner.ScannerDescription?.DisplayName}{(scanner == scanners.ActiveScanner ? " (active)" : "")}");
                    }
                    Console.WriteLine($"Firmware {scanners.ScannerFirmware}, serial number {scanners.ScannerSerialNumber}, speed {scanners.ScanSpeed}");
                    Console.WriteLine(Describe(scanners.ScanCounter));
                    return 0;
                case "scanner-select":
                    // When no scanner has the given index, selected is null. Null is then passed
                    // on, and the wait succeeds once no scanner is active, printing "none".
                    var selected = scanners.AvailableScanners.FirstOrDefault(x => x.ScannerIndex == int.Parse(arguments[0]));
                    scanners.SetActiveScanner(selected);
                    return await WaitAndSayAsync(() => scanners.ActiveScanner == selected, "Active scanner: " + (selected?.ScannerDescription.DisplayName ?? "none"));
                case "scan":
                    // Only the exact value "external" sets the flag; any other first argument
                    // gives false.
                    var scan = client.CreateScanController(arguments[0] == "external", Path.Combine(Path.GetTempPath(), "lantavo-example-scans"));
                    try
                    {
                        // Resolution, width and height come from arguments 1 to 3. double.Parse
                        // uses the current culture. The colour mode is parsed without regard to
                        // case and defaults to "Color" when argument 4 is missing.
                        var setting = new LantavoScanSetting
                        {
                            Resolution = int.Parse(arguments[1]),
                            Width = double.Parse(arguments[2]),
                            Height = double.Parse(arguments[3]),
                            ColorMode = Enum.Parse<LantavoColorMode>(arguments.ElementAtOrDefault(4) ?? "Color", true)
                        };
                        // The document format defaults to "Pnm" and is also parsed without regard
                        // to case.
                        var format = Enum.Parse<LantavoDocumentFormatType>(arguments.ElementAtOrDefault(5) ?? "Pnm", true);
                        // The scan is started only after this wait for the scan service connection
                        // has ended.
                        await LantavoExampleClient.WaitForAsync(() => scan.ScanServiceConnectionStatus == ConnectionStatus.Connected);
                        // The counter value is taken before the scan so the wait below can detect
                        // that it changed.
                        var count = scanners.ScanCounter.Count;
                        var result = await scan.StartScanAsync(setting, false, format, scanners.ScanSpeed, 0);
                        Console.WriteLine(result.ScanSuccessful ? $"Scanned: {result.FilePath}, {result.FileSize} bytes; preview {client.PreviewManager.LastPreview?.Length} bytes" : "The scan did not succeed.");
                        // After a success the counter is expected to change and the wait is given
                        // 10; after a failure it is given 1.
                        await LantavoExampleClient.WaitForAsync(() => scanners.ScanCounter.Count != count, result.ScanSuccessful ? 10 : 1);
                        Console.WriteLine(Describe(scanners.ScanCounter));
                        return result.ScanSuccessful ? 0 : 1;
                    }
                    finally
                    {
                        scan.Dispose();
                    }
                case "scanner-status":
                    // scan is the variable declared in the "scan" section, because all sections of
                    // a switch share one scope.
                    scan = client.CreateScanController(arguments[0] == "external", Path.Combine(Path.GetTempPath(), "lantavo-example-scans"));
                    try
                    {
                        // Waits until the scanner reports a non-empty serial number that equals
                        // the one the server holds, so both sides describe the same device.
                        await LantavoExampleClient.WaitForAsync(() => scan.ScannerInformation.SerialNumber?.Length > 0 && scanners.ScannerSerialNumber == scan.ScannerInformation.SerialNumber);
                        var information = scan.ScannerInformation;
                        Console.WriteLine($"Scan service {scan.ScanServiceConnectionStatus}; hardware {scan.ScannerHardwareStatus}, document {scan.ScannerDocumentStatus}, button {scan.ScannerButtonStatus}");
                        Console.WriteLine($"Scanner {information.DisplayName}: firmware {information.FirmwareVersion}, serial number {information.SerialNumber}; on the server: {scanners.ScannerFirmware}, {scanners.ScannerSerialNumber}");
                        // Reset comes before light normalization, and the hardware status is
                        // printed after both.
                        scan.ResetScanner();
                        scan.LightNormalization();
                        Console.WriteLine("Scanner reset and light normalized; hardware " + scan.ScannerHardwareStatus);
                        return 0;
                    }
                    finally
                    {
                        scan.Dispose();
                    }
                case "scan-accounting":
                    // Books a job item with the given id and one empty job file. The message is
                    // printed without waiting for any reply.
                    client.ScanAccountingController.DoScanAccounting(new LantavoJobItem { Id = long.Parse(arguments[0]), JobFiles = { new LantavoJobFile() } });
                    Console.WriteLine("Scan accounting booked for job " + arguments[0]);
                    return 0;
                default:
                    return null;
            }
        }

        /// <summary>
        /// RunLength is shown with at most one decimal, for example 12.34 as "12.3". Both areas are
        /// rounded to whole numbers.
        /// </summary>
        private static string Describe(LantavoScanCounter counter)
        {
            return $"Scan counter: {counter.Count} scans ({counter.ColorCount} colour, {counter.MonoCount} mono), run length {counter.RunLength:0.#} mm, colour area {counter.ColorArea:0} mm², mono area {counter.MonoArea:0} mm²";
        }
    }
}
