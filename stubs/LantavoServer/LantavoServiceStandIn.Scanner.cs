// Stand-in for the Lantavo server: its record of the scanner (one scanner, the scan counter, the
// firmware and serial number the scan controller reports, scan accounting on the console), and
// the host of the scanner stand-in at the scan service's address on this machine.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.ServiceModel;
using De.Lantavo.Common;
using De.Lantavo.Common.Model;
using De.Lantavo.ScanService;

namespace De.Lantavo.StandIn
{
    public sealed partial class LantavoServiceStandIn
    {
        private static readonly LantavoScannerInfo[] Scanners = { new LantavoScannerInfo { ScannerIndex = 1, ScannerDescription = new LantavoScannerDescription { DisplayName = "Stand-in scanner" } } };
        private static LantavoScanCounter _scanCounter = new LantavoScanCounter();

        /// <summary>
        /// Hosts the scanner stand-in at net.tcp://localhost:8524/ScanService; null when that
        /// port is taken.
        /// </summary>
        internal static ServiceHost HostScanService()
        {
            var binding = new NetTcpBinding { TransferMode = TransferMode.Streamed, MaxReceivedMessageSize = long.MaxValue };
            var host = new ServiceHost(new LantavoScanServiceStandIn(Path.Combine(StoreFolder, "scans"), "FW 2.4.1", "SN-0815"));
            host.Description.Behaviors.Find<ServiceBehaviorAttribute>().InstanceContextMode = InstanceContextMode.Single;
            host.Description.Behaviors.Find<ServiceBehaviorAttribute>().ConcurrencyMode = ConcurrencyMode.Multiple;
            host.AddServiceEndpoint(typeof(ILantavoScanService), binding, "net.tcp://localhost:8524/ScanService");
            try
            {
                host.Open();
                Console.WriteLine("Scanner stand-in listening at net.tcp://localhost:8524/ScanService");
                return host;
            }
            catch (Exception ex)
            {
                Console.WriteLine("No scanner stand-in: " + ex.Message);
                return null;
            }
        }

        public IEnumerable<LantavoScannerInfo> ServiceGetAvailableScanners() => Scanners;

        public LantavoScanCounter ServiceGetScanCounter()
        {
            lock (Sync)
            {
                return _scanCounter;
            }
        }

        public void ServiceUpdateScanCounter(LantavoScanCounter scanCounter)
        {
            lock (Sync)
            {
                _scanCounter = scanCounter;
            }
            InformChanges(LantavoChanges.ScannerScannerStatsision);
        }

        public string ServiceGetScannerFirmware()
        {
            lock (Sync)
            {
                return _systemSetting.ScannerSetting.CurrentScannerFirmwareVersion ?? string.Empty;
            }
        }

        public string ServiceGetScannerSerialNumber()
        {
            lock (Sync)
            {
                return _systemSetting.ScannerSetting.CurrentScannerSerialNumber ?? string.Empty;
            }
        }

        public void ServiceUpdateScannerFirmware(string firmwareVersion)
        {
            lock (Sync)
            {
                _systemSetting.ScannerSetting.CurrentScannerFirmwareVersion = firmwareVersion;
            }
            InformChanges(LantavoChanges.ScannerFirmwareAndSerialNumber);
        }

        public void ServiceUpdateScannerSerialNumber(string serialNumber)
        {
            lock (Sync)
            {
                _systemSetting.ScannerSetting.CurrentScannerSerialNumber = serialNumber;
            }
            InformChanges(LantavoChanges.ScannerFirmwareAndSerialNumber);
        }

        public void ServiceScanAccounting(LantavoJobItem jobItem)
        {
            Console.WriteLine($"Scan accounting of job {jobItem.Id}: {jobItem.JobFiles?.Count ?? 0} file(s)");
        }
    }
}
