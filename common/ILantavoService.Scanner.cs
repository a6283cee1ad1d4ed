using System.Collections.Generic;
using System.ServiceModel;
using De.Lantavo.Common.Model;

namespace De.Lantavo.Common
{
    /// <summary>
    /// The server's record of its scanners: the list, the scan counter, the firmware and serial
    /// number of the active scanner, and the accounting of scanned jobs.
    /// </summary>
    public partial interface ILantavoService
    {
        [OperationContract]
        IEnumerable<LantavoScannerInfo> ServiceGetAvailableScanners();

        [OperationContract]
        LantavoScanCounter ServiceGetScanCounter();

        [OperationContract]
        void ServiceUpdateScanCounter(LantavoScanCounter scanCounter);

        [OperationContract]
        string ServiceGetScannerFirmware();

        [OperationContract]
        string ServiceGetScannerSerialNumber();

        [OperationContract]
        void ServiceUpdateScannerFirmware(string firmwareVersion);

        [OperationContract]
        void ServiceUpdateScannerSerialNumber(string serialNumber);

        [OperationContract]
        void ServiceScanAccounting(LantavoJobItem jobItem);
    }
}
