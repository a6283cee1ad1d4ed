/*
 * Manages the client's session with a WCF service and keeps the UI-bound IsLoggedOn and
 * ServerStatusTextTuple properties current through property change notifications. Log-on sends a
 * wake-on-LAN packet, opens the channel (refreshing the stored server MAC address), calls
 * ServiceLogOn, and keeps the session only when the server's version claim matches the client
 * version; otherwise it logs off and closes the channel. The shared _pendingOperation flag keeps
 * log-on and log-off from overlapping, and _connectionFailed carries the outcome of OpenConnection
 * back to the log-on path. When the channel closes or faults, or the active connection setting
 * changes, a reconnect timer calls LogOn on each tick until logged on, and can switch the setting
 * to working offline after a configured number of attempts. While the external initialization
 * counter is nonzero, those automatic attempts are skipped.
 */
using De.Lantavo.Common;

using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using System.ServiceModel;
using System.Threading;
using System.Threading.Tasks;

using De.Lantavo.Exceptions;

using LantavoClaim = De.Lantavo.Common.LantavoClaim;

namespace De.Lantavo.Client.Common.Controllers
{
   /// <summary>
   /// The service communication object handles the agent wcf communication and is responsible for raising events which should
   /// be comprehended in the main form.
   /// </summary>
   public class LantavoConnectionController<TSetting> : LantavoController, ILantavoConnectionController
      where TSetting : ILantavoClientSetting
   {
      #region Static Members

      /// <summary>
      /// The reconnect timer waits 300 ms before its first attempt and then repeats every 1000 ms
      /// until it is stopped.
      /// </summary>
      private const int ReconnectStartDelayMilliSecond = 300;
      private const int ReconnectIterationMilliseconds = 1000;

      #endregion

      #region Private members

      /// <summary>
      /// Supplies the active connection setting, the server type, the reconnect limit and the
      /// offline setting, and persists MAC address and security-mode changes through
      /// BackupClientSetting.
      /// </summary>
      private ILantavoClientSettingController<TSetting> _clientSettingController;
      private readonly LantavoTimer _reconnectTimer;
      private readonly LantavoTaskExecutionHelper _executorUpdateServerStatus;
      /// <summary>
      /// True while a log-on or log-off runs. DoLogOn and DoLogOff claim it, and DoLogOnSync and
      /// DoLogOffSync clear it at their end. HandleConnectionClosed and the reconnect timer read it
      /// so that they do not act during such an operation.
      /// </summary>
      private bool _pendingOperation;
      /// <summary>
      /// Outcome of the last open or log-on attempt. OpenConnection sets it to false after a
      /// successful Open and to true on any open failure, and DoLogOnSync reads it right after
      /// calling OpenConnection.
      /// </summary>
      private bool _connectionFailed;
      private ILantavoWakeOnLanManager _wakeOnLanManager;
      /// <summary>
      /// Any nonzero value blocks automatic reconnect attempts in ReconnectTimerDoWorkAsync; it is
      /// changed and read only through Interlocked.
      /// </summary>
      private int _externalInitializationCounter;
      /// <summary>
      /// Set by the server shutdown callback; after that, a closed or faulted channel no longer
      /// starts the reconnect timer. Nothing in this class resets it.
      /// </summary>
      private bool _shutdownPending;
      /// <summary>
      /// Replaced on each log-on attempt that reaches the version check, and null when the server
      /// sent no parsable version. It selects the status text shown while disconnected.
      /// </summary>
      private LantavoVersionMismatch _versionMismatch;
      /// <summary>
      /// Awaited in registration order before an automatic log-off that a changed connection
      /// setting triggers.
      /// </summary>
      private List<Func<Task>> _previewLogOffCallbacks;
      private bool _isLoggedOn;
      /// <summary>
      /// Pairs a resource key such as "ServerStatus_Connecting_Format" with its format arguments;
      /// the arguments are null when the format takes none.
      /// </summary>
      private Tuple<string, object[]> _serverStatusTextTuple;

      #endregion

      #region Properties

      /// <summary>
      /// Gets the connection setting if present, otherwise null.
      /// </summary>
      public ILantavoClientConnectionSettingReadOnly ConnectionSetting
      {
         get { return _clientSettingController.ClientSetting.ActiveConnectionSetting; }
      }

      /// <summary>
      /// Returns whether or not the user is logged on.
      /// </summary>
      public bool IsLoggedOn
      {
         get { return _isLoggedOn; }
         private set
         {
            // PropertyChanged is raised only on a real change, so repeated assignments of the same
            // value do not refresh bound views.
            if (_isLoggedOn != value)
            {
               _isLoggedOn = value;
               OnPropertyChanged(nameof(IsLoggedOn));
            }
         }
      }

      /// <summary>
      /// Returns the connection status as text.
      /// </summary>
      public Tuple<string, object[]> ServerStatusTextTuple
      {
         get { return _serverStatusTextTuple; }
         private set
         {
            // Compares references, not contents. Every status update builds a new tuple, so each
            // assignment raises PropertyChanged even when the key is unchanged.
            if (!ReferenceEquals(_serverStatusTextTuple, value))
            {
               _serverStatusTextTuple = value;
               OnPropertyChanged(nameof(ServerStatusTextTuple));
            }
         }
      }

      /// <summary>
      /// Returns the program version as it has been extracted from the assembly of this object.
      /// </summary>
      public LantavoProgramVersionInfo ProgramVersion { get; }

      #endregion

      #region Events

      /// <summary>
      /// Is raised if a LogOn to the server was Successful
      /// </summary>
      public event EventHandler<LantavoLogOnSuccessfulEventArgs> LogOnSuccessful;

      /// <summary>
      /// Is raised if a LogOn to the server was not Successful
      /// </summary>
      public event EventHandler<EventArgs> LogOnFailed;

      /// <summary>
      /// Is raised if a LogOff from the server was Successful
      /// </summary>
      public event EventHandler<EventArgs> LogOffSuccessful;

      /// <summary>
      /// Is raised if a LogOff from the servee was not successful.
      /// </summary>
      public event EventHandler<EventArgs> LogOffFailed;

      /// <summary>
      /// Is raised when a LantavoFaultExcpetion occurs
      /// </summary>
      public event EventHandler<EventArgs> ConnectionFaulted;

      /// <summary>
      /// Is raised when the service notifies that the server is about to shutdown.
      /// </summary>
      public event EventHandler<EventArgs> ServerShutdownPending;

      /// <summary>
      /// Each raiser passes the event to LantavoNewToolsPortable.Raise with this controller as the
      /// sender.
      /// </summary>
      private void OnLogOnSuccessful(LantavoLogOnSuccessfulEventArgs e)
      {
         LantavoNewToolsPortable.Raise(LogOnSuccessful, this, e);
      }

      private void OnLogOnFailed()
      {
         LantavoNewToolsPortable.Raise(LogOnFailed, this, EventArgs.Empty);
      }

      private void OnLogOffSuccessful()
      {
         LantavoNewToolsPortable.Raise(LogOffSuccessful, this, EventArgs.Empty);
      }

      private void OnLogOffFailed()
      {
         LantavoNewToolsPortable.Raise(LogOffFailed, this, EventArgs.Empty);
      }

      private void OnConnectionFaulted()
      {
         LantavoNewToolsPortable.Raise(ConnectionFaulted, this, EventArgs.Empty);
      }
      #endregion

      #region Construction, Initialization and Disposal

      public LantavoConnectionController(
         ILantavoCommunicationContext communicationContext,
         ILantavoClientSettingController<TSetting> clientSettingController,
         ILantavoWakeOnLanManager wakeOnLanManager,
         ILantavoChangesManager changesManager)
         : base(communicationContext, changesManager)
      {
         if (clientSettingController == null)
            throw new ArgumentNullException(LantavoNewToolsPortable.GetMemberName(() => clientSettingController));

         // GetType() returns the runtime type, so a derived class in another assembly reports that
         // assembly's version, and that version is compared with the server's.
         ProgramVersion = new LantavoProgramVersionInfo(GetType().GetTypeInfo().Assembly);

         _clientSettingController = clientSettingController;
         // Detached again in Dispose(true).
         _clientSettingController.ClientSetting.ActiveConnectionSettingChanged += ClientSetting_ActiveConnectionSettingChanged;
         _isLoggedOn = false;
         _pendingOperation = false;
         _connectionFailed = false;
         // The hash code suffix keeps timer names distinct when several controllers exist.
         _reconnectTimer = new LantavoTimer(
            @"AutomaticReconnect" + GetHashCode(),
            startDelayms: ReconnectStartDelayMilliSecond,
            iterationMilliseconds: ReconnectIterationMilliseconds,
            callAlways: true,
            taskFunc: ReconnectTimerDoWorkAsync);
         // Registered for LantavoChanges.UpdateView through FinalizeConstructor, so such changes
         // refresh the server status text through UpdateServerStatusViaExecutionHelperAsync.
         _executorUpdateServerStatus = new LantavoTaskExecutionHelper("ConnectionController-UpdateServerStatus").SetWorker(UpdateServerStatusViaExecutionHelperAsync);
         _wakeOnLanManager = wakeOnLanManager;
         _previewLogOffCallbacks = new List<Func<Task>>();
         // The close and fault callbacks start the automatic reconnect path in
         // HandleConnectionClosedOrFaultedAsync.
         CommunicationContext.RegisterClosedCallback(HandleConnectionClosed);
         CommunicationContext.RegisterFaultedCallback(HandleConnectionFaulted);
         FinalizeConstructor(
            null,
            new ChangeDictionary
            {
               {LantavoChanges.UpdateView, _executorUpdateServerStatus}
            });
      }

      #endregion

      #region Methods

      /// <summary>
      /// Increments the local initialization counter in order to set infomation that if the controller should try
      /// to establish a connection. The incremented value shows for some calls that
      /// no connection shall be tried.
      /// </summary>
      #region documentation
      /// <seealso cref="DecrementInitializationCounter"/>
      #endregion
      public void IncrementInitializationCounter()
      {
         // Interlocked keeps concurrent increments and decrements from losing updates.
         Interlocked.Increment(ref _externalInitializationCounter);
      }

      /// <summary>
      /// Decrements the local initialization counter in order to set infomation that if the controller should try
      /// to establish a connection.
      /// </summary>
      #region documentation
      /// <seealso cref="IncrementInitializationCounter"/>
      #endregion
      public void DecrementInitializationCounter()
      {
         Interlocked.Decrement(ref _externalInitializationCounter);
      }

      /// <summary>
      /// Returns whether there are connection settings present or not.
      /// </summary>
      /// <returns>True if connection settings are present, otherwise false.</returns>
      public bool HasConnectionSettings()
      {
         return ConnectionSetting != null;
      }

      /// <summary>
      /// Starts the LogOn Operation in a separate thread
      /// </summary>
      public void BeginLogOn()
      {
         // All four public log-on and log-off entry points require an active connection setting
         // and throw InvalidOperationException without one.
         if (!HasConnectionSettings())
            throw new InvalidOperationException(LantavoNewToolsPortable.ExceptionFormat(LantavoCommonResource.SingletonNotInitialized, GetType().FullName));

         // true runs the log-on on a thread-pool task without waiting, so the outcome arrives only
         // through the events and property changes.
         DoLogOn(true);
      }

      /// <summary>
      /// Starts the LogOff Operation in a separate thread
      /// </summary>
      public void BeginLogOff()
      {
         if (!HasConnectionSettings())
            throw new InvalidOperationException(LantavoNewToolsPortable.ExceptionFormat(LantavoCommonResource.SingletonNotInitialized, GetType().FullName));

         DoLogOff(true);
      }

      /// <summary>
      /// Performs the LogOn Operation
      /// </summary>
      public IEnumerable<LantavoClaim> LogOn()
      {
         if (!HasConnectionSettings())
            throw new InvalidOperationException(LantavoNewToolsPortable.ExceptionFormat(LantavoCommonResource.SingletonNotInitialized, GetType().FullName));

         // Synchronous. Returns the server's claims, or null when already logged on, another
         // operation is pending, or the channel could not be opened. Claims are returned even when
         // a version mismatch refuses the session.
         return DoLogOn(false);
      }

      /// <summary>
      /// Performs the LogOff Operation
      /// </summary>
      public void LogOff()
      {
         if (!HasConnectionSettings())
            throw new InvalidOperationException(LantavoNewToolsPortable.ExceptionFormat(LantavoCommonResource.SingletonNotInitialized, GetType().FullName));

         DoLogOff(false);
      }

      /// <summary>
      /// Adds the given function as a action to be completed asynchrounously before logging off.
      /// </summary>
      /// <param name="callbackPreviewLogOff">The function action to be registered.</param>
      public void RegisterPreviewLogOffCallback(Func<Task> callbackPreviewLogOff)
      {
         // Not deduplicated: registering the same delegate twice runs it twice.
         _previewLogOffCallbacks.Add(callbackPreviewLogOff);
      }

      public void StartReconnectTimer()
      {
         // The timer stops itself on the first tick that finds IsLoggedOn true.
         _reconnectTimer.Start();
      }

      #region private
      private void ClientSetting_ActiveConnectionSettingChanged(object sender, ActiveConnectionSettingChangedEventArgs e)
      {
         try
         {
            // The controller logs off and restarts reconnecting only when the communication layer
            // accepted the new setting. Exceptions are traced and not rethrown, so they do not
            // reach the code that raised the event.
            if (CommunicationContext.UpdateCommunicationLayerViaExistingChannelBuilderAndNewSetting(ConnectionSetting, true))
               HandleConnectionSettingUpdated(e.LogonRequired);

            // Raised whether or not the communication layer was updated.
            OnPropertyChanged(nameof(ConnectionSetting));
         }
         catch (Exception ex)
         {
            LantavoTracer.TraceException(ex);
         }
      }

      private void HandleConnectionClosed(object sender, EventArgs e)
      {
         // A close by this controller's own log-on or log-off is handled there and must not reconnect.
         if (_disposed || _pendingOperation)
         {
            return;
         }

         // Started without waiting, so the channel's close notification returns at once.
         HandleConnectionClosedOrFaultedAsync(false).WaitNot("LantavoConnectionController.HandleConnectionClosed");
      }

      private void HandleConnectionFaulted(object sender, EventArgs e)
      {
         if (_disposed)
         {
            return;
         }

         // Unlike a close, a fault is handled even while a log-on or log-off is pending.
         HandleConnectionClosedOrFaultedAsync(true).WaitNot("LantavoConnectionController.HandleConnectionFaulted");
      }

      private async Task HandleConnectionClosedOrFaultedAsync(bool isFaulted)
      {
         try
         {
            // Status precedence: a newer server first, then a newer client, otherwise plain
            // disconnected. UpdateServerStatusViaExecutionHelperAsync uses the same order.
            if (_versionMismatch != null && _versionMismatch.ServerNewer)
            {
               var serverStatusTextTuple = new Tuple<string, object[]>(@"ServerStatus_ServerNewer_Format", new object[] { _versionMismatch.ServerVersion });
               // The dispatcher update is not awaited, so the status can change after the lines
               // below have run.
               LantavoDispatcherHelper.RunNormalPriorityAsync(() => ServerStatusTextTuple = serverStatusTextTuple).WaitNot("HandleConnectionClosedOrFaultedAsync-ServerStatusTextTuple");
            }
            else if (_versionMismatch != null && _versionMismatch.ClientNewer)
            {
               var serverStatusTextTuple = new Tuple<string, object[]>(@"ServerStatus_ClientNewer_Format", new object[] { _versionMismatch.ClientVersion });
               LantavoDispatcherHelper.RunNormalPriorityAsync(() => ServerStatusTextTuple = serverStatusTextTuple).WaitNot("HandleConnectionClosedOrFaultedAsync-ServerStatusTextTuple");
            }
            else
            {
               var serverStatusTextTuple = new Tuple<string, object[]>(@"ServerStatus_Disconnected_Format", null);
               LantavoDispatcherHelper.RunNormalPriorityAsync(() => ServerStatusTextTuple = serverStatusTextTuple).WaitNot("HandleConnectionClosedOrFaultedAsync-ServerStatusTextTuple");
            }

            // Set before the events are raised, so handlers already see the connection as failed.
            _connectionFailed = true;
            if (IsLoggedOn)
            {
               // Assigned on the dispatcher because the setter raises PropertyChanged for bound
               // views.
               await LantavoDispatcherHelper.RunNormalPriorityAsync(() => IsLoggedOn = false);
            }

            if (isFaulted)
            {
               OnConnectionFaulted();
            }
            else
            {
               // A plain close is reported to listeners as a successful log-off.
               OnLogOffSuccessful();
            }

            // After a server shutdown notice, losing the channel does not start reconnect
            // attempts.
            if (!_shutdownPending)
            {
               _reconnectTimer.Start();
            }
         }
         catch (Exception ex)
         {
            LantavoTracer.TraceException(ex);
         }
      }

      /// <summary>
      /// With inNewThread true the caller runs on a background task, so the action is queued on the
      /// dispatcher and waited for. With false it runs inline on the calling thread.
      /// </summary>
      private static void ExecuteActionDispatchedIfNecessary(bool inNewThread, Action action)
      {
         if (inNewThread)
         {
            LantavoDispatcherHelper.RunNormalPriorityAsync(action).WaitSync();
         }
         else
         {
            action();
         }
      }

      private void OpenConnection(bool inNewThread)
      {
         // Without a channel the method returns without touching _connectionFailed, so DoLogOnSync
         // sees the value from the previous attempt.
         var channel = CommunicationContext.CommunicationChannel;
         if (channel == null)
         {
            return;
         }
         // Host and port are used only for trace messages, e.g. "server:8080".
         var serverUri = channel.RemoteAddress.Uri;
         var endpoint = serverUri.Host + ":" + serverUri.Port;
         Exception lastOpenException = null;
         var settingOrNull = ConnectionSetting;

         try
         {
            ExecuteActionDispatchedIfNecessary(inNewThread, () => ServerStatusTextTuple = new Tuple<string, object[]>(@"ServerStatus_Connecting_Format", null));

            // An already open channel skips Open and the MAC refresh, and _connectionFailed keeps
            // its value.
            if (channel.State != CommunicationState.Opened)
            {
               channel.Open();
               // Cleared only after Open succeeds; every catch below sets it back to true.
               _connectionFailed = false;
               LantavoTracer.TraceInfo("Channel to server at {0} opened. SessionId: {1}", endpoint, channel.SessionId);


               // Failures while refreshing the MAC address are only traced and do not fail the
               // connection that was just opened.
               try
               {
                  if (LantavoNewToolsPortable.IsOffline(_clientSettingController.ServerType))
                  {
                     LantavoTracer.TraceInfo("Since working offline the mac address is not determined.");
                  }
                  else if (_wakeOnLanManager != null && settingOrNull != null)
                  {
                     // The read-only setting is copied, edited and handed back through
                     // UpdateConnectionSetting, then persisted with BackupClientSetting.
                     var setting = new LantavoClientConnectionSetting(settingOrNull);
                     var macBeforeString = setting.ServerMacAddress != null ? BitConverter.ToString(setting.ServerMacAddress) : "null";
                     // Requested only after the channel opened, when the server host is reachable.
                     var newMac = _wakeOnLanManager.RequestMacAddressFromHost(setting.ServerHost);

                     // No address found keeps the stored one, an equal address changes nothing,
                     // and only a different address is saved.
                     if (newMac == null)
                     {
                        LantavoTracer.TraceInfo("The mac address for printer {1} stays {2} because no mac address could be determined. (setting: {0})", setting, setting.ServerHost, macBeforeString);
                     }
                     else if (setting.ServerMacAddress.ArraysEqual(newMac))
                     {
                        LantavoTracer.TraceInfo("The mac address for printer {1} stays {2} because it is up to date. (setting: {0})", setting, setting.ServerHost, macBeforeString);
                     }
                     else
                     {
                        LantavoTracer.TraceInfo("The mac address for printer {1} updates from {2} to {3}. (setting: {0})", setting, setting.ServerHost, macBeforeString, BitConverter.ToString(newMac));

                        setting.ServerMacAddress = newMac;
                        _clientSettingController.ClientSetting.UpdateConnectionSetting(setting);
                        _clientSettingController.BackupClientSetting();
                     }
                  }
                  else
                  {
                     LantavoTracer.TraceWarning("There is no wake-on-LAN manager, or the active connection settings are null, hence the mac address cannot be determined.");
                  }
               }
               catch (Exception ex)
               {
                  LantavoTracer.TraceException(ex);
               }
            }
         }
         catch (ProtocolException ex)
         {
            // This is needed primarily for old version not supporing secured communication.
            lastOpenException = ex;

            // ProtocolException derives from CommunicationException, so this catch must stay above
            // the general one. The opposite UseSecuredConnection value is stored and used by the
            // next attempt, for example the next reconnect tick.
            var setting = new LantavoClientConnectionSetting(settingOrNull);
            LantavoTracer.TraceWarning("Received protocol exception during Channel.Open(): \"{0}\". Now changing UseSecuredConnection from {1} to {2} and retry.", ex.MessageAndType(), setting.UseSecuredConnection, !setting.UseSecuredConnection);
            setting.UseSecuredConnection = !setting.UseSecuredConnection;
            _clientSettingController.ClientSetting.UpdateConnectionSetting(setting);
            _clientSettingController.BackupClientSetting();
         }
         catch (FaultException ex)
         {
            // FaultException also derives from CommunicationException; here the failure is
            // recorded without changing the security mode.
            lastOpenException = ex;
            LantavoTracer.TraceWarning("Connection to server at {0} could not be established because of fault exception: {1}.", endpoint, ex.MessageAndType());
         }
         catch (EndpointNotFoundException ex)
         {
            // EndpointNotFoundException is likewise caught before CommunicationException, so an
            // unreachable server does not toggle the security mode.
            lastOpenException = ex;
            LantavoTracer.TraceWarning("Connection to server at {0} could not be established because no endpoint was found.", endpoint);
         }
         catch (CommunicationException ex)
         {
            lastOpenException = ex;

            // Other communication failures also flip UseSecuredConnection, so repeated failed
            // attempts alternate between secured and unsecured mode.
            var setting = new LantavoClientConnectionSetting(settingOrNull);

            LantavoTracer.TraceWarning("Connection to {0} could not be established due to: {1}.", endpoint, ex.MessageAndType());
            LantavoTracer.TraceWarning("Now changing UseSecuredConnection from {0} to {1} and retry.", setting.UseSecuredConnection, !setting.UseSecuredConnection);

            setting.UseSecuredConnection = !setting.UseSecuredConnection;
            _clientSettingController.ClientSetting.UpdateConnectionSetting(setting);
            _clientSettingController.BackupClientSetting();
         }
         catch (TimeoutException ex)
         {
            // TimeoutException is not a CommunicationException, so it needs its own catch and
            // leaves the security mode alone.
            lastOpenException = ex;
            LantavoTracer.TraceWarning("Connection to server at {0} could not be established because a timeout exception occurred.", endpoint);
         }
         catch (Exception ex)
         {
            lastOpenException = ex;
            LantavoTracer.TraceException("Connection to server at {0} threw exception: {1}.", endpoint, ex.MessageAndType());
         }

         // Any caught exception ends with the disconnected status text and _connectionFailed set
         // to true.
         if (lastOpenException != null)
         {
            ExecuteActionDispatchedIfNecessary(inNewThread, () => ServerStatusTextTuple = new Tuple<string, object[]>(@"ServerStatus_Disconnected_Format", null));
            _connectionFailed = true;
         }
      }

      private IEnumerable<LantavoClaim> DoLogOn(bool inNewThread)
      {
         IEnumerable<LantavoClaim> resultToReturn = null;

         // Interlocked.Exchange returns the previous flag, so only the caller that finds it false
         // proceeds. A concurrent or already logged-on call returns null and leaves the flag as it
         // is.
         if (!IsLoggedOn && !Interlocked.Exchange(ref _pendingOperation, true))
         {
            if (inNewThread)
               Task.Run(() => DoLogOnSync(true)).WaitNot("LantavoConnectionController.DoLogOn");
            else
               resultToReturn = DoLogOnSync(false);
         }

         return resultToReturn;
      }

      private IEnumerable<LantavoClaim> DoLogOnSync(bool inNewThread)
      {
         IEnumerable<LantavoClaim> resultToReturn = null;

         // Rebuilds the communication layer from the current setting before each attempt, so a
         // changed setting takes effect on the next log-on.
         if (!CommunicationContext.UpdateCommunicationLayerViaExistingChannelBuilderAndNewSetting(ConnectionSetting, false))
         {
            // Allow to continue! The setting could have been changed with an external tool
            LantavoTracer.TraceThisCannotHappen("The CommunicationLayer could not be updated via the current connection setting.");
         }

         // Sent before opening, so a sleeping server gets the packet first.
         TrySendWakeOnLanPacket();

         OpenConnection(inNewThread);

         // Set by OpenConnection just above.
         if (_connectionFailed)
         {
            LantavoTracer.TraceInfo("Connection failed.");
            OnLogOnFailed();
         }
         else
         {
            Exception logOnException = null;

            try
            {
               var setting = ConnectionSetting;

               if (setting != null)
               {
                  // ExecuteNoCatch lets service exceptions reach the catch blocks below.
                  resultToReturn = CommunicationContext.ExecuteNoCatch(service => service.ServiceLogOn(setting.ClientId, setting.ClientType),
                     "service.ServiceLogOn(activeConnectionsSettings.ClientId, activeConnectionsSettings.ClientType)",
                     "DoLogOnSync");

                  var serverVersionClaim = resultToReturn.FirstOrDefault(c => c.ClaimType.Equals(LantavoClaim.VersionClaimType));
                  if (serverVersionClaim != null && Version.TryParse(serverVersionClaim.Resource as string, out var serverVersion))
                  {
                     LantavoTracer.TraceInfo("The server assembly version for the login attempt is {0}", serverVersion);
                     LantavoTracer.TraceInfo("The own assembly version for the login attempt is {0}", ProgramVersion.Version);
                     _versionMismatch = new LantavoVersionMismatch(serverVersion, ProgramVersion.Version);
                     if (_versionMismatch.HasMismatch)
                        LantavoTracer.TraceWarning("The server (V: {0}) and client (V: {1}) do not match. The connection will be closed.", serverVersion, ProgramVersion.Version);
                  }
                  else
                  {
                     _versionMismatch = null;
                     LantavoTracer.TraceError("The server did not sent a valid version information claim. The connection will be closed.");
                  }

                  // Logged on only when a version was parsed and matches the client version.
                  var isLoggedOn = (_versionMismatch != null && !_versionMismatch.HasMismatch);
                  ExecuteActionDispatchedIfNecessary(inNewThread, () => IsLoggedOn = isLoggedOn);

                  if (isLoggedOn)
                  {
                     // This method checks for being offline and returns immediately in this case.
                     _clientSettingController.UpdateConnectionSettingForWorkingOffline(setting);
                  }
               }
            }
            catch (CommunicationException ex)
            {
               logOnException = ex;
            }
            catch (LantavoConcurrentLogOnException ex)
            {
               logOnException = ex;
            }
            catch (InvalidOperationException ex)
            {
               logOnException = ex;
            }
            catch (TimeoutException ex)
            {
               // The server may have logged the client on; aborting the channel ends that session.
               logOnException = ex;
               CommunicationContext.CommunicationChannel?.Abort();
            }

            // Three outcomes: an exception during log-on, a refused session (no setting, or
            // missing or mismatched version), or success.
            if (logOnException != null)
            {
               ExecuteActionDispatchedIfNecessary(inNewThread, () => ServerStatusTextTuple = new Tuple<string, object[]>(@"ServerStatus_DefaultLogOnException_Format", null));
               _connectionFailed = true;
               LantavoTracer.TraceInfo("LogOn failed with exception: {0}.", logOnException.MessageAndType());
               OnLogOnFailed();
            }
            else if (!IsLoggedOn)
            {
               LantavoTracer.TraceInfo("LogOn failed.");

               // Reached when the session was refused without an exception. The server side is
               // logged off and the channel is closed before LogOnFailed is raised.
               var channel = CommunicationContext.CommunicationChannel;
               if (channel != null && channel.State != CommunicationState.Faulted)
               {
                  try
                  {
                     // A non-null result means ServiceLogOn succeeded, so the server holds a
                     // session that has to be ended.
                     if (resultToReturn != null)
                        CommunicationContext.ExecuteNoCatch(service => service.ServiceLogOff(), "service.ServiceLogOff()", "DoLogOnSync");
                  }
                  catch (Exception logOffException) when (logOffException is CommunicationException || logOffException is TimeoutException)
                  {
                     LantavoTracer.TraceInfo("LogOff failed with exception: {0}.", logOffException.MessageAndType());
                  }

                  LantavoTracer.TraceInfo("Closed the connection due to non matching version information.");

                  // An open channel is closed gracefully, and a channel that was never opened is
                  // aborted.
                  if (channel.State == CommunicationState.Opened)
                     channel.Close();
                  else if (channel.State == CommunicationState.Created)
                     channel.Abort();
               }

               // Marks the attempt as failed, so the next reconnect tick tries again.
               _connectionFailed = true;
               OnLogOnFailed();
            }
            else
            {
               LantavoTracer.TraceInfo("LogOn succeeded.");
               OnLogOnSuccessful(new LantavoLogOnSuccessfulEventArgs(resultToReturn));
            }
         }

         // Cleared only after the events are raised, so a handler that calls LogOn or LogOff
         // during LogOnFailed or LogOnSuccessful gets no effect.
         _pendingOperation = false;

         return resultToReturn;
      }

      private void TrySendWakeOnLanPacket()
      {
         // No packet is sent when working offline or when no wake-on-LAN manager was supplied.
         if (LantavoNewToolsPortable.IsOffline(_clientSettingController.ServerType) || _wakeOnLanManager == null)
         {
            return;
         }
         var setting = ConnectionSetting;

         if (setting != null)
         {
            // Only a 6-byte address is sent, as hex bytes joined by ":" in the trace.
            if (setting.ServerMacAddress != null && setting.ServerMacAddress.Length == 6)
            {
               LantavoTracer.TraceInfo("Sending magic packet to {0}.", setting.ServerMacAddress.ByteArrayToHexString(":"));

               // The address is 6 bytes mac, no additional password
               _wakeOnLanManager.WakeUpOverLan(setting.ServerMacAddress, null);
            }
            else
            {
               LantavoTracer.TraceInfo("Could not send magic packet, because no mac address is present.");
            }
         }
         else
         {
            LantavoTracer.TraceInfo("Could not send magic packet, because no connection is present.");
         }
      }

      private void DoLogOff(bool inNewThread)
      {
         // The reverse of the log-on guard: proceed only when logged on and the pending flag was
         // false before this call claimed it.
         if (!IsLoggedOn || Interlocked.Exchange(ref _pendingOperation, true))
         {
            return;
         }

         if (inNewThread)
         {
            Task.Run(() => DoLogOffSync(true)).WaitNot("LantavoConnectionController.DoLogOff");
         }
         else
         {
            DoLogOffSync(false);
         }
      }

      private void DoLogOffSync(bool inNewThread)
      {
         Exception logOffException = null;

         try
         {
            // A failed server log-off is only recorded; the channel is still closed and IsLoggedOn
            // still cleared below.
            CommunicationContext.ExecuteNoCatch(service => service.ServiceLogOff(), "service.ServiceLogOff()", "DoLogOffSync");
         }
         catch (CommunicationException ex)
         {
            logOffException = ex;
         }
         catch (TimeoutException ex)
         {
            logOffException = ex;
         }

         try
         {
            var channel = CommunicationContext.CommunicationChannel;
            if (channel != null)
            {
               // Channels in other states, such as Faulted, are left as they are. The close raised
               // here reaches HandleConnectionClosed while _pendingOperation is still true, so it
               // does not start a reconnect.
               if (channel.State == CommunicationState.Opened)
               {
                  channel.Close();
               }
               else if (channel.State == CommunicationState.Created)
               {
                  channel.Abort();
               }
            }
         }
         catch (Exception ex)
         {
            LantavoTracer.TraceException(ex);
         }

         // Cleared whether or not the server log-off succeeded.
         ExecuteActionDispatchedIfNecessary(inNewThread, () => IsLoggedOn = false);

         if (logOffException != null)
         {
            LantavoTracer.TraceException("LogOff failed with exception: {0}.", logOffException.MessageAndType());
            ExecuteActionDispatchedIfNecessary(inNewThread, () => ServerStatusTextTuple = new Tuple<string, object[]>(@"ServerStatus_DefaultLogOffException_Format", null));
            OnLogOffFailed();
         }
         else
         {
            LantavoTracer.TraceInfo("LogOff succeeded.");
            OnLogOffSuccessful();
         }
         // Released last, so the close notification from above saw the operation as pending.
         _pendingOperation = false;
      }

      private async Task UpdateServerStatusViaExecutionHelperAsync()
      {
         // Logged on: the status strings are joined with spaces, e.g. {"Ready", "3 jobs"} becomes
         // "Ready 3 jobs", and a null result becomes an empty string.
         if (IsLoggedOn)
         {
            var serverStatusResult = await CommunicationContext.ExecuteAsync(
               service => service.ServiceGetStatus(),
               "service.ServiceGetStatus()",
               "UpdateServerStatusViaExecutionHelperAsync");
            var serverStatus = string.Join(" ", serverStatusResult ?? new string[0]);
            var serverStatusTextTuple = new Tuple<string, object[]>(@"ServerStatus_LoggedOn_Format", new object[] { serverStatus });
            await LantavoDispatcherHelper.RunNormalPriorityAsync(() => ServerStatusTextTuple = serverStatusTextTuple);
         }
         else
         {
            // Not logged on: same precedence as HandleConnectionClosedOrFaultedAsync.
            if (_versionMismatch != null && _versionMismatch.ServerNewer)
            {
               var serverStatusTextTuple = new Tuple<string, object[]>(@"ServerStatus_ServerNewer_Format", new object[] { _versionMismatch.ServerVersion });
               await LantavoDispatcherHelper.RunNormalPriorityAsync(() => ServerStatusTextTuple = serverStatusTextTuple);
            }
            else if (_versionMismatch != null && _versionMismatch.ClientNewer)
            {
               var serverStatusTextTuple = new Tuple<string, object[]>(@"ServerStatus_ClientNewer_Format", new object[] { _versionMismatch.ClientVersion });
               await LantavoDispatcherHelper.RunNormalPriorityAsync(() => ServerStatusTextTuple = serverStatusTextTuple);
            }
            else
            {
               var serverStatusTextTuple = new Tuple<string, object[]>(@"ServerStatus_Disconnected_Format", null);
               await LantavoDispatcherHelper.RunNormalPriorityAsync(() => ServerStatusTextTuple = serverStatusTextTuple);
            }
         }
      }

      /// <summary>
      /// The flag comes from the event's LogonRequired value. The callbacks are awaited one after
      /// another before the synchronous LogOff.
      /// </summary>
      private async void HandleConnectionSettingUpdated(bool connectionValuesChanged)
      {
         if (!connectionValuesChanged)
         {
            LantavoTracer.TraceDebug("AutomaticLogOff - Connection values did not change.");
         }

         if (connectionValuesChanged && IsLoggedOn)
         {
            LantavoTracer.TraceDebug("AutomaticLogOff - preparing logging off...");
            foreach (var callback in _previewLogOffCallbacks)
            {
               await callback();
            }

            LantavoTracer.TraceDebug("AutomaticLogOff - logging off...");
            LogOff();
         }

         // In case we where logged off above this ensures reconnecting
         if (!IsLoggedOn)
         {
            // Also runs when the setting changed while logged off, so the new setting gets a
            // log-on attempt.
            LantavoTracer.TraceDebug("AutomaticLogOn - starting AutomaticReconnect...");
            _reconnectTimer.Start();
         }
         else
         {
            LantavoTracer.TraceDebug("AutomaticLogOn - not logging on because logged on");
         }
      }

      // ReSharper disable once UnusedParameter.Local
      private Task ReconnectTimerDoWorkAsync(CancellationToken cancellationToken)
      {
         // Attempts a log-on only when logged off, with nothing pending and a zero initialization
         // counter. CompareExchange with equal values reads the counter atomically without
         // changing it.
         if (!IsLoggedOn && !_pendingOperation && Interlocked.CompareExchange(ref _externalInitializationCounter, 0, 0) == 0)
         {
            var maximumIterationNumber = _clientSettingController.MaximumReconnectIterationNumberBeforeWorkingOffline;

            // With a maximum of 5, iteration numbers 6 and above qualify; a negative maximum never
            // switches to working offline.
            if (_reconnectTimer.IterationNumber > maximumIterationNumber && maximumIterationNumber >= 0) // Zero means immediately
            {
            var setting = ConnectionSetting;

               // Switch to working offline if that has been enabled in the connection settings and not done,
               // so the program goes into offline mode.
               if (setting != null && setting.Equals(_clientSettingController.ConnectionSettingForWorkingOffline) && !setting.WorkingOffline)
               {
                  LantavoTracer.TraceDebug("AutomaticReconnect #{0} - switching to working offline...", _reconnectTimer.IterationNumber);
                  _clientSettingController.ClientSetting.SetConnectionSettingWorkingOffline(setting.DisplayName, true);
                  LantavoTracer.TraceInfo("Switched to working offline at reconnect attempt #{0}.", _reconnectTimer.IterationNumber);
               }
            }

            LantavoTracer.TraceDebug("AutomaticReconnect #{0} - logging on...", _reconnectTimer.IterationNumber);
            // Synchronous log-on on the timer's thread. Its outcome is read back through
            // IsLoggedOn.
            LogOn();
            LantavoTracer.TraceDebug("AutomaticReconnect #{0} - {1}logged on", _reconnectTimer.IterationNumber, IsLoggedOn ? "" : "not ");
         }
         // Checked on every tick, even when the attempt above was skipped, so a log-on from
         // elsewhere also stops the timer.
         if (IsLoggedOn)
         {
            _reconnectTimer.Stop();
         }

         // The work above is synchronous, so an already completed task is returned.
         return LantavoTaskExtensions.CreateCompletedTask();
      }

      #endregion
      #endregion

      #region ILantavoServiceCallback Members

      /// <summary>
      /// Callback passing information about an upcoming server downtime.
      /// </summary>
      /// <param name="reason">The reason for the shutdown.</param>
      public void ServiceCallbackInformAboutServerShutdown(LantavoShutdownReason reason)
      {
         LantavoTracer.TraceWarning("Received information about an upcoming server shutdown due to {0}.", reason);

         // Set before logging off so the closed channel does not start a reconnect. DoLogOffSync
         // is called directly, so it runs without the guards of DoLogOff, and true dispatches its
         // property updates to the UI thread.
         _shutdownPending = true;
         DoLogOffSync(true);

         // Raised after the local log-off has finished.
         LantavoNewToolsPortable.Raise(ServerShutdownPending, this, EventArgs.Empty);
      }
      #endregion

      #region Implementation of IDisposable

      /// <summary>
      /// A disposed property is required for Dispose() logic
      /// </summary>
      private bool _disposed;

      /// <summary>
      /// Disposes the underlying resources.
      /// </summary>
      /// <param name="disposing">If this is set to true then the reconnect timer is stopped.</param>
      private void Dispose(bool disposing)
      {
         // Repeated calls do nothing.
         if (_disposed)
            return;

         if (disposing)
         {
            // Detaching keeps the client setting from holding and calling this controller after
            // disposal.
            _clientSettingController.ClientSetting.ActiveConnectionSettingChanged -= ClientSetting_ActiveConnectionSettingChanged;
            _reconnectTimer.Stop();
         }

         _disposed = true;
      }

      public void Dispose()
      {
         Dispose(true);
         // Dispose(true) has already done the cleanup, so a finalizer run is suppressed.
         GC.SuppressFinalize(this);
      }
      #endregion
   }
}
