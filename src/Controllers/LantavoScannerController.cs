/*
 * Keeps the client's scanner state in step with the service and the scanner settings: the
 * available scanners, the active scanner, firmware, serial number, scan speed, the start-button
 * flag and a scan counter. Three task execution helpers run async workers. Each worker queries the
 * service only while logged on and then applies its results on the dispatcher. The constructor
 * pairs two helpers with change kinds and passes the scanner-list helper on its own. A
 * PropertyChanged handler copies setting changes into the bindable properties. The Set methods
 * either call the service directly or write the settings and save them through UpdateSetting.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Threading.Tasks;
using De.Lantavo.Common;
using De.Lantavo.Common.Model;
using System.Linq;

namespace De.Lantavo.Client.Common.Controllers
{
    public class LantavoScannerController : LantavoController, ILantavoScannerController, INotifyPropertyChanged
    {
        #region Valiables

        

        /// <summary>
        /// Runs UpdateAvailableScannersViaExecutionHelperAsync, the worker that refills
        /// AvailableScanners and picks ActiveScanner again.
        /// </summary>
        private readonly LantavoTaskExecutionHelper _executorUpdateAvailableScanners;

        private readonly LantavoTaskExecutionHelper _executorUpdateScanCounter;

        /// <summary>
        /// Runs the worker that fetches firmware and serial number together, so both values update
        /// as a pair.
        /// </summary>
        private readonly LantavoTaskExecutionHelper _executorUpdateScannerFirmwareAndSerialNumber;

        private readonly ILantavoSettingController _settingController;

        #endregion

        #region Properties
        public const string ActiveScannerPropertyName = "ActiveScanner";
        private LantavoScannerInfo _activeScanner;

        public LantavoScannerInfo ActiveScanner
        {
            get { return _activeScanner; }
            private set
            {
                // Notifies only on a real change, so setting the same scanner again, for example
                // from both the refresh and the settings handler, raises no second event.
                if (value != _activeScanner)
                {
                    _activeScanner = value;
                    OnPropertyChanged(ActiveScannerPropertyName);
                }
            }
        }

        public const string ScannerFirmwarePropertyName = "ScannerFirmware";
        private string _scannerFirmware;

        public string ScannerFirmware
        {
            get { return _scannerFirmware; }
            private set
            {
                if (value != _scannerFirmware)
                {
                    _scannerFirmware = value;
                    OnPropertyChanged(ScannerFirmwarePropertyName);
                }
            }
        }

        public const string ScannerSerialNumberPropertyName = "ScannerSerialNumber";
        private string _scannerSerialNumber;

        public string ScannerSerialNumber
        {
            get { return _scannerSerialNumber; }
            private set
            {
                if (value != _scannerSerialNumber)
                {
                    _scannerSerialNumber = value;
                    OnPropertyChanged(ScannerSerialNumberPropertyName);
                }
            }
        }

        public const string StartButtonEnabledPropertyName = "StartButtonEnabled";
        /// <summary>
        /// Starts as true and changes only when the settings report StartButtonEnabled. The
        /// constructor does not read the stored value.
        /// </summary>
        private bool _startButtonEnabled = true;

        public bool StartButtonEnabled
        {
            get { return _startButtonEnabled; }
            private set
            {
                if (value != _startButtonEnabled)
                {
                    _startButtonEnabled = value;
                    OnPropertyChanged(StartButtonEnabledPropertyName);
                }
            }
        }

        public const string ScanSpeedPropertyName = "ScanSpeed";
        /// <summary>
        /// Stays Fast until SetScanSpeed is called or the settings report a ScanSpeed change.
        /// </summary>
        private LantavoScanSpeed _scanSpeed = LantavoScanSpeed.Fast;

        public LantavoScanSpeed ScanSpeed
        {
            get { return _scanSpeed; }
            private set
            {
                if (value != _scanSpeed)
                {
                    _scanSpeed = value;
                    OnPropertyChanged(ScanSpeedPropertyName);
                }
            }
        }

        /// <summary>
        /// Cleared and refilled in place on the dispatcher, so bindings to this collection stay
        /// attached across refreshes.
        /// </summary>
        public ObservableCollection<LantavoScannerInfo> AvailableScanners { get; private set; }

        /// <summary>
        /// One instance for the controller's lifetime. Fresh counts are merged into it, not swapped
        /// in.
        /// </summary>
        public LantavoScanCounter ScanCounter { get; private set; }

        #endregion

        public LantavoScannerController(ILantavoCommunicationContext communicationContext, ILantavoChangesManager changesManager, ILantavoConnectionController connectionController, ILantavoSettingController settingController)
            : base(communicationContext, changesManager, connectionController)
        {
            if (settingController == null)
                throw new ArgumentNullException("settingController");

            _settingController = settingController;
            // Subscribes before any worker runs, so later changes to the scanner settings reach
            // ScannerSetting_PropertyChanged.
            _settingController.Setting.ScannerSetting.PropertyChanged += ScannerSetting_PropertyChanged;        

            AvailableScanners = new ObservableCollection<LantavoScannerInfo>();

            ScanCounter = new LantavoScanCounter();

            _executorUpdateAvailableScanners = new LantavoTaskExecutionHelper("ScannerController-UpdateAvailableScanners").SetWorker(UpdateAvailableScannersViaExecutionHelperAsync);

            _executorUpdateScanCounter = new LantavoTaskExecutionHelper("ScannerController-UpdateScanCounter").SetWorker(UpdateScanCounterViaExecutionHelperAsync);

            _executorUpdateScannerFirmwareAndSerialNumber = new LantavoTaskExecutionHelper("ScannerController-UpdateScannerFirmwareAndSerialNumber").SetWorker(UpdateScannerFirmwareAndSerialNumberViaExecutionHelperAsync);

            // Each entry pairs a change kind with the helper whose worker reloads that data.
            FinalizeConstructor(null, new ChangeDictionary
            {
                { LantavoChanges.ScannerScannerStatsision, _executorUpdateScanCounter },
                { LantavoChanges.ScannerFirmwareAndSerialNumber, _executorUpdateScannerFirmwareAndSerialNumber },
            },
                _executorUpdateAvailableScanners);
        }      

        /// <summary>
        /// Copies the changed setting into the matching property. Property names not listed here
        /// are ignored.
        /// </summary>
        private void ScannerSetting_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            try
            {
                switch (e.PropertyName)
                {
                    case "CurrentScannerId":
                        ActiveScanner = AvailableScanners.FirstOrDefault(x => x.ScannerIndex == _settingController.Setting.ScannerSetting.CurrentScannerId);
                        break;
                    case "CurrentScannerFirmwareVersion":
                        ScannerFirmware = _settingController.Setting.ScannerSetting.CurrentScannerFirmwareVersion;
                        break;
                    case "CurrentScannerSerialNumber":
                        ScannerSerialNumber = _settingController.Setting.ScannerSetting.CurrentScannerSerialNumber;
                        break;
                    // These cases work only because the constants ScanSpeed and StartButtonEnabled
                    // match the setting's own property names.
                    case ScanSpeedPropertyName:
                        ScanSpeed = _settingController.Setting.ScannerSetting.ScanSpeed;
                        break;
                    case StartButtonEnabledPropertyName:
                        StartButtonEnabled = _settingController.Setting.ScannerSetting.StartButtonEnabled;
                        break;
                }
            }
            catch (Exception ex)
            {
                // The exception is traced and swallowed, so a failure here never propagates back
                // into the setting's change notification.
                LantavoTracer.TraceException(ex);
            }
        }

        /// <summary>
        /// When not logged on, latestScannerInfos stays null. The list is then emptied and
        /// ActiveScanner becomes null.
        /// </summary>
        private async Task UpdateAvailableScannersViaExecutionHelperAsync()
        {
            var latestScannerInfos =
              ConnectionController.IsLoggedOn
                  ? await CommunicationContext.ExecuteAsync(service => service.ServiceGetAvailableScanners(), "service => service.ServiceGetAvailableScanners()", "UpdateAvailableScannersViaExecutionHelperAsync")
                  : null;
            // The collection and properties are changed on the dispatcher, while the service call
            // runs before this, outside it.
            await LantavoDispatcherHelper.RunNormalPriorityAsync(() =>
            {
                AvailableScanners.Clear();
                latestScannerInfos = latestScannerInfos ?? new LantavoScannerInfo[0];
                foreach (var scanner in latestScannerInfos)
                {
                    AvailableScanners.Add(scanner);
                }

                // Matches by ScannerIndex. For example, with CurrentScannerId 2 and scanners
                // indexed 1 and 2, the second becomes active. With no match, ActiveScanner is
                // null.
                ActiveScanner = AvailableScanners.FirstOrDefault(x => x.ScannerIndex == _settingController.Setting.ScannerSetting.CurrentScannerId);
            });
        }

        private async Task UpdateScanCounterViaExecutionHelperAsync()
        {
            var latestScanCounter = ConnectionController.IsLoggedOn ? await CommunicationContext.ExecuteAsync(service => service.ServiceGetScanCounter(), "service => service.ServiceGetScanCounter()", "UpdateScanCounterViaExecutionHelperAsync") : null;

            // A null result, from being logged off or from the service, leaves the current counts
            // untouched.
            if (latestScanCounter != null)
                await LantavoDispatcherHelper.RunNormalPriorityAsync(() => ScanCounter.Merge(latestScanCounter));
        }

        private async Task UpdateScannerFirmwareAndSerialNumberViaExecutionHelperAsync()
        {
            var latestScannerFirmware = ConnectionController.IsLoggedOn ? await CommunicationContext.ExecuteAsync(service => service.ServiceGetScannerFirmware(), "service => service.ServiceGetScannerFirmware()", "UpdateScannerFirmwareAndSerialNumberViaExecutionHelperAsync") : null;
            // IsLoggedOn is checked again before the second call, so a logoff in between gives a
            // null serial number.
            var latestScannerSerialNumber = ConnectionController.IsLoggedOn ? await CommunicationContext.ExecuteAsync(service => service.ServiceGetScannerSerialNumber(), "service => service.ServiceGetScannerSerialNumber()", "UpdateScannerFirmwareAndSerialNumberViaExecutionHelperAsync") : null;

            // Both values are applied only when both arrived. If either is missing, the old
            // firmware and serial number are kept.
            if (latestScannerFirmware != null && latestScannerSerialNumber != null)
            {
                await LantavoDispatcherHelper.RunNormalPriorityAsync(() =>
                    {
                        ScannerFirmware = latestScannerFirmware;
                        ScannerSerialNumber = latestScannerSerialNumber;
                    });
            }
        }

        /// <summary>
        /// The service call is started without being awaited, so this returns before the update
        /// finishes. ScannerFirmware itself is not changed here.
        /// </summary>
        public void SetScannerFirmware(string firmwareVersion)
        {
            CommunicationContext.ExecuteAsync(service => service.ServiceUpdateScannerFirmware(firmwareVersion), "service => service.ServiceUpdateScannerFirmware(firmwareVersion)", "SetScannerFirmware");
        }

        public void SetScannerSerialNumber(string serialNumber)
        {
            CommunicationContext.ExecuteAsync(service => service.ServiceUpdateScannerSerialNumber(serialNumber), "service => service.ServiceUpdateScannerSerialNumber(serialNumber)", "SetScannerSerialNumber");
        }

        /// <summary>
        /// Unlike the firmware and serial number setters, this uses the blocking Execute, so it
        /// returns after the service call.
        /// </summary>
        public void SetScanCounter(LantavoScanCounter scanCounter)
        {
            if (scanCounter == null)
                throw new ArgumentNullException("scanCounter");

            CommunicationContext.Execute(service => service.ServiceUpdateScanCounter(scanCounter), "service.ServiceUpdateScanCounter(scanCounter)", "SetScanCounter");
        }

        /// <summary>
        /// A null scanner is stored as id 0. ActiveScanner is not set here. It follows when the
        /// settings report CurrentScannerId.
        /// </summary>
        public void SetActiveScanner(LantavoScannerInfo newActiveScanner)
        {
            var scannerId = 0;

            if (newActiveScanner != null)
                scannerId = newActiveScanner.ScannerIndex;

            // Saves only when the id really changes, so picking the same scanner again causes no
            // UpdateSetting call.
            if (_settingController.Setting.ScannerSetting.CurrentScannerId != scannerId)
            {
                _settingController.Setting.ScannerSetting.CurrentScannerId = scannerId;
                _settingController.UpdateSetting(_settingController.Setting);
            }
        }

        public void SetScanSpeed(LantavoScanSpeed newScanSpeed, bool store)
        {
            // The speed applies at once; only with store set is it also saved in the settings.
            ScanSpeed = newScanSpeed;
            // When store is true, the settings handler later sets ScanSpeed to the same value,
            // which the setter's equality check turns into a no-op.
            if (store)
            {
                _settingController.Setting.ScannerSetting.ScanSpeed = newScanSpeed;
                _settingController.UpdateSetting(_settingController.Setting);
            }
        }

        /// <summary>
        /// Writes and saves even when the value is unchanged. StartButtonEnabled updates only
        /// through the settings handler, not here.
        /// </summary>
        public void SetStartButtonEnabled(bool newStartButtonEnabled)
        {
            _settingController.Setting.ScannerSetting.StartButtonEnabled = newStartButtonEnabled;
            _settingController.UpdateSetting(_settingController.Setting);
        }
    }
}
