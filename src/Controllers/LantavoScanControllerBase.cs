/*
 * Polls a scan service once a second for scanner status and publishes it through change-notifying
 * properties, then runs scans one at a time. The timer callback writes the status properties; this
 * class listens to its own changes, so the first Connected status sends the active scanner to the
 * service and the first Ready hardware status pulls full scanner information. Changes to firmware
 * or serial number in that information are forwarded to the scanner controller. A scan sets a
 * request, polls the service state until a preview is rendered, polls again for the result,
 * updates the scan counters and always closes the scan. All service calls go through the
 * overridable ExecuteServiceProxyCall.
 */
using System;
using System.ComponentModel;
using System.Threading;
using System.Threading.Tasks;
using De.Lantavo.Common;
using De.Lantavo.Common.Model;
using De.Lantavo.Scanner;
using De.Lantavo.ScanService;

namespace De.Lantavo.Client.Common.Controllers
{
    // ReSharper disable once InconsistentNaming
    public class LantavoScanControllerBase : LantavoControllerBase, ILantavoScanController
    {
        #region Constructors

        /// <summary>
        /// Both dependencies are required. Every handler is attached before the status timer
        /// starts, so the notifications raised by the first status poll already reach them.
        /// </summary>
        public LantavoScanControllerBase(ILantavoScanPreviewUpdateManager scanPreviewUpdateManager, ILantavoScannerController scannerController)
          : base(true )
        {
            if (scannerController == null)
                throw new ArgumentNullException(nameof(scannerController));
            if (scanPreviewUpdateManager == null)
                throw new ArgumentNullException(nameof(scanPreviewUpdateManager));

            _scanPreviewUpdateManager = scanPreviewUpdateManager;
            _scannerController = scannerController;

            _scanServiceConnectionStatus = ConnectionStatus.None;
            _scannerHardwareStatus = default(LantavoScannerHardwareStatus);
            _scannerDocumentStatus = default(LantavoScannerDocumentStatus);
            _scannerButtonStatus = default(LantavoScannerButtonStatus);
            _scanInProgress = false;

            // Attached first so that firmware and serial values written by the status poll are
            // forwarded to the scanner controller.
            _scannerInformation.PropertyChanged += ScannerInformation_PropertyChanged;

            _scannerController.PropertyChanged += ScannerController_PropertyChanged;
            // The class listens to its own PropertyChanged so that status transitions can trigger
            // follow-up service calls.
            PropertyChanged += This_PropertyChanged;

            _timerUpdateScannerStatus = new LantavoTimer("UpdateScannerStatus" + GetHashCode(), 0, 1000, true, UpdateScannerStatusAsync);
            _timerUpdateScannerStatus.Start();
        }

        #endregion

        #region Event Handlers

        /// <summary>
        /// Runs inside property setters called from the status timer, so exceptions are traced and
        /// not rethrown into the poll.
        /// </summary>
        private void ScannerInformation_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            try
            {
                switch (e.PropertyName)
                {
                    case nameof(ScannerInformation.FirmwareVersion):
                        _scannerController.SetScannerFirmware(ScannerInformation.FirmwareVersion);
                        LantavoTracer.TraceInfo(@"Firmware version changed to ""{0}"".", ScannerInformation.FirmwareVersion);
                        break;
                    case nameof(ScannerInformation.SerialNumber):
                        _scannerController.SetScannerSerialNumber(ScannerInformation.SerialNumber);
                        LantavoTracer.TraceInfo(@"Serial number changed to ""{0}"".", ScannerInformation.SerialNumber);
                        break;
                }
            }
            catch (Exception ex)
            {
                LantavoTracer.TraceException(ex);
            }
        }

        /// <summary>
        /// The status setters raise notifications only when the value changes. So
        /// DoSetActiveScanner runs once per transition to Connected, and scanner information is
        /// fetched once per transition to Ready, not on every poll.
        /// </summary>
        private void This_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            try
            {
                switch (e.PropertyName)
                {
                    case nameof(ScanServiceConnectionStatus):
                        if (ScanServiceConnectionStatus != ConnectionStatus.Connected)
                            break;
                        DoSetActiveScanner();
                        LantavoTracer.TraceInfo("DoSetActiveScanner called successfully (from scan-controller).");
                        break;
                    case nameof(ScannerHardwareStatus):
                        if (ScannerHardwareStatus == LantavoScannerHardwareStatus.Ready)
                            ScannerInformation.Merge(RetrieveScannerInformation());

                        break;
                }
            }
            catch (Exception ex)
            {
                LantavoTracer.TraceException(ex);
            }
        }

        /// <summary>
        /// Sends the new active scanner to the service whenever the scanner controller reports a
        /// change. If ScanService is still null, the call throws and the exception is only traced.
        /// </summary>
        private void ScannerController_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            try
            {
                switch (e.PropertyName)
                {
                    case nameof(ILantavoScannerController.ActiveScanner):
                        DoSetActiveScanner();
                        LantavoTracer.TraceInfo("DoSetActiveScanner called successfully (from scanner-controller).");
                        break;
                }
            }
            catch (Exception ex)
            {
                LantavoTracer.TraceException(ex);
            }
        }

        #endregion

        #region Protected Methods

        public void Initialize()
        {
            
        }


        /// <summary>
        /// Goes through ExecuteServiceProxyCall like every other service call, so an override of
        /// the wrapper also applies here.
        /// </summary>
        public LantavoScannerInformation RetrieveScannerInformation()
        {
            return ExecuteServiceProxyCall(() => ScanService.RetrieveScannerInformation());
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Always returns a result. A rejected request or any exception during the scan yields a
        /// result with ScanSuccessful set to false, because exceptions are traced rather than
        /// rethrown. Counters are updated only for a successful result.
        /// </summary>
        public async Task<LantavoScanResult> StartScanAsync(LantavoScanSetting scanSetting, bool isPreviewScan, LantavoDocumentFormatType documentFormatType, LantavoScanSpeed scanSpeed, double resolutionFactor)
        {
            if (scanSetting == null)
                throw new ArgumentNullException(nameof(scanSetting));

            LantavoScanResult scanResult = null;
            // Only one scan runs at a time. The semaphore is created with count 1 and is released
            // in the outer finally even when the scan throws. A second caller awaits the first
            // scan's end without blocking its thread.
            await _scanServiceSemaphore.Semaphore.WaitAsync();
            try
            {
                try
                {
                    var scanRequest = new LantavoScanRequest(scanSetting, isPreviewScan, 500, documentFormatType, scanSpeed);
                    // A factor of 0 or less leaves the resolution unchanged; for example, 0.5
                    // halves OutputResolution.
                    if (resolutionFactor > 0.0)
                        scanRequest.OutputResolution *= resolutionFactor;
                    // SetScanRequest reports acceptance as a bool. When it returns false, no
                    // transfer or result polling happens and scanResult stays null.
                    if (ExecuteServiceProxyCall(() => ScanService.SetScanRequest(scanRequest)))
                    {
                        ScanInProgress = true;
                        // Throws if the service drops to Ready or ScanCanceled. The catch below
                        // logs this, and the finally still closes the scan.
                        await TransferImageDataThreadAsync();
                        scanResult = await RetrieveScanResultAsync();
                    }
                    else
                        LantavoTracer.TraceWarning("ScanRequest failed!");
                    // Builds an updated copy of the controller's counters and hands it back.
                    // Example: a colour scan of size 210 by 297 adds 297 to RunLength, 62370 to
                    // ColorArea, and 1 each to ColorCount and Count.
                    if (scanResult != null && scanResult.ScanSuccessful)
                    {
                        var scanCounter = new LantavoScanCounter();
                        scanCounter.Merge(_scannerController.ScanCounter);
                        scanCounter.RunLength += _latestScanSize.Height;
                        if (scanRequest.ColorMode == LantavoColorMode.Color)
                        {
                            scanCounter.ColorArea += _latestScanSize.Width * _latestScanSize.Height;
                            scanCounter.ColorCount++;
                        }
                        else
                        {
                            scanCounter.MonoArea += _latestScanSize.Width * _latestScanSize.Height;
                            scanCounter.MonoCount++;
                        }
                        ++scanCounter.Count;
                        _scannerController.SetScanCounter(scanCounter);
                    }
                }
                catch (Exception exception)
                {
                    LantavoTracer.TraceException(exception);
                }
                finally
                {
                    // Runs after every attempt, including a rejected request, so the service scan
                    // is closed and ScanInProgress is reset before the semaphore is released.
                    CleanupImageTransfer();
                    ScanInProgress = false;
                }
            }
            finally
            {
                _scanServiceSemaphore.Semaphore.Release();
            }

            return scanResult ?? new LantavoScanResult { ScanSuccessful = false };
        }

        /// <summary>
        /// Clears the preview state before asking the service to reset the scanner.
        /// </summary>
        public void ResetScanner()
        {
            _scanPreviewUpdateManager.Reset();

            ExecuteServiceProxyCall(() => ScanService.ResetScanner());
        }

        public void LightNormalization()
        {
            _scanPreviewUpdateManager.Reset();

            ExecuteServiceProxyCall(() => ScanService.LightNormalization());
        }

        /// <summary>
        /// Empty hooks for subclasses.
        /// </summary>
        public virtual void StopScanService()
        {
        }

        public virtual void StartScanService()
        {
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Moves the polling loop onto the thread pool so the caller's context is not used for the
        /// 100 ms waits.
        /// </summary>
        private Task TransferImageDataThreadAsync()
        {
            return Task.Run(async () => await TransferImageDataAsync());
        }

        /// <summary>
        /// Polls the service state every 100 ms. Only the first poll that sees TransferImageData or
        /// ScanSuccessful fetches the preview and ends the loop. Any other state keeps it polling.
        /// The delay also runs after that last poll, so the method returns about 100 ms after the
        /// preview is rendered.
        /// </summary>
        private async Task TransferImageDataAsync()
        {
            var previousState = default(LantavoScanState);
            var transferNotFinished = true;
            while (transferNotFinished)
            {
                var scanState = ExecuteServiceProxyCall(() => ScanService.RetrieveState());
                switch (scanState)
                {
                    case LantavoScanState.Ready:
                    case LantavoScanState.ScanCanceled:
                        // Ready or ScanCanceled ends the wait with an exception only when it is
                        // first seen. If the state is still unchanged from the previous poll,
                        // polling continues. The initial previousState is the default value, so a
                        // first poll that returns that default state does not throw.
                        if (previousState != scanState)
                        {
                            var scanException = ExecuteServiceProxyCall(() => ScanService.RetrieveStateException());
                            throw new InvalidOperationException("Scan not possible", scanException);
                        }
                        break;
                    case LantavoScanState.TransferImageData:
                    case LantavoScanState.ScanSuccessful:
                        if (previousState != scanState)
                        {
                            // Without preview info, no stream is requested and _latestScanSize
                            // keeps its earlier value.
                            var previewInfo = ExecuteServiceProxyCall(() => ScanService.RetrievePreviewInfo());
                            if (previewInfo != null)
                            {
                                // The stream is disposed once the preview manager has turned it
                                // into an image and returned its size.
                                using (var stream = ExecuteServiceProxyCall(() => ScanService.RetrievePreviewStream()))
                                    _latestScanSize = _scanPreviewUpdateManager.ConvertStreamToImage(stream, previewInfo);
                            }
                            transferNotFinished = false;
                        }
                        break;
                }
                previousState = scanState;

                await Task.Delay(100);
            }
        }

        /// <summary>
        /// Runs the blocking result poll on the thread pool so the awaiting scan method does not
        /// block its thread.
        /// </summary>
        private async Task<LantavoScanResult> RetrieveScanResultAsync()
        {
            return await Task.Run(() => RetrieveScanResult());
        }

        private async Task<LantavoScannerInformation> RetrieveScanInformationAsync()
        {
            return await Task.Run(() => RetrieveScannerInformation());
        }

        /// <summary>
        /// Polls every 100 ms. A result is requested only on a poll where the state is within the
        /// enum range ScanSuccessful through ScanCanceled and differs from the previous poll. The
        /// loop ends once a non-null result arrives. The range check depends on the numeric order
        /// of LantavoScanState.
        /// </summary>
        private LantavoScanResult RetrieveScanResult()
        {
            ManualResetEvent waitEvent = null;
            LantavoScanResult scanResult = null;

            try
            {
                var oldState = default(LantavoScanState);
                var waitingForScanResult = true;
                // This event is never set, so each WaitOne(100) simply times out after 100 ms.
                waitEvent = new ManualResetEvent(false);

                while (waitingForScanResult)
                {
                    var newState = ExecuteServiceProxyCall(() => ScanService.RetrieveState());

                    if (newState >= LantavoScanState.ScanSuccessful && newState <= LantavoScanState.ScanCanceled && oldState != newState)
                    {
                        scanResult = ExecuteServiceProxyCall(() => ScanService.RetrieveScanResult());

                        if (scanResult != null)
                            waitingForScanResult = false;
                    }

                    oldState = newState;

                    waitEvent.WaitOne(100);  // To not use Sleep(), which does its job of passing control over to the next thread.
                }
            }
            finally
            {
                waitEvent?.Dispose();
            }

            return scanResult;
        }

        /// <summary>
        /// Tells the service to close the current scan; called from StartScanAsync's finally.
        /// </summary>
        private void CleanupImageTransfer()
        {
            ExecuteServiceProxyCall(() => ScanService.CloseScan());
        }

        /// <summary>
        /// The timer callback. When the status call returns nothing, throws or cannot run because
        /// ScanService is null, every status is reset to its default, the connection becomes
        /// Disconnected and firmware and serial become empty. The returned task carries true only
        /// when a status was read.
        /// </summary>
        private Task<bool> UpdateScannerStatusAsync(CancellationToken cancellationToken)
        {
            LantavoScannerStatus scannerStatus = null;

            if (ScanService != null)
            {
                try
                {
                    scannerStatus = ExecuteServiceProxyCall(() => ScanService.RetrieveScannerStatus());
                }
                catch (Exception exception)
                {
                    // Failures are expected while the service is unreachable, so they are traced
                    // at debug level and treated like a missing status.
                    LantavoTracer.TraceDebug(@"Error when calling {0}(): {1}.", nameof(ILantavoScanService.RetrieveScannerStatus), LantavoNewToolsPortable.MessageAndType(exception));
                }
            }

            if (scannerStatus != null)
            {
                ScannerDocumentStatus = scannerStatus.DocumentStatus;
                // Hardware status is written before connection status. So a Ready transition
                // fetches scanner information before the Connected transition sends the active
                // scanner.
                ScannerHardwareStatus = scannerStatus.HardwareStatus;
                ScannerButtonStatus = scannerStatus.ButtonStatus;
                ScanServiceConnectionStatus = ConnectionStatus.Connected;

                ScannerInformation.FirmwareVersion = scannerStatus.FirmwareVersion;
                ScannerInformation.SerialNumber = scannerStatus.SerialNumber;
            }
            else
            {
                ScannerDocumentStatus = default(LantavoScannerDocumentStatus);
                ScannerHardwareStatus = default(LantavoScannerHardwareStatus);
                ScannerButtonStatus = default(LantavoScannerButtonStatus);
                ScanServiceConnectionStatus = ConnectionStatus.Disconnected;

                ScannerInformation.FirmwareVersion = string.Empty;
                ScannerInformation.SerialNumber = string.Empty;
            }

            // A new object is built on every poll, even from a null status. The setter's value
            // comparison keeps this from raising a notification on every tick.
            ScannerStateInfo = new LantavoScannerStateInfo(scannerStatus);

            return (scannerStatus != null).CreateCompletedTask();
        }

        #endregion

        #region Private Members

        /// <summary>
        /// Calls UpdateScannerStatusAsync; stopped in Dispose.
        /// </summary>
        private readonly LantavoTimer _timerUpdateScannerStatus;
        /// <summary>
        /// Initial and maximum count of 1, so StartScanAsync admits one scan at a time.
        /// </summary>
        private readonly LantavoSemaphore _scanServiceSemaphore = new LantavoSemaphore(1, 1);
        private readonly ILantavoScannerController _scannerController;
        private readonly LantavoScannerInformation _scannerInformation = new LantavoScannerInformation();
        private readonly ILantavoScanPreviewUpdateManager _scanPreviewUpdateManager;
        /// <summary>
        /// Written by the image transfer and read by the counter update after a successful scan.
        /// </summary>
        private LantavoMillimeterSizePlain _latestScanSize;
        private LantavoScannerStateInfo _scannerStateInfo = new LantavoScannerStateInfo();
        private bool _disposed;

        #endregion Private Members

        #region Protected Methods

        /// <summary>
        /// Base versions just invoke the delegate; a null delegate does nothing or returns the
        /// default value. Subclasses may override these to wrap every service call.
        /// </summary>
        protected virtual void ExecuteServiceProxyCall(Action call)
        {
            call?.Invoke();
        }

        protected virtual TReturn ExecuteServiceProxyCall<TReturn>(Func<TReturn> call)
        {
            if (call == null)
                return default(TReturn);

            return call();
        }

        /// <summary>
        /// The display name becomes null when there is no active scanner or it has no description.
        /// The service is told in either case.
        /// </summary>
        protected void DoSetActiveScanner()
        {
            ScannerInformation.DisplayName = _scannerController.ActiveScanner?.ScannerDescription?.DisplayName;

            ExecuteServiceProxyCall(() => ScanService.SetActiveScanner(_scannerController.ActiveScanner));
        }

        #endregion Protected Methods

        #region Dispose Pattern

        /// <summary>
        /// Repeated calls do nothing after the first. Managed cleanup stops the status timer and
        /// detaches all three handlers attached in the constructor.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!_disposed)
            {
                if (disposing)
                {
                    _timerUpdateScannerStatus.Stop();

                    PropertyChanged -= This_PropertyChanged;

                    if (_scannerController != null)
                        _scannerController.PropertyChanged -= ScannerController_PropertyChanged;

                    if (ScannerInformation != null)
                        ScannerInformation.PropertyChanged -= ScannerInformation_PropertyChanged;
                }

                _disposed = true;
            }
        }

        public void Dispose()
        {
            Dispose(true);

            GC.SuppressFinalize(this);
        }

        #endregion Dispose Pattern

        #region Service, scan settings, and scanner information

        /// <summary>
        /// Set by subclasses. The status poll checks it for null; other callers do not.
        /// </summary>
        protected ILantavoScanService ScanService { get; set; }

        #endregion

        #region Interface ILantavoScanController

        #region ScanServiceConnectionStatus

        /// <summary>
        /// These property-name constants carry the same text as the nameof checks in the handlers
        /// above. Renaming a property without its constant would stop those handlers from reacting.
        /// </summary>
        public const string ScanServiceConnectionStatusPropertyName = "ScanServiceConnectionStatus";
        private ConnectionStatus _scanServiceConnectionStatus;

        public ConnectionStatus ScanServiceConnectionStatus
        {
            get { return _scanServiceConnectionStatus; }
            protected set
            {
                if (_scanServiceConnectionStatus == value)
                    return;

                _scanServiceConnectionStatus = value;
                OnPropertyChanged(ScanServiceConnectionStatusPropertyName);
            }
        }

        #endregion

        #region ScanInProgress

        public const string ScanInProgressPropertyName = "ScanInProgress";
        private bool _scanInProgress;

        public bool ScanInProgress
        {
            get { return _scanInProgress; }
            private set
            {
                if (_scanInProgress == value)
                    return;

                _scanInProgress = value;
                OnPropertyChanged(ScanInProgressPropertyName);
            }
        }

        #endregion

        #region ScannerInformation

        public LantavoScannerInformation ScannerInformation => _scannerInformation;

        #endregion

        #region ScannerHardwareStatus

        public const string ScannerHardwareStatusPropertyName = "ScannerHardwareStatus";
        private LantavoScannerHardwareStatus _scannerHardwareStatus;

        public LantavoScannerHardwareStatus ScannerHardwareStatus
        {
            get { return _scannerHardwareStatus; }
            private set
            {
                if (_scannerHardwareStatus == value)
                    return;

                _scannerHardwareStatus = value;
                OnPropertyChanged(ScannerHardwareStatusPropertyName);
            }
        }

        #endregion

        #region ScannerDocumentStatus

        public const string ScannerDocumentStatusPropertyName = "ScannerDocumentStatus";
        private LantavoScannerDocumentStatus _scannerDocumentStatus;

        public LantavoScannerDocumentStatus ScannerDocumentStatus
        {
            get { return _scannerDocumentStatus; }
            private set
            {
                if (_scannerDocumentStatus == value)
                    return;

                _scannerDocumentStatus = value;
                OnPropertyChanged(ScannerDocumentStatusPropertyName);
            }
        }

        #endregion

        #region ScannerButtonStatus

        public const string ScannerButtonStatusPropertyName = "ScannerButtonStatus";
        private LantavoScannerButtonStatus _scannerButtonStatus;

        public LantavoScannerButtonStatus ScannerButtonStatus
        {
            get { return _scannerButtonStatus; }
            private set
            {
                if (_scannerButtonStatus == value)
                    return;

                _scannerButtonStatus = value;
                OnPropertyChanged(ScannerButtonStatusPropertyName);
            }
        }

        #endregion

        #region ScannerStateInfo

        public const string ScannerStateInfoPropertyName = "ScannerStateInfo";

        public LantavoScannerStateInfo ScannerStateInfo
        {
            get { return _scannerStateInfo; }
            private set
            {
                // Non-null values are compared with ValueEquals, and null to null counts as equal.
                // Otherwise a change notification is raised and the new reference is stored.
                if ((_scannerStateInfo != null && _scannerStateInfo.ValueEquals(value)) || (_scannerStateInfo == null && value == null))
                    return;

                _scannerStateInfo = value;
                OnPropertyChanged(ScannerStateInfoPropertyName);
            }
        }

        #endregion

        #endregion Interface ILantavoScanController
    }
}
