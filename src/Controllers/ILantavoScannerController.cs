using System.ComponentModel;
using System.Collections.ObjectModel;
using De.Lantavo.Common;
using De.Lantavo.Common.Model;

namespace De.Lantavo.Client.Common.Controllers
{
    /// <summary>
    /// Contract for the scanner settings and values reported by the scanner; each value has a
    /// matching setter.
    /// </summary>
    public interface ILantavoScannerController : ILantavoController, ILantavoDownloadAcceptor, INotifyPropertyChanged
    {


        /// <summary>
        /// Scanner specific settings.
        /// </summary>
        LantavoScannerInfo ActiveScanner
        {
            get;
        }

        /// <summary>
        /// Scanners that can be made active with SetActiveScanner.
        /// </summary>
        ObservableCollection<LantavoScannerInfo> AvailableScanners
        {
            get;
        }




        /// <summary>
        /// Gets the scan counter.
        /// </summary>
        LantavoScanCounter ScanCounter
        {
            get;
        }

        /// <summary>
        /// Gets the scanner firmware.
        /// </summary>
        string ScannerFirmware
        {
            get;
        }

        /// <summary>
        /// Gets the scanner serial number.
        /// </summary>
        string ScannerSerialNumber
        {
            get;
        }


        /// <summary>
        /// Gets the wheter the start button is enabled.
        /// </summary>
        bool StartButtonEnabled
        {
            get;
        }

        /// <summary>
        /// Current scan speed, changed through SetScanSpeed.
        /// </summary>
        LantavoScanSpeed ScanSpeed
        {
            get;
        }

        /// <summary>
        /// Sets the scan counter.
        /// </summary>
        /// <param name="scanCounter">The current scan counter.</param>
        void SetScanCounter(LantavoScanCounter scanCounter);

        /// <summary>
        /// Sets the scanner firmware.
        /// </summary>
        /// <param name="firmwareVersion">The current firmware version.</param>
        void SetScannerFirmware(string firmwareVersion);

        /// <summary>
        /// Sets the scanner serial number.
        /// </summary>
        /// <param name="serialNumber">The current serial number.</param>
        void SetScannerSerialNumber(string serialNumber);

        /// <summary>
        /// Makes the given scanner the active one, as seen in ActiveScanner.
        /// </summary>
        void SetActiveScanner(LantavoScannerInfo newActiveScanner);

        /// <summary>
        /// Sets the scan speed; when store is true the new speed is also kept as a stored setting,
        /// otherwise it applies only to the current use.
        /// </summary>
        void SetScanSpeed(LantavoScanSpeed newScanSpeed, bool store);

        /// <summary>
        /// Sets the value reported by StartButtonEnabled.
        /// </summary>
        void SetStartButtonEnabled(bool newStartButtonEnabled);
    }
}
