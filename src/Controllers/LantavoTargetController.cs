using System;
using System.Linq;
using System.Threading.Tasks;
using De.Lantavo.Client.Common.View;
using De.Lantavo.Client.Common.ViewModel;
using De.Lantavo.Common;
using De.Lantavo.Common.Model;
using De.Lantavo.Printer;

namespace De.Lantavo.Client.Common.Controllers
{
    /// <summary>
    /// Central access class to synchronize the local available targets and
    /// the server. Targets are printers and copiers.
    /// </summary>
    public class LantavoTargetController : LantavoController, ILantavoTargetController, ILantavoTargetProvider, ILantavoMediaSizeProvider
    {
        #region Construction and Initialization

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="communicationContext">Interface to communicate with the server.</param>
        /// <param name="changesManager">Interface to register for changes on the server.</param>
        /// <param name="connectionController">Interface to to the ConnectionInfo and begin/end SystemBusy indicator.</param>
        /// <param name="providers">Provider interface which will be initialized with myself.</param>
        public LantavoTargetController(ILantavoCommunicationContext communicationContext, ILantavoChangesManager changesManager, ILantavoConnectionController connectionController, ILantavoProviders providers)
            : base(communicationContext, changesManager, connectionController)
        {
            if (providers == null)
                throw new ArgumentNullException("providers");

            // All collections exist before the providers are set to this instance, so a provider
            // that reads them straight away finds them non-null.
            _hostPrinter = null;
            _guestPrinters = new System.Collections.ObjectModel.ObservableCollection<LantavoInstalledPrinter>();
            _targets = new System.Collections.ObjectModel.ObservableCollection<ILantavoTarget>();
            _installedPrinters = new System.Collections.ObjectModel.ObservableCollection<LantavoInstalledPrinter>();
            _printServices = new System.Collections.ObjectModel.ObservableCollection<LantavoPrintServiceInfo>();

            providers.TargetProvider = this;
            providers.MediaSizeProvider = this;

            _executorUpdateAllTargetCollections = new LantavoTaskExecutionHelper("TargetController-UpdateAllTargets")
                .SetWorker(UpdateAllTargetCollectionsViaExecutionHelperAsync);
            _executorUpdatePrintServices = new LantavoTaskExecutionHelper("TargetController-UpdatePrintServices")
                .SetWorker(UpdatePrintServicesViaExecutionHelperAsync);
            _feederInfoList = new System.Collections.ObjectModel.ObservableCollection<LantavoRollSizeInfoHelper>();
            // RollSizesWrapper mirrors _feederInfoList. Each entry is wrapped in a checkable
            // helper, and unwrapping returns the wrapped RollSizeInfo.
            _rollSizesWrapper = new LantavoSynchronizedCollectionHolder<LantavoRollSizeInfoHelper, LantavoCheckableRollSizeInfoHelper>(
                ConvertFromRollSizeInfo,
                ConvertToRollSizeInfo,
                CleanRollSizeInfoHelper)
            {
                SourceItems = _feederInfoList
            };

            // The handler is attached before the initial roll size build, so later HostPrinter and
            // MediaIdAsString changes keep the list current.
            PropertyChanged += Own_PropertyChanged;
            // At this point HostPrinter is still null, so the first build contains only the "Auto"
            // entry.
            RegisterHostPrinter(HostPrinter);
            UpdateFeederInfoListInternal();

            // Server change notifications for Targets and PrintServices are routed to the two
            // executors, which run the refresh workers.
            FinalizeConstructor(null,
                new ChangeDictionary
                {
                    { LantavoChanges.Targets, _executorUpdateAllTargetCollections },
                    { LantavoChanges.PrintServices, _executorUpdatePrintServices }
                });

        }

        /// <summary>
        /// Rebuilds the roll size list whenever the host printer or the media id changes, since
        /// both feed into the sizes and check marks that UpdateFeederInfoListInternal produces.
        /// </summary>
        private void Own_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // A null argument carries no property name, so nothing is rebuilt.
            if (e == null)
            {
                return;
            }
            if (e.PropertyName == HostPrinterPropertyName)
            {
                RegisterHostPrinter(HostPrinter);
                UpdateFeederInfoListInternal();
            }
            else if (e.PropertyName == MediaIdAsStringPropertyName)
            {
                UpdateFeederInfoListInternal();
            }
        }
        #endregion

        #region Public Interface

        /// <summary>
        /// Occurs after the targets collection has got updated.
        /// </summary>
        public event EventHandler<EventArgs> TargetsChanged;

        /// <summary>
        /// Occurs after the targets collection has got updated.
        /// </summary>
        public event EventHandler<EventArgs> TargetsCollectionChanged;

        /// <summary>
        /// Add a new target. Since we do not know about the server internal stuff do not take over myself.
        /// </summary>
        /// <param name="installedPrinter">Description of the target, which has been copied into the local context. The new installedPrinter gets the new Id.</param>
        public void AddTarget(LantavoInstalledPrinter installedPrinter)
        {
            if (installedPrinter == null)
                return;

            // Update local list of targets
            AddTargetToAllLists(installedPrinter);

            // Update the installedPrinter instance with Id known from the server.
            installedPrinter.Id =
                CommunicationContext.Execute(
                    service => service.ServiceAddInstalledPrinter(installedPrinter),
                    "service.ServiceAddInstalledPrinter(installedPrinter)",
                    "AddTarget");
        }

        public void DeleteTarget(LantavoInstalledPrinter installedPrinter)
        {
            if (installedPrinter == null)
                return;

            // Update server only since we watch the LantavoChange in this class.
            CommunicationContext.Execute(
                service => service.ServiceDeleteTarget(installedPrinter.Id),
                "service.ServiceDeleteTarget(installedPrinter.Id)",
                "DeleteTarget");
        }

        public void UpdateTarget(LantavoInstalledPrinter installedPrinter)
        {
            if (installedPrinter == null)
                return;

            // Update server only since we watch the LantavoChange in this class.
            CommunicationContext.Execute(
                service => service.ServiceUpdateInstalledPrinter(installedPrinter),
                "service.ServiceUpdateInstalledPrinter(installedPrinter)",
                "UpdateTarget");
        }

        /// <summary>
        /// Triggers a specific action of the host printer
        /// </summary>
        public void ExecuteHostPrinterAction(LantavoOpenApiExecuteFunction function, int additionalParameter)
        {
            // Update server only since we watch the LantavoChange in this class.
            CommunicationContext.Execute(
                service => service.ServiceExecuteHostPrinterAction(function, additionalParameter),
                "service.ServiceExecuteHostPrinterAction(function, additionalParameter)",
                "ExecuteHostPrinterAction");
        }

        /// <summary>
        /// resets the host printers counter
        /// </summary>
        public void ResetHostPrinterCounter(LantavoHostPrinterCounterReset option)
        {
            // Update server only since we watch the LantavoChange in this class.
            CommunicationContext.Execute(
                service => service.ServiceResetHostPrinterCounter(option),
                "service => service.ServiceResetHostPrinterCounter(option)",
                "ResetHostPrinterCounter");
        }
        #endregion

        #region ILantavoTargetProvider

        /// <summary>
        /// returns the target with the given id.
        /// </summary>
        /// <param name="targetId">Looking for this targetId</param>
        public ILantavoTarget GetTargetById(long targetId)
        {
            // Returns null for an unknown Id. Callers that cast to LantavoInstalledPrinter also
            // get null for copiers.
            return Targets.FirstOrDefault(x => x.Id == targetId);
        }

        #endregion

        #region ILantavoMediaSizeProvider

        /// <summary>
        /// Retrieve the max. printable size of the printer. 
        /// </summary>
        /// <param name="targetId">The device to be asked for the capability.</param>
        /// <param name="mediaIdentifier">The current media id.</param>
        /// <returns>The max. printable size in millimeters.</returns>
        public LantavoMillimeterSizePlain GetMaximumSize(long targetId, LantavoMediaIdentifier mediaIdentifier)
        {
            LantavoMillimeterSizePlain result;

            // An unknown target, or a target that is not an installed printer, yields a 0 x 0 size
            // instead of an exception.
            var device = GetTargetById(targetId) as LantavoInstalledPrinter;
            if (device != null)
            {
                result = device.GetMaximumSize(mediaIdentifier.GetMediaIdAsString());
            }
            else
            {
                result = new LantavoMillimeterSizePlain(0, 0);
            }
            return result;
        }

        /// <summary>
        /// Retrieves the sizes of the corresponding feeder, e.g. Roll1. 
        /// </summary>
        /// <param name="targetId">The device to be asked for the capability.</param>
        /// <param name="mediaIdentifier">The current media id.</param>
        /// <param name="feederType">The feeder to be asked for the capability.</param>
        /// <param name="mediaSizeId">The printer feeder media type id.</param>
        /// <returns>Currently possible sizes of the printer.</returns>
        public System.Collections.Generic.IEnumerable<LantavoMillimeterSizePlain> GetSizes(long targetId, LantavoMediaIdentifier mediaIdentifier, LantavoFeederType feederType, int mediaSizeId)
        {
            // Returns null, not an empty sequence, when the target is unknown or is not an
            // installed printer.
            return (GetTargetById(targetId) as LantavoInstalledPrinter)?.GetSizes(mediaIdentifier.GetMediaIdAsString(), feederType, mediaSizeId);
        }

        /// <summary>
        /// Retrieves the available sizes of the corresponding feeder, e.g. Roll1. 
        /// </summary>
        /// <param name="targetId">The device to be asked for the capability.</param>
        /// <param name="mediaIdentifier">The current media id.</param>
        /// <param name="feederType">The feeder to be asked for the capability.</param>
        /// <param name="mediaSizeId">The printer feeder media type id.</param>
        /// <returns>Currently possible sizes of the printer.</returns>
        public System.Collections.Generic.IEnumerable<LantavoMillimeterSizePlain> GetAvailableSizes(long targetId, LantavoMediaIdentifier mediaIdentifier, LantavoFeederType feederType, int mediaSizeId)
        {
            // Returns null, not an empty sequence, when the target is unknown or is not an
            // installed printer.
            return (GetTargetById(targetId) as LantavoInstalledPrinter)?.GetAvailableSizes(mediaIdentifier.GetMediaIdAsString(), feederType, mediaSizeId);
        }
        
        /// <summary>
        /// Discovers the possible sizes for a given feeder type and return the sizes available.
        /// </summary>
        /// <param name="targetId">The device to be asked for the capability.</param>
        /// <param name="feederType">Specify the feeder type for which to get the roll widths.</param>
        /// <param name="mediaSizeId">The printer feeder media type id.</param>
        /// <returns>The possible sizes of the printer.</returns>
        public System.Collections.Generic.IEnumerable<LantavoMillimeterSizePlain> GetPossibleSizes(long targetId, LantavoFeederType feederType, int mediaSizeId)
        {
            // Returns null, not an empty sequence, when the target is unknown or is not an
            // installed printer.
            return (GetTargetById(targetId) as LantavoInstalledPrinter)?.GetPossibleSizes(feederType, mediaSizeId);
        }

        /// <summary>
        /// Returns the main border of the printer.
        /// </summary>
        public LantavoMillimeterBorder GetPrinterBorder(long targetId, LantavoMarginType marginType)
        {
            LantavoInstalledPrinter device = GetTargetById(targetId) as LantavoInstalledPrinter;
            if (device != null)
            {
                LantavoMillimeterBorderPlain border = device.PrinterMillimeterBorder(marginType);
                // The plain border is copied field by field into a new LantavoMillimeterBorder.
                return new LantavoMillimeterBorder(border.Top, border.Left, border.Bottom, border.Right);
            }
            // An unknown target, or one that is not a printer, gets a zero border on all four
            // sides.
            return new LantavoMillimeterBorder(0, 0, 0, 0);
        }

        public LantavoPlacement GetPlacement(long targetId)
        {
            LantavoInstalledPrinter device = GetTargetById(targetId) as LantavoInstalledPrinter;
            // Without a matching printer, a default placement is returned: anchored left, auto
            // rotation off, and MaximumWastage set to -1.
            return device == null
                ? new LantavoPlacement { AnchorRoll = LantavoAnchorRoll.Left, AutoRotation = LantavoAutoRotation.Off, MaximumWastage = -1 }
                : device.Placement;
        }
        #endregion

        #region Protected Methods

        private void OnTargetsChanged()
        {
            TargetsChanged.Raise(this, new EventArgs());
        }
        
        private void OnTargetsCollectionChanged()
        {
            TargetsCollectionChanged.Raise(this, new EventArgs());
        }

        /// <summary>
        /// Callback for the TaskExecutionHelper
        /// </summary>
        private async Task UpdateAllTargetCollectionsViaExecutionHelperAsync()
        {
            // When not logged on, the server is not asked and the result is an empty array, so all
            // target lists are emptied below.
            bool isLoggedOn = ConnectionController.IsLoggedOn;
            var allTargets =
                (isLoggedOn
                    ? CommunicationContext.Execute(service => service.ServiceGetInstalledPrinters(), "service.ServiceGetInstalledPrinters()", "UpdateAllTargetCollectionsViaExecutionHelperAsync")
                    : null) ?? new LantavoInstalledPrinter[] { };
            LantavoTracer.TraceDebug("\"service.ServiceGetInstalledPrinters()\" was {0}called: {1} targets.", isLoggedOn ? "" : "not ", allTargets.Count());
            // Null entries from the server are dropped before the lists are updated.
            var allTargetsList = allTargets.Where(x => x != null).ToList();
            // InstalledPrinters and GuestPrinters take this DisplayName order, while Targets keeps
            // the server order.
            var installedPrinters =
                allTargetsList
                .OfType<LantavoInstalledPrinter>()
                .OrderBy(x => x.DisplayName)
                .ToList();
            var guestPrinters = installedPrinters.Where(x => x.IsGuestPrinter).ToList();

            // The collections are bound to the UI, so they are updated on the dispatcher. The
            // server call above runs before this point, not inside the dispatcher callback.
            await LantavoDispatcherHelper.RunNormalPriorityAsync(() =>
            {
                //Update all targets including the ones from the driver
                bool raiseTargetsCollectionChangedEvent = false;
                // Existing targets are matched by Id and updated in place. Only the two callbacks
                // that set the flag mark a change in the membership of the collection; property
                // copies alone do not set it.
                Targets.UpdateFrom(allTargetsList, LantavoTarget.IdComparer, (target, other) => target.CopyPropertiesFrom(other), (target) => raiseTargetsCollectionChangedEvent = true, (target) => raiseTargetsCollectionChangedEvent = true);

                // Update only from the server known targets
                InstalledPrinters.UpdateCollectionFrom(installedPrinters, LantavoTarget.IdComparer);
                GuestPrinters.UpdateCollectionFrom(guestPrinters, LantavoTarget.IdComparer);

                // The host printer is taken from the refreshed Targets. If it is a different
                // instance, its setter raises PropertyChanged, which rebuilds the roll sizes.
                HostPrinter = Targets.HostPrinter();
                // TargetsChanged is raised on every refresh. TargetsCollectionChanged is raised
                // only when the flag set by the UpdateFrom callbacks is true.
                OnTargetsChanged();
                if (raiseTargetsCollectionChangedEvent)
                {
                    LantavoJobQueuesController.TraceTargetsTest("before raising TargetsCollectionChanged");
                    OnTargetsCollectionChanged();
                    LantavoJobQueuesController.TraceTargetsTest("after  raising TargetsCollectionChanged");
                }
            });
        }

        /// <summary>
        /// The print service list is replaced in full each time. When not logged on, it is left
        /// empty.
        /// </summary>
        private async Task UpdatePrintServicesViaExecutionHelperAsync()
        {
            var receivedPrintServices =
                (ConnectionController.IsLoggedOn
                    ? CommunicationContext.Execute(service => service.ServiceGetPrintServiceInfos(), "service.ServiceGetPrintServiceInfos()", "UpdatePrintServicesViaExecutionHelperAsync")
                    : null) ?? new LantavoPrintServiceInfo[] { };

            await LantavoDispatcherHelper.RunNormalPriorityAsync(() =>
            {
                // Clearing and then re-adding raises one reset notification plus one add
                // notification per item. Existing instances are not kept.
                PrintServices.Clear();
                foreach (var printServiceInfo in receivedPrintServices)
                {
                    PrintServices.Add(printServiceInfo);
                }
            });
        }

        /// <summary>
        /// Keeps the three lists consistent: every printer also goes into InstalledPrinters, and
        /// guest printers also go into GuestPrinters. Copiers go into Targets only.
        /// </summary>
        private void AddTargetToAllLists(ILantavoTarget target)
        {
            Targets.Add(target);
            LantavoInstalledPrinter innerTarget = target as LantavoInstalledPrinter;
            if (innerTarget != null)
            {
                InstalledPrinters.Add(innerTarget);
                if (innerTarget.IsGuestPrinter)
                {
                    GuestPrinters.Add(innerTarget);
                }
            }
        }
        #endregion

        #region Private Methods

        #region Roll sizes helper

        private readonly LantavoSynchronizedCollectionHolder<LantavoRollSizeInfoHelper, LantavoCheckableRollSizeInfoHelper> _rollSizesWrapper;
        private System.Collections.ObjectModel.ObservableCollection<LantavoRollSizeInfoHelper> _feederInfoList;

        public LantavoSynchronizedCollectionHolder<LantavoRollSizeInfoHelper, LantavoCheckableRollSizeInfoHelper> RollSizesWrapper
        {
            get
            {
                return _rollSizesWrapper;
            }
        }

        public string MediaIdAsString
        {
            get
            {
                return _mediaIdAsString;
            }
            set
            {
                // string.Equals compares ordinally. Only a real change raises PropertyChanged,
                // which rebuilds the roll sizes.
                if (!string.Equals(_mediaIdAsString, value))
                {
                    _mediaIdAsString = value;
                    OnPropertyChanged(MediaIdAsStringPropertyName);
                }
            }
        }

        private LantavoCheckableRollSizeInfoHelper ConvertFromRollSizeInfo(LantavoRollSizeInfoHelper rollSizeInfo)
        {
            return new LantavoCheckableRollSizeInfoHelper(rollSizeInfo);
        }

        private LantavoRollSizeInfoHelper ConvertToRollSizeInfo(LantavoCheckableRollSizeInfoHelper checkableRollSizeInfo)
        {
            return checkableRollSizeInfo.RollSizeInfo;
        }

        private void CleanRollSizeInfoHelper(LantavoRollSizeInfoHelper rollSizeInfo, LantavoCheckableRollSizeInfoHelper checkableRollSizeInfo)
        {
        }

        /// <summary>
        /// Rebuilds the roll size entries from the host printer's installed feeders and merges them
        /// into _feederInfoList, which RollSizesWrapper mirrors. The "Auto" entry always comes
        /// first, followed by the plotter and sheet (AutoRoll) sizes, with the roll sizes last.
        /// Without a host printer the list holds only "Auto".
        /// </summary>
        private void UpdateFeederInfoListInternal()
        {
            var helperList = new System.Collections.Generic.List<LantavoRollSizeInfoHelper>();

            helperList.Add(new LantavoRollSizeInfoHelper(LantavoFeederType.AutoRoll, "Auto"));


            var rollSizes = new System.Collections.Generic.List<LantavoRollSizeInfoHelper>();
            var plotterAndSheetSizes = new System.Collections.Generic.List<LantavoRollSizeInfoHelper>();

            bool foundRoll = false;
            if ((_hostPrinter != null))
            {
                // Feeders that are not installed contribute no sizes.
                var feeders = _hostPrinter.PrinterStateInfo.Feeders.Where(x => x.Installed.Installed);
                bool foundPlotter = false;

                bool foundSheet = false;

                foreach (var currentFeeder in feeders)
                {
                    System.Collections.Generic.IEnumerable<LantavoMillimeterSizePlain> currentSizes = null;
                    System.Collections.Generic.IEnumerable<LantavoMillimeterSizePlain> possibleSizes = null;
                    System.Collections.Generic.IEnumerable<LantavoMillimeterSizePlain> possibleStaticSizes = null;

                    // Only the first installed feeder of each type is read; later feeders of the
                    // same type leave all three size lists null and add nothing.
                    switch (currentFeeder.Type)
                    {
                        // For a roll feeder the static possible sizes go to rollSizes, which is
                        // only appended when a roll feeder was found.
                        case LantavoFeederType.Roll:
                            if (!foundRoll)
                            {
                                possibleStaticSizes = _hostPrinter.GetPossibleSizes(currentFeeder.Type, -1);
                                currentSizes = _hostPrinter.GetAvailableSizes(MediaIdAsString, currentFeeder.Type, -1);
                                foundRoll = true;
                            }
                            break;
                        case LantavoFeederType.Plotter:
                            if (!foundPlotter)
                            {
                                foundPlotter = true;
                                currentSizes = _hostPrinter.GetAvailableSizes(MediaIdAsString, currentFeeder.Type, -1);
                                possibleSizes = _hostPrinter.GetPossibleSizes(currentFeeder.Type, -1);
                            }
                            break;
                        case LantavoFeederType.AutoRoll:
                            if (!foundSheet)
                            {
                                foundSheet = true;
                                currentSizes = _hostPrinter.GetAvailableSizes(MediaIdAsString, currentFeeder.Type, -1);
                                possibleSizes = _hostPrinter.GetPossibleSizes(currentFeeder.Type, -1);
                            }
                            break;
                        default:
                            break;
                    }

                    // An entry is checked when the same size Id appears among the feeder's
                    // currently available sizes for MediaIdAsString. For example, possible Ids {1,
                    // 2, 3} with available {2} give one checked entry, for Id 2, and two unchecked
                    // ones.
                    if (possibleSizes != null)
                    {

                        foreach (var possibleSize in possibleSizes)
                        {
                            bool shouldBeChecked = false;

                            if (currentSizes != null)
                            {
                                shouldBeChecked = (from x in currentSizes where x.Id == possibleSize.Id select x).FirstOrDefault() != null;
                            }
                            plotterAndSheetSizes.Add(new LantavoRollSizeInfoHelper(currentFeeder.Type, possibleSize.Id, shouldBeChecked, possibleSize.Width, possibleSize.Height, possibleSize.DisplayName));
                        }
                    }

                    if (possibleStaticSizes != null)
                    {
                        foreach (var possibleSize in possibleStaticSizes)
                        {
                            bool shouldBeChecked = false;
                            if (currentSizes != null)
                            {
                                shouldBeChecked = (from x in currentSizes where x.Id == possibleSize.Id select x).FirstOrDefault() != null;
                            }
                            rollSizes.Add(new LantavoRollSizeInfoHelper(currentFeeder.Type, possibleSize.Id, shouldBeChecked, possibleSize.Width, possibleSize.Height, possibleSize.DisplayName));
                        }
                    }

                }
            }
            // The order here sets the order in the list: plotter and sheet sizes come before roll
            // sizes.
            helperList.AddRange(plotterAndSheetSizes);

            if (foundRoll)
            {
                helperList.AddRange(rollSizes);
            }

            // Entries are matched by feeder type and FeederMediaSizeId. Matching entries keep
            // their instance and take the new content, so the same size Id can appear once per
            // feeder type.
            _feederInfoList.UpdateFrom(helperList, _rollSizeInfoHelperComparer, 
                (entry, other) => entry.CopyContentFrom(other));
        }

        /// <summary>
        /// Two entries count as the same size when both the feeder type and the FeederMediaSizeId
        /// match. Width, height and check state are not compared; they are copied over by
        /// CopyContentFrom.
        /// </summary>
        private static readonly System.Collections.Generic.IEqualityComparer<LantavoRollSizeInfoHelper> _rollSizeInfoHelperComparer =
            new LantavoDelegateComparer<LantavoRollSizeInfoHelper>((a, b) => a.FeederMediaSizeId == b.FeederMediaSizeId && a.FeederType == b.FeederType);

        /// <summary>
        /// Moves the media size subscription from the previous host printer to the new one. It only
        /// acts when the instance passed differs from _hostPrinter, so passing the current value
        /// changes nothing.
        /// </summary>
        private void RegisterHostPrinter(LantavoInstalledPrinter newHostPrinter)
        {
            if (_hostPrinter != newHostPrinter)
            {
                if (_hostPrinter != null)
                {
                    _hostPrinter.PrinterStateInfo.MediaSizes.MediaSizes.CollectionChanged -= HostPrinterMediaSizes_CollectionChanged;
                }

                _hostPrinter = newHostPrinter;
                if (_hostPrinter != null)
                {
                    _hostPrinter.PrinterStateInfo.MediaSizes.MediaSizes.CollectionChanged += HostPrinterMediaSizes_CollectionChanged;
                }
            }
        }

        /// <summary>
        /// Any change to the host printer's media sizes rebuilds the roll size list.
        /// </summary>
        private void HostPrinterMediaSizes_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            UpdateFeederInfoListInternal();
        }
        #endregion

        public static readonly string HostPrinterPropertyName = LantavoNewToolsPortable.GetMemberName<LantavoTargetController, LantavoInstalledPrinter>(x => x.HostPrinter);
        private LantavoInstalledPrinter _hostPrinter;

        /// <summary>
        /// Normally the printer related to the server.
        /// </summary>
        public LantavoInstalledPrinter HostPrinter
        {
            get
            {
                return _hostPrinter;
            }
            set
            {
                // The printer is registered (which assigns the field) before PropertyChanged is
                // raised, so handlers already read the new value.
                if (_hostPrinter != value)
                {
                    RegisterHostPrinter(value);
                    OnPropertyChanged(HostPrinterPropertyName);
                }
            }
        }

        public static readonly string GuestPrintersPropertyName = LantavoNewToolsPortable.GetMemberName<LantavoTargetController, System.Collections.ObjectModel.ObservableCollection<LantavoInstalledPrinter>>(x => x.GuestPrinters);
        private readonly System.Collections.ObjectModel.ObservableCollection<LantavoInstalledPrinter> _guestPrinters;

        /// <summary>
        /// Printers which aren't related to the server.
        /// </summary>
        public System.Collections.ObjectModel.ObservableCollection<LantavoInstalledPrinter> GuestPrinters
        {
            get
            {
                return _guestPrinters;
            }
        }

        private readonly System.Collections.ObjectModel.ObservableCollection<ILantavoTarget> _targets;

        /// <summary>
        /// Printers and Copiers
        /// </summary>
        public System.Collections.ObjectModel.ObservableCollection<ILantavoTarget> Targets
        {
            get
            {
                return _targets;
            }
        }

        private readonly System.Collections.ObjectModel.ObservableCollection<LantavoInstalledPrinter> _installedPrinters;

        /// <summary>
        /// Only Printers
        /// </summary>
        public System.Collections.ObjectModel.ObservableCollection<LantavoInstalledPrinter> InstalledPrinters
        {
            get
            {
                return _installedPrinters;
            }
        }

        private readonly System.Collections.ObjectModel.ObservableCollection<LantavoPrintServiceInfo> _printServices;

        /// <summary>
        /// Contains the PrintServiceInfos.
        /// </summary>
        public System.Collections.ObjectModel.ObservableCollection<LantavoPrintServiceInfo> PrintServices
        {
            get
            {
                return _printServices;
            }
        }

        private readonly LantavoTaskExecutionHelper _executorUpdateAllTargetCollections;
        private readonly LantavoTaskExecutionHelper _executorUpdatePrintServices;

        private string _mediaIdAsString;

        public const string MediaIdAsStringPropertyName = "MediaIdAsString";
        #endregion

    }

}
