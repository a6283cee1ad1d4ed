// Stand-in for the scanner device and the scan service that drives it. It "scans" by drawing an
// image of the requested size, resolution and colour into a file of the requested format (PNM or
// BMP) in its output folder, with a preview of at most the requested pixels, and keeps its own
// scan count, firmware version and serial number.
using System;
using System.IO;
using System.Text;
using System.Threading.Tasks;
using De.Lantavo.Common;
using De.Lantavo.Common.Model;
using De.Lantavo.Scanner;
using De.Lantavo.ScanService;

namespace De.Lantavo.StandIn
{
    public sealed class LantavoScanServiceStandIn : ILantavoScanService
    {
        private readonly object _sync = new object();
        private readonly string _outputFolder;
        private LantavoScanState _state;
        private Exception _stateException;
        private LantavoPreviewInfoResponse _previewInfo;
        private byte[] _preview;
        private LantavoScanResult _result;
        private string _activeScanner;

        public LantavoScanServiceStandIn(string outputFolder, string firmwareVersion, string serialNumber)
        {
            _outputFolder = outputFolder;
            FirmwareVersion = firmwareVersion;
            SerialNumber = serialNumber;
        }

        public string FirmwareVersion { get; }

        public string SerialNumber { get; }

        /// <summary>
        /// The scans this scanner has made.
        /// </summary>
        public int ScanCount { get; private set; }

        /// <summary>
        /// Starts the scan; false while another scan is open, or for a setting without
        /// resolution or size.
        /// </summary>
        public bool SetScanRequest(LantavoScanRequest request)
        {
            lock (_sync)
            {
                if (_state != LantavoScanState.Ready)
                {
                    _stateException = new InvalidOperationException("A scan is open already.");
                    return false;
                }
                if (request?.Setting == null || request.OutputResolution <= 0 || request.Setting.Width <= 0 || request.Setting.Height <= 0)
                {
                    _stateException = new ArgumentException("The scanner cannot scan without resolution and size.");
                    return false;
                }
                _state = LantavoScanState.Scanning;
                _stateException = null;
                _result = null;
            }
            Task.Run(() => Scan(request));
            return true;
        }

        public LantavoScanState RetrieveState()
        {
            lock (_sync)
            {
                return _state;
            }
        }

        public Exception RetrieveStateException() => _stateException;

        public LantavoPreviewInfoResponse RetrievePreviewInfo() => _previewInfo;

        public Stream RetrievePreviewStream() => new MemoryStream(_preview ?? new byte[0]);

        public LantavoScanResult RetrieveScanResult() => _result;

        public void CloseScan()
        {
            lock (_sync)
            {
                if (_state != LantavoScanState.Scanning && _state != LantavoScanState.TransferImageData)
                {
                    _state = LantavoScanState.Ready;
                    _previewInfo = null;
                    _preview = null;
                }
            }
        }

        /// <summary>
        /// Cancels an open scan and makes the scanner ready.
        /// </summary>
        public void ResetScanner()
        {
            lock (_sync)
            {
                _stateException = _state == LantavoScanState.Ready ? _stateException : new OperationCanceledException("The scanner was reset.");
                _state = LantavoScanState.Ready;
            }
        }

        /// <summary>
        /// The stand-in has no lamp to calibrate.
        /// </summary>
        public void LightNormalization()
        {
        }

        public LantavoScannerStatus RetrieveScannerStatus() => new LantavoScannerStatus
        {
            DocumentStatus = LantavoScannerDocumentStatus.DocumentInserted,
            HardwareStatus = RetrieveState() == LantavoScanState.Scanning ? LantavoScannerHardwareStatus.Busy : LantavoScannerHardwareStatus.Ready,
            ButtonStatus = LantavoScannerButtonStatus.Released,
            FirmwareVersion = FirmwareVersion,
            SerialNumber = SerialNumber
        };

        public LantavoScannerInformation RetrieveScannerInformation() => new LantavoScannerInformation { FirmwareVersion = FirmwareVersion, SerialNumber = SerialNumber, DisplayName = _activeScanner };

        public void SetActiveScanner(LantavoScannerInfo scanner)
        {
            _activeScanner = scanner?.ScannerDescription?.DisplayName;
        }

        private void Scan(LantavoScanRequest request)
        {
            try
            {
                Task.Delay(request.ScanSpeed == LantavoScanSpeed.Fast ? 100 : request.ScanSpeed == LantavoScanSpeed.Normal ? 300 : 600).Wait();
                var setting = request.Setting;
                var width = Pixels(setting.Width, request.OutputResolution);
                var height = Pixels(setting.Height, request.OutputResolution);
                var previewResolution = Math.Min(request.OutputResolution, request.PreviewMaximumPixels * 25.4 / Math.Max(setting.Width, setting.Height));
                var preview = Image(LantavoDocumentFormatType.Pnm, setting.ColorMode, Pixels(setting.Width, previewResolution), Pixels(setting.Height, previewResolution));
                Directory.CreateDirectory(_outputFolder);
                int number;
                lock (_sync)
                {
                    number = ++ScanCount;
                    _previewInfo = new LantavoPreviewInfoResponse { PixelWidth = Pixels(setting.Width, previewResolution), PixelHeight = Pixels(setting.Height, previewResolution), Resolution = previewResolution };
                    _preview = preview;
                    _state = LantavoScanState.TransferImageData;
                }
                var path = Path.Combine(_outputFolder, "scan-" + number + (request.DocumentFormatType == LantavoDocumentFormatType.Bmp ? ".bmp" : ".pnm"));
                File.WriteAllBytes(path, Image(request.DocumentFormatType, setting.ColorMode, width, height));
                lock (_sync)
                {
                    _result = new LantavoScanResult { ScanSuccessful = true, FilePath = path, FileSize = new FileInfo(path).Length };
                    _state = LantavoScanState.ScanSuccessful;
                }
            }
            catch (Exception ex)
            {
                // A failed scan ends as canceled; RetrieveStateException gives the reason.
                lock (_sync)
                {
                    _stateException = ex;
                    _result = new LantavoScanResult { ScanSuccessful = false };
                    _state = LantavoScanState.ScanCanceled;
                }
            }
        }

        private static int Pixels(double millimetres, double resolution) => Math.Max(1, (int)Math.Round(millimetres / 25.4 * resolution));

        /// <summary>
        /// A gradient of the given size: PNM (P5 grey, P6 colour) or BMP (24 bits).
        /// </summary>
        private static byte[] Image(LantavoDocumentFormatType format, LantavoColorMode colorMode, int width, int height)
        {
            var color = colorMode == LantavoColorMode.Color;
            if (format == LantavoDocumentFormatType.Bmp)
            {
                var row = (width * 3 + 3) / 4 * 4;
                var bmp = new byte[54 + row * height];
                Encoding.ASCII.GetBytes("BM").CopyTo(bmp, 0);
                BitConverter.GetBytes(bmp.Length).CopyTo(bmp, 2);
                BitConverter.GetBytes(54).CopyTo(bmp, 10);
                BitConverter.GetBytes(40).CopyTo(bmp, 14);
                BitConverter.GetBytes(width).CopyTo(bmp, 18);
                BitConverter.GetBytes(height).CopyTo(bmp, 22);
                BitConverter.GetBytes((short)1).CopyTo(bmp, 26);
                BitConverter.GetBytes((short)24).CopyTo(bmp, 28);
                for (var y = 0; y < height; y++)
                {
                    for (var x = 0; x < width; x++)
                    {
                        var value = (byte)(255 * x / Math.Max(1, width - 1));
                        bmp[54 + y * row + x * 3] = value;
                        bmp[54 + y * row + x * 3 + 1] = color ? (byte)(255 * y / Math.Max(1, height - 1)) : value;
                        bmp[54 + y * row + x * 3 + 2] = value;
                    }
                }
                return bmp;
            }
            var header = Encoding.ASCII.GetBytes((color ? "P6" : "P5") + "\n" + width + " " + height + "\n255\n");
            var channels = color ? 3 : 1;
            var pnm = new byte[header.Length + width * height * channels];
            header.CopyTo(pnm, 0);
            for (var i = 0; i < width * height * channels; i++)
            {
                pnm[header.Length + i] = (byte)(255 * (i / channels % width) / Math.Max(1, width - 1));
            }
            return pnm;
        }
    }
}
