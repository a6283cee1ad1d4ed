/*
 * Holds the client's current service proxy and routes service calls through it, translating
 * service faults and optionally swallowing communication failures. The update method builds a
 * channel with the injected builder, derives the server type, starts or stops the offline server
 * and swaps the proxy in. The CommunicationLayer setter moves all stored channel event handlers
 * from the old IClientChannel to the new one, so callbacks registered once keep firing across
 * reconnections. The Execute methods refuse to run until a non-null proxy is set. Offline file and
 * setting work is forwarded to the offline server manager, with null returned when there is none.
 */
using De.Lantavo.Common;
using De.Lantavo.Common.Model;
using De.Lantavo.Exceptions;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq.Expressions;
using System.Runtime.CompilerServices;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.Threading.Tasks;

namespace De.Lantavo.Client.Common
{
    public class LantavoStandardCommunicationContext : ILantavoCommunicationContext, ILantavoCommunicationContextBase<ILantavoService, ILantavoServiceCallback>, INotifyPropertyChanged, IDisposable
    {
        /// <summary>
        /// Optional: every use is null-conditional, so without a manager the offline operations are
        /// skipped and the file and setting methods return null.
        /// </summary>
        private ILantavoClientOfflineServerManager _offlineServerManager;
        private readonly ILantavoChannelBuilder _channelBuilder;
        /// <summary>
        /// Each list keeps the handlers for one channel event so they can be reattached to
        /// whichever channel is current; entries are only ever added.
        /// </summary>
        private IList<EventHandler> _closingCallbacks;
        private IList<EventHandler> _closedCallbacks;
        private IList<EventHandler> _openedCallbacks;
        private IList<EventHandler> _faultedCallbacks;

        /// <summary>
        /// True exactly when the last assignment to CommunicationLayer was non-null; every Execute
        /// method checks it.
        /// </summary>
        private bool _initialized;

        private LantavoServerType _serverType;
        private ILantavoService _communicationLayer;
        /// <summary>
        /// The same object as _communicationLayer viewed as IClientChannel, or null when the proxy
        /// does not implement that interface; channel events are hooked through this reference.
        /// </summary>
        private IClientChannel _communicationChannel;

        private bool _disposed;

        public LantavoServerType ServerType
        {
            get
            {
                return _serverType;
            }
            private set
            {
                // Raises PropertyChanged only on an actual change, so assigning None in the
                // constructor raises nothing.
                if (_serverType != value)
                {
                    _serverType = value;
                    OnPropertyChanged(nameof(ServerType));
                }
            }
        }

        public ILantavoService CommunicationLayer
        {
            get
            {
                return _communicationLayer;
            }
            set
            {
                if (_communicationLayer != value)
                {
                    // Handlers must be detached while _communicationChannel still points at the
                    // old channel, before the fields are overwritten; otherwise the old channel
                    // would keep invoking them.
                    UnregisterCallbacksFromClientChannel();

                    _communicationLayer = value;
                    _communicationChannel = value as IClientChannel;

                    // Attaches every stored handler to the new channel; for a null value, or a
                    // proxy that is not a channel, nothing is attached.
                    RegisterCallbacksToClientChannel();

                    OnPropertyChanged(nameof(CommunicationChannel));
                    OnPropertyChanged(nameof(CommunicationLayer));
                }
                // Set outside the change check, so assigning the same non-null proxy again still
                // marks the context ready, and assigning null always marks it unusable.
                _initialized = value != null;
            }
        }

        public IClientChannel CommunicationChannel
        {
            get
            {
                return _communicationChannel;
            }
        }

        public LantavoStandardCommunicationContext(ILantavoClientOfflineServerManager offlineServerManager, ILantavoChannelBuilder channelBuilder)
        {
            _offlineServerManager = offlineServerManager;
            _channelBuilder = channelBuilder;

            _closingCallbacks = new List<EventHandler>();
            _closedCallbacks = new List<EventHandler>();
            _faultedCallbacks = new List<EventHandler>();
            _openedCallbacks = new List<EventHandler>();

            ServerType = LantavoServerType.None;
            // Assigning null leaves _initialized false, so every Execute call throws
            // InvalidOperationException until an update supplies a channel.
            CommunicationLayer = null;
        }

        /// <summary>
        /// Passes true, so communication failures are traced and swallowed and the call returns
        /// normally; service faults still propagate.
        /// </summary>
        public void Execute(
            Action<ILantavoService> method,
            string methodName,
            [CallerMemberName]string callerName = null)
        {
            if (!_initialized)
            {
                throw new InvalidOperationException(LantavoCommonResource.SingletonNotInitialized.ExceptionFormat(GetType().FullName));
            }
            if (method == null)
            {
                throw new ArgumentNullException(LantavoNewToolsPortable.GetMemberName(() => method));
            }

            DoExecute(method, true, methodName, callerName);
        }

        /// <summary>
        /// Same checks as Execute, but every communication failure propagates to the caller.
        /// </summary>
        public void ExecuteNoCatch(
            Action<ILantavoService> method,
            string methodName,
            [CallerMemberName]string callerName = null)
        {
            if (!_initialized)
            {
                throw new InvalidOperationException(LantavoCommonResource.SingletonNotInitialized.ExceptionFormat(GetType().FullName));
            }
            if (method == null)
            {
                throw new ArgumentNullException(LantavoNewToolsPortable.GetMemberName(() => method));
            }

            DoExecute(method, false, methodName, callerName);
        }

        /// <summary>
        /// When a communication failure is swallowed, the caller receives default(TReturnType), for
        /// example null for a reference result or false for bool, and this cannot be told apart
        /// from a real default answer.
        /// </summary>
        public TReturnType Execute<TReturnType>(
            Func<ILantavoService, TReturnType> method,
            string methodName,
            [CallerMemberName]string callerName = null)
        {
            if (!_initialized)
            {
                throw new InvalidOperationException(LantavoCommonResource.SingletonNotInitialized.ExceptionFormat(GetType().FullName));
            }
            if (method == null)
            {
                throw new ArgumentNullException(LantavoNewToolsPortable.GetMemberName(() => method));
            }

            return DoExecute(method, true, methodName, callerName);
        }

        public TReturnType ExecuteNoCatch<TReturnType>(
            Func<ILantavoService, TReturnType> method,
            string methodName,
            [CallerMemberName]string callerName = null)
        {
            if (!_initialized)
            {
                throw new InvalidOperationException(LantavoCommonResource.SingletonNotInitialized.ExceptionFormat(GetType().FullName));
            }
            if (method == null)
            {
                throw new ArgumentNullException(LantavoNewToolsPortable.GetMemberName(() => method));
            }

            return DoExecute(method, false, methodName, callerName);
        }

        /// <summary>
        /// The initialization and null checks run on the calling thread and throw at once. Only the
        /// service call runs in a thread-pool task, and a failure that is not swallowed faults the
        /// returned task.
        /// </summary>
        public Task ExecuteAsync(
            Action<ILantavoService> method,
            string methodName,
            [CallerMemberName]string callerName = null)
        {
            if (!_initialized)
            {
                throw new InvalidOperationException(LantavoCommonResource.SingletonNotInitialized.ExceptionFormat(GetType().FullName));
            }
            if (method == null)
            {
                throw new ArgumentNullException(LantavoNewToolsPortable.GetMemberName(() => method));
            }

            return Task.Run(() =>
            {
                DoExecute(method, true, methodName, callerName);
            });
        }

        public Task ExecuteNoCatchAsync(
            Action<ILantavoService> method,
            string methodName,
            [CallerMemberName]string callerName = null)
        {
            if (!_initialized)
            {
                throw new InvalidOperationException(LantavoCommonResource.SingletonNotInitialized.ExceptionFormat(GetType().FullName));
            }
            if (method == null)
            {
                throw new ArgumentNullException(LantavoNewToolsPortable.GetMemberName(() => method));
            }

            return Task.Run(() =>
            {
                DoExecute(method, false, methodName, callerName);
            });
        }

        public Task<TReturnType> ExecuteAsync<TReturnType>(
            Func<ILantavoService, TReturnType> method,
            string methodName,
            [CallerMemberName]string callerName = null)
        {
            if (!_initialized)
            {
                throw new InvalidOperationException(LantavoCommonResource.SingletonNotInitialized.ExceptionFormat(GetType().FullName));
            }
            if (method == null)
            {
                throw new ArgumentNullException(LantavoNewToolsPortable.GetMemberName(() => method));
            }

            // The proxy is read inside DoExecute when the task runs, so a proxy swapped in the
            // meantime is the one that gets used.
            return Task.Run<TReturnType>(() =>
            {
                return DoExecute(method, true, methodName, callerName);
            });
        }

        public Task<TReturnType> ExecuteNoCatchAsync<TReturnType>(
            Func<ILantavoService, TReturnType> method,
            string methodName,
            [CallerMemberName]string callerName = null)
        {
            if (!_initialized)
            {
                throw new InvalidOperationException(LantavoCommonResource.SingletonNotInitialized.ExceptionFormat(GetType().FullName));
            }
            if (method == null)
            {
                throw new ArgumentNullException(LantavoNewToolsPortable.GetMemberName(() => method));
            }

            return Task.Run<TReturnType>(() =>
            {
                return DoExecute(method, false, methodName, callerName);
            });
        }

        /// <summary>
        /// The channel is built even when pretendUpdate is true. A pretend call therefore reports
        /// whether the setting yields a channel and leaves the proxy, server type and offline
        /// server untouched. The builder still replaces its own channel factory in that case, and
        /// the method returns false when there is no builder.
        /// </summary>
        public bool UpdateCommunicationLayerViaExistingChannelBuilderAndNewSetting(ILantavoClientConnectionSettingReadOnly setting, bool pretendUpdate)
        {
            var communicationLayer = _channelBuilder?.BuildChannelWithSetting(setting);

            if (!pretendUpdate)
            {
                // A null setting counts as online, which leads to the offline server being stopped
                // below.
                var workingOffline = setting?.WorkingOffline ?? false;

                // The server type is set first because StartOfflineServer receives it.
                ServerType = GetServerType(setting);
                if (workingOffline)
                {
                    _offlineServerManager?.StartOfflineServer(ServerType);
                    if (_offlineServerManager == null)
                    {
                        LantavoTracer.TraceError("There is no offline server although the connection is working offline.");
                    }
                }

                // When offline, the offline server is started before the new proxy is installed;
                // when online, it is stopped only after the new proxy is installed.
                CommunicationLayer = communicationLayer;
                LantavoTracer.TraceInfo("The communication layer was updated with a {0} service for connection type {1} and server type {2}.", 
                    communicationLayer == null ? "null" : "new", setting?.ClientConnectionType ?? LantavoClientConnectionType.None, ServerType);

                if (!workingOffline)
                {
                    _offlineServerManager?.StopOfflineServer();
                }
            }

            return communicationLayer != null;
        }

        /// <summary>
        /// The handler is stored so it is reattached on later channel swaps, and it is also
        /// attached to the current channel at once. Registering the same delegate twice stores and
        /// attaches it twice, and no method here removes it.
        /// </summary>
        public void RegisterClosingCallback(Action<object, EventArgs> callbackDelegate)
        {
            var handler = new EventHandler(callbackDelegate);
            _closingCallbacks.Add(handler);

            var clientChannel = CommunicationChannel;
            if (clientChannel != null)
            {
                clientChannel.Closing += handler;
            }
        }

        public void RegisterClosedCallback(Action<object, EventArgs> callbackDelegate)
        {
            var handler = new EventHandler(callbackDelegate);
            _closedCallbacks.Add(handler);

            var clientChannel = CommunicationChannel;
            if (clientChannel != null)
            {
                clientChannel.Closed += handler;
            }
        }

        public void RegisterOpenedCallback(Action<object, EventArgs> callbackDelegate)
        {
            var handler = new EventHandler(callbackDelegate);
            _openedCallbacks.Add(handler);

            var clientChannel = CommunicationChannel;
            if (clientChannel != null)
            {
                clientChannel.Opened += handler;
            }
        }

        public void RegisterFaultedCallback(Action<object, EventArgs> callbackDelegate)
        {
            var handler = new EventHandler(callbackDelegate);
            _faultedCallbacks.Add(handler);

            var clientChannel = CommunicationChannel;
            if (clientChannel != null)
            {
                clientChannel.Faulted += handler;
            }
        }

        public ILantavoClientConnectionSettingReadOnly ReadConnectionSettingForWorkingOffline()
        {
            return _offlineServerManager?.ReadConnectionSettingForWorkingOffline();
        }

        public bool? WriteConnectionSettingForWorkingOffline(ILantavoClientConnectionSettingReadOnly connectionSetting)
        {
            return _offlineServerManager?.WriteConnectionSettingForWorkingOffline(connectionSetting);
        }

        public bool? CopyImageFile(string sourcePath, LantavoTagType tagType, bool overwrite)
        {
            return _offlineServerManager?.CopyImageFile(sourcePath, tagType, overwrite);
        }

        public bool? WriteXmlFiles<T>(IEnumerable<T> items) where T : ILantavoListEntry
        {
            return _offlineServerManager?.WriteXmlFiles(items);
        }

        /// <summary>
        /// Only stops the offline server; the channel handlers are detached by Dispose.
        /// </summary>
        public void Cleanup()
        {
            _offlineServerManager?.StopOfflineServer();
        }

        /// <summary>
        /// Examples: offline with the default standalone display name gives Scan, offline with any
        /// other name gives Full, and online with a connection type other than None gives Service.
        /// A null setting, or online with type None, gives None.
        /// </summary>
        private static LantavoServerType GetServerType(ILantavoClientConnectionSettingReadOnly setting)
        {
            var serverType = LantavoServerType.None;
            if (setting != null)
            {
                if (setting.WorkingOffline)
                {
                    // The offline setting for scan-only working machines.

                    serverType = setting.DisplayName == LantavoClientConnectionSetting.DefaultStandaloneDisplayName ? LantavoServerType.Scan : LantavoServerType.Full;
                }
                else if (setting.ClientConnectionType != LantavoClientConnectionType.None)
                {
                    serverType = LantavoServerType.Service;
                }
            }
            return serverType;
        }

        /// <summary>
        /// Catch order matters. FaultException derives from CommunicationException, so plain faults
        /// are rethrown before the CommunicationException handler and are never swallowed, even
        /// when catching is enabled.
        /// </summary>
        private void DoExecute(Action<ILantavoService> method, bool catchCommunicationException, string methodName, string callerName)
        {
            try
            {
                method(CommunicationLayer);
            }
            catch (FaultException<LantavoServiceFaultDetail> faultException)
            {
                // Looks for the short type name inside the full type name the fault reports. On a
                // match the fault is rethrown as that exception type, with the original as the
                // inner exception.
                if (faultException.Detail.TypeFullName.Contains(typeof(LantavoConcurrentLogOnException).Name))
                {
                    // Special rethrow.
                    throw new LantavoConcurrentLogOnException(faultException.Detail.Message, faultException);
                }
                else
                {
                    // A bare throw keeps the original stack trace.
                    throw;
                }
            }
            catch (FaultException)
            {
                throw;
            }
            catch (CommunicationException communicationException)
            {
                if (catchCommunicationException)
                {
                    LantavoTracer.TraceExceptionMessageAndType(communicationException, "exception calling '{0}' from '{1}'", methodName, callerName);
                    return;
                }
                else
                {
                    throw;
                }
            }
        }

        /// <summary>
        /// Same catch rules as the void overload; it differs only in returning a default value when
        /// a communication failure is swallowed.
        /// </summary>
        private TReturnType DoExecute<TReturnType>(Func<ILantavoService, TReturnType> method, bool catchCommunicationException, string methodName, string callerName)
        {
            try
            {
                return method(CommunicationLayer);
            }
            catch (FaultException<LantavoServiceFaultDetail> faultException)
            {
                if (faultException.Detail.TypeFullName.Contains(typeof(LantavoConcurrentLogOnException).Name))
                {
                    throw new LantavoConcurrentLogOnException(faultException.Detail.Message, faultException);
                }
                else
                {
                    throw;
                }
            }
            catch (FaultException)
            {
                throw;
            }
            catch (CommunicationException communicationException)
            {
                if (catchCommunicationException)
                {
                    LantavoTracer.TraceExceptionMessageAndType(communicationException, "exception calling '{0}' from '{1}'", methodName, callerName);
                    return default(TReturnType);
                }
                else
                {
                    throw;
                }
            }
        }

        /// <summary>
        /// Attaches handlers in list order, one event list after another; a handler stored twice is
        /// attached twice.
        /// </summary>
        private void RegisterCallbacksToClientChannel()
        {
            IClientChannel clientChannel = CommunicationChannel;
            if (clientChannel != null)
            {
                foreach (var closingCallback in _closingCallbacks)
                {
                    clientChannel.Closing += closingCallback;
                }

                foreach (var closedCallback in _closedCallbacks)
                {
                    clientChannel.Closed += closedCallback;
                }

                foreach (var openedCallback in _openedCallbacks)
                {
                    clientChannel.Opened += openedCallback;
                }

                foreach (var faultedCallback in _faultedCallbacks)
                {
                    clientChannel.Faulted += faultedCallback;
                }
            }
        }

        /// <summary>
        /// Removes each stored handler from the current channel. When called from the setter, it
        /// relies on CommunicationChannel still being the old channel.
        /// </summary>
        private void UnregisterCallbacksFromClientChannel()
        {
            IClientChannel clientChannel = CommunicationChannel;
            if (clientChannel != null)
            {
                foreach (var closingCallback in _closingCallbacks)
                {
                    clientChannel.Closing -= closingCallback;
                }

                foreach (var closedCallback in _closedCallbacks)
                {
                    clientChannel.Closed -= closedCallback;
                }

                foreach (var openedCallback in _openedCallbacks)
                {
                    clientChannel.Opened -= openedCallback;
                }

                foreach (var faultedCallback in _faultedCallbacks)
                {
                    clientChannel.Faulted -= faultedCallback;
                }
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged(PropertyChangedEventArgs e)
        {
            // Raises the event through a helper, with this context as the sender.
            LantavoNewToolsPortable.Raise(PropertyChanged, this, e);
        }

        protected void OnPropertyChanged(string propertyName)
        {
            LantavoNewToolsPortable.Raise(PropertyChanged, this, new PropertyChangedEventArgs(propertyName));
        }

        #region IDisposable Support

        /// <summary>
        /// Disposal only detaches the stored handlers from the current channel; the proxy is not
        /// closed, and the offline server is stopped only by Cleanup. A repeated call does nothing.
        /// </summary>
        protected void Dispose(bool disposing)
        {
            if (!_disposed)
            {
                if (disposing)
                {
                    UnregisterCallbacksFromClientChannel();
                }

                _disposed = true;
            }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
        #endregion
    }
}
