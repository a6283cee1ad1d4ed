namespace De.Lantavo.Client.Common.Controllers
{
    using System;
    using System.ServiceModel;
    using System.Threading.Tasks;

    using De.Lantavo.Client.Common.Helpers;
    using De.Lantavo.Common;
    using De.Lantavo.Common.Model;
    using De.Lantavo.ScanService;

    /// <summary>
    /// Implementation of <see cref="ILantavoScanService"/> using an external service (connection via
    ///   net.tcp service channel).
    /// </summary>
    public class LantavoScanControllerExternal : LantavoScanControllerBase
    {
        /// <summary>
        /// The name of the scan service.
        /// </summary>
        private const string _scanServiceName = "LantavoScanService";

        /// <summary>
        /// The channel factory for the net.tcp channel
        /// </summary>
        private ChannelFactory<ILantavoScanService> _channelFactory;

        /// <summary>
        /// The lock object for ensuring that only one service call is made at a time
        /// </summary>
        private readonly object _serviceCallLock;

        /// <summary>
        /// Flags whether this instance has already been disposed.
        /// </summary>
        private bool _disposed;

        #region Private

        /// <summary>
        ///   Handles a successful scan service call
        /// </summary>
        /// <remarks>
        ///   Sets the connection status to connected, since otherwise no connection could have been
        ///   opened if no service-exception has been caught.
        /// </remarks>
        private void HandleSuccessfulScanServiceCall()
        {
            // Any call that returns without throwing marks the service connected.
            this.ScanServiceConnectionStatus = ConnectionStatus.Connected;
        }

        /// <summary>
        ///   Handles a caught exception of a scan service call.
        /// </summary>
        private void HandleScanServiceCallException()
        {
            // Any exception from a call marks the service disconnected. A faulted channel is
            // replaced, so that a later call can reach the service again.
            this.ScanServiceConnectionStatus = ConnectionStatus.Disconnected;
            if (this._channelFactory != null)
            {
                this.CreateChannel();
            }
        }

        #endregion

        #region Constructor
        private readonly ILantavoServiceHelper _serviceHelper;

        /// <summary>
        /// Initializes a new instance of the <see cref="LantavoScanControllerExternal"/> class.
        /// </summary>
        /// <param name="scanPreviewUpdateManager">Update manager for scan previews.</param>
        /// <param name="scannerController">scanner controller that will be used during setting a scanner
        /// </param>
        /// <param name="serviceHelper">the service helper</param>
        public LantavoScanControllerExternal(ILantavoScanPreviewUpdateManager scanPreviewUpdateManager, ILantavoScannerController scannerController, ILantavoServiceHelper serviceHelper)
            : base(scanPreviewUpdateManager, scannerController)
        {
            if (serviceHelper == null)
            {
                throw new ArgumentNullException(LantavoNewToolsPortable.GetMemberName(() => serviceHelper));
            }
            _serviceHelper = serviceHelper;
            // The controller starts disconnected. Creating the channel does not contact the
            // service, so only a successful proxy call sets Connected.
            this.ScanServiceConnectionStatus = ConnectionStatus.Disconnected;
            // The lock is created before the channel and DoSetActiveScanner below, so any proxy
            // call made from them finds it.
            this._serviceCallLock = new object();

            // ScanService must be assigned before DoSetActiveScanner runs.
            this.CreateChannelFactoryAndChannel();
            this.DoSetActiveScanner();
        }
        #endregion

        #region Impl ILantavoScanServiceHosts
        /// <summary>
        /// Stops the external scan service.
        /// </summary>
        public override void StopScanService()
        {
            // This blocks the caller for up to 60 seconds. The outcome is only traced.
            bool ok = _serviceHelper.StopService(_scanServiceName, TimeSpan.FromSeconds(60));
            LantavoTracer.TraceInfo("Scan service stopped {0}", ok ? "successfully" : "with failure");
        }

        /// <summary>
        /// Starts the external scan service.
        /// </summary>
        public override void StartScanService()
        {
            // The start runs on a task that is not awaited, so this returns at once and the
            // service may still be starting. Failure is only traced.
            Task.Run(() =>
                {
                    bool ok = _serviceHelper.StartService(_scanServiceName, TimeSpan.FromSeconds(60));
                    LantavoTracer.TraceInfo("Scan service started {0}", ok ? "successfully" : "with failure");
                }).WaitNot("LantavoScanController.StartScanService");
        }

        #endregion
        #region Protected overrides

        #region Channel gen
        /// <summary>
        /// Creates the channel factory for the net.tcp channel and channel for the service connection.
        /// </summary>
        /// <remarks>
        /// Just a shorthand for two methods.
        /// </remarks>
        private void CreateChannelFactoryAndChannel()
        {
            this.CreateChannelFactory();
            this.CreateChannel();
        }

        /// <summary>
        /// Creates the channel factory used to create net.tcp connections.
        /// </summary>
        private void CreateChannelFactory()
        {
            if (this._channelFactory == null)
            {
                // Streamed transfer with no message size limit lets large payloads pass without
                // buffering whole messages. Each send or receive may take up to ten minutes.
                var binding = new NetTcpBinding { MaxReceivedMessageSize = Int64.MaxValue };
                binding.ReceiveTimeout = TimeSpan.FromMinutes(10);
                binding.SendTimeout = TimeSpan.FromMinutes(10);
                binding.TransferMode = TransferMode.Streamed;
                // The service must listen on this fixed local endpoint, port 8524.
                this._channelFactory = new ChannelFactory<ILantavoScanService>(
                    binding,
                    new EndpointAddress(@"net.tcp://localhost:8524/ScanService"));
            }
        }

        /// <summary>
        /// Creates the channel which is used for service communication.
        /// </summary>
        private void CreateChannel()
        {
            // An existing proxy is kept as is. Only a null or faulted proxy gets a new channel.
            var channel = this.ScanService as ICommunicationObject;
            if (this.ScanService == null || channel?.State == CommunicationState.Faulted)
            {
                channel?.Abort();
                this.ScanService = this._channelFactory.CreateChannel();
            }
        }
        #endregion

        /// <summary>
        ///   Executes the given service proxy call action.
        /// </summary>
        /// <param name="call"> An action calling a service proxy interface method. </param>
        protected override void ExecuteServiceProxyCall(Action call)
        {
            if (call == null)
            {
                // A null call does nothing and leaves the connection status unchanged.
                return;
            }

            try
            {
                // Calls are serialized, so a long call blocks every other caller. The status
                // update happens inside the same lock.
                lock (this._serviceCallLock)
                {
                    call();
                    this.HandleSuccessfulScanServiceCall();
                }
            }
            catch (Exception)
            {
                // Every exception is swallowed. Callers learn of the failure only through
                // ScanServiceConnectionStatus.
                this.HandleScanServiceCallException();
            }
        }

        /// <summary>
        ///   Executes the given service proxy call action.
        /// </summary>
        /// <param name="call"> An action calling a service proxy interface method. </param>
        protected override TReturn ExecuteServiceProxyCall<TReturn>(Func<TReturn> call)
        {
            if (call == null)
            {
                // A null call returns default without touching the status.
                return default(TReturn);
            }

            try
            {
                lock (this._serviceCallLock)
                {
                    var result = call();
                    this.HandleSuccessfulScanServiceCall();
                    return result;
                }
            }
            catch (Exception)
            {
                this.HandleScanServiceCallException();
                // A failure looks like a call that returned default, such as null or 0. Only
                // ScanServiceConnectionStatus tells the two apart.
                return default(TReturn);
            }
        }

        /// <summary>
        /// Releases unmanaged and - optionally - managed resources
        /// </summary>
        /// <param name="disposing">
        /// <c>true</c> to release both managed and unmanaged resources; <c>false</c> to release only unmanaged
        ///   resources.
        /// </param>
        protected override void Dispose(bool disposing)
        {
            if (!this._disposed)
            {
                if (disposing)
                {
                    // Release managed resources
                    if (this._channelFactory != null)
                    {
                        this._channelFactory.DisposeIfDisposable();
                        // Nulled so the factory is not released twice.
                        this._channelFactory = null;
                    }
                }

                // Note that this is not thread safe.
                // Another thread could start disposing the object
                // after the managed resources are disposed,
                // but before the disposed flag is set to true.
                // If thread safety is necessary, it must be
                // implemented by the client.

                // Dispose base...
                base.Dispose(disposing);

                // The flag is set only after base disposal, so any later call skips all of the
                // cleanup.
                this._disposed = true;
            }
        }
        #endregion
    }
}
