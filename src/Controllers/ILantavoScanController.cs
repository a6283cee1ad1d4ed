/*
 * Contract for driving a scanner: StartScanAsync runs a scan and yields its result as a task,
 * while read-only properties report connection, hardware, document, button and state information,
 * and separate calls start or stop the scan service, reset the scanner and run light
 * normalization.
 */
using System.ComponentModel;
using System.Threading.Tasks;
using De.Lantavo.Common;
using De.Lantavo.Scanner;
using De.Lantavo.Common.Model;

namespace De.Lantavo.Client.Common.Controllers
{
    public interface ILantavoScanController : ILantavoControllerBase, ILantavoDownloadAcceptor, INotifyPropertyChanged
    {
        /// <summary>
        /// Starts a new scan.
        /// </summary>
        Task<LantavoScanResult> StartScanAsync(LantavoScanSetting scanSetting, bool isPreviewScan, LantavoDocumentFormatType documentFormatType, LantavoScanSpeed scanSpeed, double resolutionFactor);

        /// <summary>
        /// Resets the scanner.
        /// </summary>
        void ResetScanner();

        /// <summary>
        /// Starts a new light normalization.
        /// </summary>
        void LightNormalization();

        /// <summary>
        /// Read-only here, so callers can only observe changes through the inherited
        /// property-change notification, not set it.
        /// </summary>
        bool ScanInProgress { get; }

        ConnectionStatus ScanServiceConnectionStatus { get; }

        LantavoScannerInformation ScannerInformation { get; }

        LantavoScannerHardwareStatus ScannerHardwareStatus { get; }

        LantavoScannerDocumentStatus ScannerDocumentStatus { get; }

        LantavoScannerButtonStatus ScannerButtonStatus { get; }

        LantavoScannerStateInfo ScannerStateInfo { get; }

        void StopScanService();

        void StartScanService();

    }
}
