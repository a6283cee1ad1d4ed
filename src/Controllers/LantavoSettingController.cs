/*
 * Keeps client-side copies of the server's system settings, static settings, key code data and two
 * placeholder lists, and sends setting commands such as test emails, time, network, reboot and key
 * code to the service through the communication context. Four execution helpers each wrap one
 * refresh worker and are handed to FinalizeConstructor, two of them keyed by change kinds. Each
 * worker checks the logon state, fetches from the service and applies the result on the
 * dispatcher. The objects are merged in place rather than replaced, so bound instances stay the
 * same. The notification entry list itself is loaded and saved through delegates given to the base
 * list controller, and two static helpers filter items by wildcard file patterns.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.ServiceModel;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using De.Lantavo.Common;
using De.Lantavo.Common.Model;

namespace De.Lantavo.Client.Common.Controllers
{
    /// <summary>
    /// Besides the notification list, it is the callback target for test email results and serves
    /// as the workflow settings provider; the constructor registers it with the providers object.
    /// </summary>
    public class LantavoSettingController : LantavoListEntryController<LantavoNotificationEntry>, ILantavoSettingController,
        ILantavoServiceCallbackSetting, ILantavoWorkflowSettingsProvider, IDisposable
    {
        /// <summary>
        /// Each helper is bound to exactly one worker method in the constructor. The pairs are
        /// system setting, notification placeholders, stamp placeholders and key code data.
        /// </summary>
        private readonly LantavoTaskExecutionHelper _executorUpdateSystemSetting;
        private readonly LantavoTaskExecutionHelper _executorUpdateNotificationPlaceholders;
        private readonly LantavoTaskExecutionHelper _executorUpdateStampPlaceholders;
        private readonly LantavoTaskExecutionHelper _executorUpdateKeyCodeData;

        private LantavoKeyCodeData _keyCodeData;
        public const string KeyCodeDataPropertyName = "KeyCodeData";
        public LantavoKeyCodeData KeyCodeData
        {
            get { return _keyCodeData; }
            // Assigned only in the constructor. The refresh worker merges into the existing
            // instance, so this reference-equality guard and its notification matter only for that
            // first assignment.
            private set
            {
                if (ReferenceEquals(value, _keyCodeData))
                    return;
                _keyCodeData = value;
                OnPropertyChanged(KeyCodeDataPropertyName);
            }
        }

        private bool _rebootPending;
        public const string RebootPendingPropertyName = "RebootPending";
        public bool RebootPending
        {
            get { return _rebootPending; }
            // The only writer is ServiceSetNetworkSetting, which ORs into it. Once true, nothing
            // in this class sets it back to false.
            private set
            {
                if (value == _rebootPending)
                    return;
                _rebootPending = value;
                OnPropertyChanged(RebootPendingPropertyName);
            }
        }

        /// <summary>
        /// Get-only and created once, so anything holding this instance keeps seeing refreshed
        /// values, which arrive through Merge. WorkflowSetting also reads through it.
        /// </summary>
        public LantavoSystemSetting Setting
        {
            get;
        }

        public LantavoSystemSettingStatic StaticSetting
        {
            get;
        }
        /// <summary>
        /// Created once and updated in place by the placeholder worker through UpdateFrom on the
        /// dispatcher, so bindings to the collection stay attached.
        /// </summary>
        public ObservableCollection<LantavoNotificationPlaceholder> NotificationPlaceholders
        {
            get;
        }
        public ObservableCollection<LantavoPlaceholder> StampPlaceholders
        {
            get;
        }

        /// <summary>
        /// Raised by ServiceCallbackReportTestEmailResult with the interaction id and SMTP result
        /// the service reports back.
        /// </summary>
        public event EventHandler<LantavoEmailResultEventArgs> TestEmailSent;

        /// <summary>
        /// The base receives one delegate that loads notification entries from the service and one
        /// that saves added or changed entries, plus LanguageContent as its change kind.
        /// </summary>
        public LantavoSettingController(ILantavoCommunicationContext communicationContext, ILantavoChangesManager changesManager,
            ILantavoConnectionController connectionController, ILantavoProviders providers)
            : base(communicationContext, changesManager, connectionController,
                context => context.Execute(service => service.ServiceGetNotifications(),
                    "context.Execute(service => service.ServiceGetNotifications()", ".ctor"),
                (context, entries) => context.Execute(service => service.ServiceAddUpdateNotifications(entries),
                    "service => service.ServiceAddUpdateNotifications(entries)", ".ctor"),
                LantavoChanges.LanguageContent)
        {
            // Checked before any state is built, because providers is written to further down.
            if (providers == null)
                throw new ArgumentNullException(nameof(providers));

            Setting = new LantavoSystemSetting();
            StaticSetting = new LantavoSystemSettingStatic();
            // Start value until the first key code refresh merges server data into this same
            // instance.
            KeyCodeData = new LantavoKeyCodeData(0, new Tuple<bool, string>[0], string.Empty);
            NotificationPlaceholders = new ObservableCollection<LantavoNotificationPlaceholder>();
            StampPlaceholders = new ObservableCollection<LantavoPlaceholder>();

            // Each helper gets its own name and one worker; the workers read logon state and the
            // service at run time, so building them here has no side effects.
            _executorUpdateSystemSetting =
                new LantavoTaskExecutionHelper("SettingController-UpdateSystemSetting").SetWorker(
                    UpdateSystemSettingViaExecutionHelperAsync);
            _executorUpdateNotificationPlaceholders =
                new LantavoTaskExecutionHelper("SettingController-UpdateNotificationPlaceholders").SetWorker(
                    UpdateNotificationPlaceholdersViaExecutionHelperAsync);
            _executorUpdateStampPlaceholders =
                new LantavoTaskExecutionHelper("SettingController-UpdateStampPlaceholders").SetWorker(
                    UpdateStampPlaceholdersViaExecutionHelperAsync);
            _executorUpdateKeyCodeData =
                new LantavoTaskExecutionHelper("SettingController-UpdateKeyCodeData").SetWorker(
                    UpdateKeyCodeDataViaExecutionHelperAsync);

            // Registration happens after every property and helper exists, so the provider can
            // read WorkflowSetting at once without meeting null.
            providers.WorkflowSettingProvider = this;
            // SMTP setting changes map to the system setting helper and license data changes map
            // to the key code helper. The two placeholder helpers are passed without a change key.
            FinalizeConstructor(
                null,
                new ChangeDictionary
                {
                    {LantavoChanges.SmtpSetting, _executorUpdateSystemSetting},
                    {LantavoChanges.LicenseData, _executorUpdateKeyCodeData}
                },
                _executorUpdateNotificationPlaceholders,
                _executorUpdateStampPlaceholders
                );
        }

        /// <summary>
        ///     If fileExclusions are null or empty, the returned items are null, if sourceItems are null;
        ///     otherwise, all sourceItems for which a file exclusion (rudimentary wildcard comparison) matches some file are
        ///     excluded.
        ///     <para>
        ///         File exclusions are matched case-insensitively.
        ///     </para>
        /// </summary>
        /// <remarks>
        ///     <para>
        ///         The item for creating the comparison on is a result of the function getFilePath, which can be null,
        ///         resulting in getting back sourceItems. Likewise if returnIsMatch is true, then no items are returned.
        ///     </para>
        ///     <para>
        ///         Make sure that getFilePath is not evaluated multiple times per item. And do not expect much speed from this
        ///         method.
        ///     </para>
        /// </remarks>
        public static IEnumerable<T> FilterAccordingFileExclusions<T>(IEnumerable<string> fileExclusions, IEnumerable<T> sourceItems,
            Func<T, string> getFilePath, bool returnIsMatch)
        {
            //  null => null
            //  none specified and returnIsMatch == false => unfiltered
            //  none specified and returnIsMatch == true => empty steps
            if (sourceItems == null)
                return null;
            // A null exclusion list or path selector filters nothing. An empty but non-null list
            // reaches the Where below, where Any is false for every item, so the result is the
            // same but deferred.
            if (fileExclusions == null || getFilePath == null)
            {
                return returnIsMatch ? new T[0] : sourceItems;
            }
            // Wildcards become regex by escaping first and then turning the escaped \? into . and
            // \* into .*. For example, "*.tmp" becomes "^.*\.TMP$". The pattern is upper-cased to
            // match the upper-cased file name. Because Select is deferred, these Regex objects are
            // built again each time an item is tested.
            var regexes = fileExclusions.Select(x => new Regex("^" + 
                Regex.Escape(x).Replace(@"\?", ".").Replace(@"\*", ".*").ToUpperInvariant() + "$"));
            // The result is lazy. getFilePath runs inside the Any lambda, so it is called once for
            // each pattern tried on an item. Only the file name part is compared: "C:\temp\a.tmp"
            // is tested as "A.TMP". An item is kept when its match state equals returnIsMatch.
            return
                sourceItems.Where(
                    item =>
                        returnIsMatch ==
                        regexes.Any(regex => regex.IsMatch(Path.GetFileName(getFilePath(item)).ToUpperInvariant())));
        }

        /// <summary>
        ///     If regexes are null or empty, the returned items are null, if sourceItems are null;
        ///     otherwise, all sourceItems for which a file exclusion (rudimentary wildcard comparison) matches some file are
        ///     excluded.
        ///     <para>
        ///         File exclusions are matched case-insensitively.
        ///     </para>
        /// </summary>
        /// <remarks>
        ///     <para>
        ///         The item for creating the comparison on is a result of the function getFilePath, which can be null,
        ///         resulting in getting back sourceItems. Likewise if returnIsMatch is true, then no items are returned.
        ///     </para>
        ///     <para>
        ///         Make sure that getFilePath is not evaluated multiple times per item. And do not expect much speed from this
        ///         method.
        ///     </para>
        /// </remarks>
        public static IEnumerable<T> FilterAccordingFileExclusions<T>(IEnumerable<T> sourceItems, Func<T, string> getFilePath,
            bool returnIsMatch, IEnumerable<Regex> regexes)
        {
            //  null => null
            //  none specified and returnIsMatch == false => unfiltered
            //  none specified and returnIsMatch == true => empty steps
            if (sourceItems == null)
                return null;
            // Same null handling as the string overload, but here the caller supplies the
            // patterns. They are tested against the upper-cased file name, so they must match
            // upper-case text.
            if (regexes == null || getFilePath == null)
            {
                return returnIsMatch ? new T[0] : sourceItems;
            }
            // The regexes are used as given. Per item, the file name is upper-cased and the item
            // is kept when matching any pattern equals returnIsMatch.
            return
                sourceItems.Where(
                    item =>
                        returnIsMatch ==
                        regexes.Any(regex => regex.IsMatch(Path.GetFileName(getFilePath(item)).ToUpperInvariant())));
        }

        /// <summary>
        /// The SMTP outcome is not returned here. ServiceCallbackReportTestEmailResult later
        /// delivers an interaction id and result, and that callback raises TestEmailSent.
        /// </summary>
        public void SendTestEmail(LantavoSmtpSetting setting, Guid interactionId, string recipient, string subject,
            string emailBody)
        {
            if (setting == null)
                throw new ArgumentNullException(nameof(setting));
            CommunicationContext.Execute(
                service =>
                    service.ServiceSendTestEmail(setting, interactionId, recipient, subject, emailBody),
                @"service.ServiceSendTestEmail(setting, interactionId, recipient, subject, emailBody)",
                nameof(SendTestEmail));
        } // method: SendTestEmail

        public void SendTestNotificationEmail(Guid interactionId, LantavoNotificationEntry notificationEntry)
        {
            // Rejected on the client so a null entry never goes out in a service call.
            if (notificationEntry == null)
                throw new ArgumentNullException(nameof(notificationEntry));
            CommunicationContext.Execute(
                service =>
                    service.ServiceSendTestNotificationEmail(interactionId, notificationEntry),
                @"service.ServiceSendTestNotificationEmail(interactionId, notificationEntry)",
                nameof(SendTestNotificationEmail));
        } // method: SendTestNotificationEmail

        public void UpdateSetting(LantavoSystemSetting setting)
        {
            if (setting == null)
                throw new ArgumentNullException(nameof(setting));
            CommunicationContext.Execute(
                service =>
                    service.ServiceUpdateServerSetting(setting),
                @"service.ServiceUpdateServerSetting(setting)",
                nameof(UpdateSetting));
        } // method: UpdateSetting

        /// <summary>
        /// Callback entry point from the service. It only forwards to the event so subscribers
        /// receive the result.
        /// </summary>
        public void ServiceCallbackReportTestEmailResult(Guid interactionId, int smtpResult)
        {
            OnTestEmailSent(interactionId, smtpResult);
        } // method: ServiceCallbackReportTestEmailResult

        public LantavoTimeSetting RetrieveCurrentTimeSetting()
        {
            return CommunicationContext.Execute(
                    service => service.ServiceGetCurrentTimeSetting(),
                    @"service.ServiceGetCurrentTimeSetting()",
                    nameof(RetrieveCurrentTimeSetting)
                );
        } // method: RetrieveCurrentTimeSetting

        /// <summary>
        /// The time and zone id are passed to the service unchecked; any validation is up to the
        /// service.
        /// </summary>
        public void SetServerTime(DateTime time, string timeZoneId)
        {
            CommunicationContext.Execute(
                service => service.ServiceSetServerTime(time, timeZoneId),
                @"service.ServiceSetServerTime(time, timeZoneId)",
                nameof(SetServerTime)
                );
        } // method: SetServerTime

        public LantavoNetworkSetting RetrieveCurrentNetworkSetting()
        {
            return CommunicationContext.Execute(
                    service => service.ServiceGetCurrentNetworkSetting(),
                    @"service.ServiceGetCurrentNetworkSetting()",
                    nameof(RetrieveCurrentNetworkSetting)
                );
        } // method: RetrieveCurrentNetworkSetting

        public void ServiceSetNetworkSetting(LantavoNetworkSetting setting)
        {
            if (setting == null)
                throw new ArgumentNullException(nameof(setting));
            // The assignment runs inside the service lambda. A RebootRequired result sets
            // RebootPending, and any other result leaves its current value, so one pending reboot
            // is not cleared by a later call.
            CommunicationContext.Execute(
                service =>
                    RebootPending |=
                        service.ServiceSetNetworkSetting(setting) == LantavoSystemSettingResult.RebootRequired,
                @"RebootPending |= service.ServiceSetNetworkSetting(setting) == LantavoSystemSettingResult.RebootRequired",
                nameof(ServiceSetNetworkSetting)
                );
        } // method: ServiceSetNetworkSetting

        /// <summary>
        /// doCleanQueue is passed through to the service unchanged.
        /// </summary>
        public void ServiceDoReboot(bool doCleanQueue)
        {
            CommunicationContext.Execute(
                service => service.ServiceDoReboot(doCleanQueue),
                @"service.ServiceDoReboot(doCleanQueue)",
                nameof(ServiceDoReboot));
        } // method: ServiceDoReboot

        public void SetKeyCode(string keyCode)
        {
            // Only FaultException is caught and traced, so the caller gets no sign that a rejected
            // key code failed. Other exceptions from Execute still propagate.
            try
            {
                CommunicationContext.Execute(
                    service => service.ServiceSetKeyCode(keyCode),
                    @"service.ServiceSetKeyCode(keyCode)",
                    nameof(SetKeyCode)
                    );
            }
            catch (FaultException exception)
            {
                LantavoTracer.TraceExceptionMessageAndType(exception,
                    "keycode could not be set successfully.");
            }
        }

        private void OnTestEmailSent(Guid id, int smtpResult)
        {
            // Uses the Raise helper with this controller as sender and the id and result wrapped
            // in LantavoEmailResultEventArgs.
            TestEmailSent.Raise(this, new LantavoEmailResultEventArgs(id, smtpResult));
        } // method: OnTestEmailSent

        private async Task UpdateSystemSettingViaExecutionHelperAsync()
        {
            // Read once, so both fetches below follow the same decision. When logged off, nothing
            // is fetched, nothing is merged and the current values stay.
            var isLoggedOn = ConnectionController.IsLoggedOn;

            var latestSystemSetting = isLoggedOn
                ? await CommunicationContext.ExecuteAsync(service => service.ServiceGetServerSetting(),
                    "service.ServiceGetServerSetting()", nameof(UpdateSystemSettingViaExecutionHelperAsync)) : null;
            // A null result skips the merge. The merge runs through the dispatcher helper at
            // normal priority, and the static setting fetch waits until it has finished.
            if (latestSystemSetting != null)
                await LantavoDispatcherHelper.RunNormalPriorityAsync(() => Setting.Merge(latestSystemSetting));

            var latestSystemSettingStatic = isLoggedOn
                ? await
                    CommunicationContext.ExecuteAsync(
                        service => service.ServiceGetServerSettingStatic(),
                        "service.ServiceGetServerSettingStatic()",
                        nameof(UpdateSystemSettingViaExecutionHelperAsync)) : null;
            if (latestSystemSettingStatic != null)
                await LantavoDispatcherHelper.RunNormalPriorityAsync(() => StaticSetting.Merge(latestSystemSettingStatic));
        } // method: UpdateSystemSettingViaExecutionHelperAsync

        private async Task UpdateNotificationPlaceholdersViaExecutionHelperAsync()
        {
            var isLoggedOn = ConnectionController.IsLoggedOn;

            // A null result or a logged-off state becomes an empty array below, so unlike the
            // system setting and key code workers, the collection is synchronised against nothing
            // rather than left as it is.
            var latestNotificationPlaceholders = isLoggedOn
                ? await CommunicationContext.ExecuteAsync(service => service.ServiceGetNotificationPlaceholders(),
                    "service.ServiceGetNotificationPlaceholders()", nameof(UpdateNotificationPlaceholdersViaExecutionHelperAsync)) : null;

            // UpdateFrom receives an id comparer and a delegate that copies content from a fetched
            // entry into the existing one with the same id.
            await LantavoDispatcherHelper.RunNormalPriorityAsync(() =>
                NotificationPlaceholders.UpdateFrom(latestNotificationPlaceholders ??
                                       new LantavoNotificationPlaceholder[0],
                    LantavoNotificationPlaceholder.IdComparer,
                    (entry, other) => entry.CopyContentFrom(other)));
        } // method: UpdateNotificationPlaceholdersViaExecutionHelperAsync

        private async Task UpdateStampPlaceholdersViaExecutionHelperAsync()
        {
            var isLoggedOn = ConnectionController.IsLoggedOn;

            var latestStampPlaceholders = isLoggedOn
                ? await CommunicationContext.ExecuteAsync(service => service.ServiceGetStampPlaceholders(),
                    "service.ServiceGetStampPlaceholders()", nameof(UpdateStampPlaceholdersViaExecutionHelperAsync)) : null;

            // Same approach as the notification placeholders: a missing result is treated as an
            // empty list, and entries are matched by IdComparer and filled by CopyContentFrom.
            await LantavoDispatcherHelper.RunNormalPriorityAsync(() =>
                StampPlaceholders.UpdateFrom(latestStampPlaceholders ??
                                       new LantavoPlaceholder[0],
                    LantavoPlaceholder.IdComparer,
                    (entry, other) => entry.CopyContentFrom(other)));
        } // method: UpdateStampPlaceholdersViaExecutionHelperAsync

        private async Task UpdateKeyCodeDataViaExecutionHelperAsync()
        {
            var isLoggedOn = ConnectionController.IsLoggedOn;

            var latestKeyCodeData = isLoggedOn
                ? await CommunicationContext.ExecuteAsync(service => service.ServiceGetLicenseData(),
                    "service.ServiceGetLicenseData()", nameof(UpdateKeyCodeDataViaExecutionHelperAsync)) : null;

            // Merges into the existing KeyCodeData instance instead of assigning, so the property
            // setter and its change notification are not used here.
            if (latestKeyCodeData != null)
                await LantavoDispatcherHelper.RunNormalPriorityAsync(() => KeyCodeData.Merge(latestKeyCodeData));
        } // method: UpdateKeyCodeDataViaExecutionHelperAsync

        #region Dispose /// IDisposable - Parts

        /// <summary>
        /// Makes repeated Dispose calls no-ops once the first has finished.
        /// </summary>
        private bool _disposed;

        /// <summary>
        /// The class declares no finalizer, so this is reached only through the public Dispose with
        /// disposing true, which runs the Cleanup call.
        /// </summary>
        private void Dispose(bool disposing)
        {
            if (_disposed)
                return;

            if (disposing)
            {
                Cleanup();
            }

            _disposed = true;
        } // method: Dispose

        public void Dispose()
        {
            Dispose(true);
            // Tells the garbage collector not to run a finalizer for this object after explicit
            // disposal.
            GC.SuppressFinalize(this);
        } // method: Dispose

        #endregion

        #region ILantavoWorkflowSettingsProvider Members

        /// <summary>
        /// Read through Setting on each access, so it reflects the latest merge rather than a
        /// snapshot.
        /// </summary>
        public LantavoWorkflowSetting WorkflowSetting => Setting.WorkflowSetting;

        #endregion
    }
}
