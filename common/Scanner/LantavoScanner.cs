using System;
using System.ComponentModel;
using System.IO;
using System.Runtime.CompilerServices;
using System.ServiceModel;
using System.Threading;
using De.Lantavo.Common.Model;
using De.Lantavo.Scanner;

namespace De.Lantavo.Common
{
    /// <summary>
    /// A size in millimetres.
    /// </summary>
    public class LantavoMillimeterSizePlain
    {
        public LantavoMillimeterSizePlain()
        {
        }

        public LantavoMillimeterSizePlain(double width, double height)
        {
            Width = width;
            Height = height;
        }

        public int Id { get; set; }

        public double Width { get; set; }

        public double Height { get; set; }

        public string DisplayName { get; set; }
    }

    /// <summary>
    /// The size of a scan's preview image.
    /// </summary>
    public class LantavoPreviewInfoResponse
    {
        public int PixelWidth { get; set; }

        public int PixelHeight { get; set; }

        /// <summary>
        /// Pixels per inch.
        /// </summary>
        public double Resolution { get; set; }
    }

    /// <summary>
    /// A semaphore that callers share by holding this object.
    /// </summary>
    public sealed class LantavoSemaphore
    {
        public LantavoSemaphore(int initialCount, int maxCount)
        {
            Semaphore = new SemaphoreSlim(initialCount, maxCount);
        }

        public SemaphoreSlim Semaphore { get; }
    }
}

namespace De.Lantavo.Common.Model
{
    public enum LantavoScanSpeed
    {
        Fast,
        Normal,
        Slow
    }

    public enum LantavoColorMode
    {
        Mono,
        Gray,
        Color
    }

    /// <summary>
    /// What a scan is to produce: resolution (dots per inch), colour, and the size of the
    /// scanned area in millimetres.
    /// </summary>
    public class LantavoScanSetting : LantavoModelBase
    {
        public int Resolution { get; set; }

        public LantavoColorMode ColorMode { get; set; }

        public double Width { get; set; }

        public double Height { get; set; }

        public void CopyContentFrom(LantavoScanSetting other)
        {
            CopyMembersFrom(other);
        }

        /// <summary>
        /// The setting holds no values calculated from a scan; all of its values are chosen.
        /// </summary>
        public void ClearCalculatedAdaptiveValues()
        {
        }
    }

    /// <summary>
    /// A scanner the server knows; ScannerIndex 0 stands for none.
    /// </summary>
    public class LantavoScannerInfo
    {
        public int ScannerIndex { get; set; }

        public LantavoScannerDescription ScannerDescription { get; set; }
    }

    public class LantavoScannerDescription
    {
        public string DisplayName { get; set; }
    }

    /// <summary>
    /// The server's count of scans: their number and, in millimetres, length and areas.
    /// </summary>
    public class LantavoScanCounter : LantavoModelBase
    {
        public double RunLength { get; set; }

        public double ColorArea { get; set; }

        public double MonoArea { get; set; }

        public int ColorCount { get; set; }

        public int MonoCount { get; set; }

        public int Count { get; set; }

        public void Merge(LantavoScanCounter other)
        {
            CopyMembersFrom(other);
        }
    }

    /// <summary>
    /// The scanner part of the server's setting. Each change raises PropertyChanged with the
    /// member's name.
    /// </summary>
    public class LantavoScannerSetting : LantavoModelBase
    {
        private int _currentScannerId;
        private string _currentScannerFirmwareVersion;
        private string _currentScannerSerialNumber;
        private LantavoScanSpeed _scanSpeed;
        private bool _startButtonEnabled = true;

        public int CurrentScannerId { get => _currentScannerId; set => Set(ref _currentScannerId, value); }

        public string CurrentScannerFirmwareVersion { get => _currentScannerFirmwareVersion; set => Set(ref _currentScannerFirmwareVersion, value); }

        public string CurrentScannerSerialNumber { get => _currentScannerSerialNumber; set => Set(ref _currentScannerSerialNumber, value); }

        public LantavoScanSpeed ScanSpeed { get => _scanSpeed; set => Set(ref _scanSpeed, value); }

        public bool StartButtonEnabled { get => _startButtonEnabled; set => Set(ref _startButtonEnabled, value); }

        public void Merge(LantavoScannerSetting other)
        {
            CurrentScannerId = other.CurrentScannerId;
            CurrentScannerFirmwareVersion = other.CurrentScannerFirmwareVersion;
            CurrentScannerSerialNumber = other.CurrentScannerSerialNumber;
            ScanSpeed = other.ScanSpeed;
            StartButtonEnabled = other.StartButtonEnabled;
        }
    }
}

namespace De.Lantavo.Scanner
{
    /// <summary>
    /// The course of a scan. The states from ScanSuccessful to ScanCanceled end it.
    /// </summary>
    public enum LantavoScanState
    {
        Ready,
        Scanning,
        TransferImageData,
        ScanSuccessful,
        ScanCanceled
    }

    public enum LantavoDocumentFormatType
    {
        Pnm,
        Bmp
    }

    public enum LantavoScannerHardwareStatus
    {
        Unknown,
        Ready,
        Busy
    }

    public enum LantavoScannerDocumentStatus
    {
        Unknown,
        NoDocument,
        DocumentInserted
    }

    public enum LantavoScannerButtonStatus
    {
        Unknown,
        Released,
        Pressed
    }

    /// <summary>
    /// A scan as the scan service is asked for it. For a preview the image's larger side has at
    /// most PreviewMaximumPixels pixels.
    /// </summary>
    public class LantavoScanRequest
    {
        public LantavoScanRequest()
        {
        }

        public LantavoScanRequest(LantavoScanSetting setting, bool isPreviewScan, int previewMaximumPixels, LantavoDocumentFormatType documentFormatType, LantavoScanSpeed scanSpeed)
        {
            Setting = setting;
            IsPreviewScan = isPreviewScan;
            PreviewMaximumPixels = previewMaximumPixels;
            DocumentFormatType = documentFormatType;
            ScanSpeed = scanSpeed;
            OutputResolution = setting?.Resolution ?? 0;
            ColorMode = setting?.ColorMode ?? LantavoColorMode.Mono;
        }

        public LantavoScanSetting Setting { get; set; }

        public bool IsPreviewScan { get; set; }

        public int PreviewMaximumPixels { get; set; }

        public LantavoDocumentFormatType DocumentFormatType { get; set; }

        public LantavoScanSpeed ScanSpeed { get; set; }

        public double OutputResolution { get; set; }

        public LantavoColorMode ColorMode { get; set; }
    }

    /// <summary>
    /// The outcome of a scan: the file it produced and its size in bytes.
    /// </summary>
    public class LantavoScanResult
    {
        public bool ScanSuccessful { get; set; }

        public string FilePath { get; set; }

        public long FileSize { get; set; }
    }

    public class LantavoScannerStatus
    {
        public LantavoScannerDocumentStatus DocumentStatus { get; set; }

        public LantavoScannerHardwareStatus HardwareStatus { get; set; }

        public LantavoScannerButtonStatus ButtonStatus { get; set; }

        public string FirmwareVersion { get; set; }

        public string SerialNumber { get; set; }
    }

    /// <summary>
    /// The statuses of a scanner at one time; without a status all are unknown.
    /// </summary>
    public class LantavoScannerStateInfo : LantavoModelBase
    {
        public LantavoScannerStateInfo()
        {
        }

        public LantavoScannerStateInfo(LantavoScannerStatus status)
        {
            DocumentStatus = status?.DocumentStatus ?? default(LantavoScannerDocumentStatus);
            HardwareStatus = status?.HardwareStatus ?? default(LantavoScannerHardwareStatus);
            ButtonStatus = status?.ButtonStatus ?? default(LantavoScannerButtonStatus);
        }

        public LantavoScannerDocumentStatus DocumentStatus { get; set; }

        public LantavoScannerHardwareStatus HardwareStatus { get; set; }

        public LantavoScannerButtonStatus ButtonStatus { get; set; }

        public bool ValueEquals(LantavoScannerStateInfo other)
        {
            return MembersEqual(other);
        }
    }

    /// <summary>
    /// What the scanner says about itself. Each change raises PropertyChanged with the member's name.
    /// </summary>
    public class LantavoScannerInformation : LantavoModelBase
    {
        private string _firmwareVersion;
        private string _serialNumber;
        private string _displayName;

        public string FirmwareVersion { get => _firmwareVersion; set => Set(ref _firmwareVersion, value); }

        public string SerialNumber { get => _serialNumber; set => Set(ref _serialNumber, value); }

        public string DisplayName { get => _displayName; set => Set(ref _displayName, value); }

        public void Merge(LantavoScannerInformation other)
        {
            if (other != null)
            {
                FirmwareVersion = other.FirmwareVersion;
                SerialNumber = other.SerialNumber;
                DisplayName = other.DisplayName;
            }
        }
    }
}

namespace De.Lantavo.ScanService
{
    using De.Lantavo.Common;

    /// <summary>
    /// The scan service that drives the scanner, in the client's process or as a service of its
    /// own. A scan is requested, its state polled, its preview and result read, then closed.
    /// </summary>
    [ServiceContract]
    public interface ILantavoScanService
    {
        /// <summary>
        /// False when the scanner cannot take the request.
        /// </summary>
        [OperationContract]
        bool SetScanRequest(LantavoScanRequest request);

        [OperationContract]
        LantavoScanState RetrieveState();

        /// <summary>
        /// Why the last scan ended without success.
        /// </summary>
        [OperationContract]
        Exception RetrieveStateException();

        [OperationContract]
        LantavoPreviewInfoResponse RetrievePreviewInfo();

        [OperationContract]
        Stream RetrievePreviewStream();

        [OperationContract]
        LantavoScanResult RetrieveScanResult();

        [OperationContract]
        void CloseScan();

        [OperationContract]
        void ResetScanner();

        [OperationContract]
        void LightNormalization();

        [OperationContract]
        LantavoScannerStatus RetrieveScannerStatus();

        [OperationContract]
        LantavoScannerInformation RetrieveScannerInformation();

        [OperationContract]
        void SetActiveScanner(LantavoScannerInfo scanner);
    }
}
