using De.Lantavo.Common;
using De.Lantavo.Common.Model;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.ComponentModel;
namespace De.Lantavo.Client.Common.Controllers
{
    /// <summary>
    /// Manages the communication with a server and orders changes from controls.
    /// </summary>
    /// <remarks>
    /// A controller can do a lot more than only controller a communication. It provides various objects and methods
    /// for control. Almost all components that are needed to finalize the controller constructor are spreaded over various base classes
    /// that are bound behind the <see cref="ILantavoController"/> interface. Components that are provided by 
    /// derived platform specific controllers only are not structured in a structure like <see cref="ILantavoCommunicationContext"/> or
    /// <see cref="ILantavoConnectionController"/>.
    /// </remarks>
    public abstract class LantavoController : LantavoControllerBase, ILantavoController
    {
        /// <summary>
        /// The name of the property <see cref="ServerType"/>.
        /// </summary>
        public const String ServerTypePropertyName = "ServerType";

        /// <summary>
        /// Maps each change to an execution helper that handles the corresponding action.
        /// </summary>
        /// <remarks>
        /// Each execution helper only handles one list of changes. This list is given via the
        /// parameter <em>changeDictionary</em> whithin the method 
        /// <see cref="LantavoController.FinalizeConstructor(Func{Task}, LantavoController.ChangeDictionary, LantavoTaskExecutionHelper[])"/>.
        /// </remarks>
        protected class ChangeDictionary : Dictionary<LantavoChanges, LantavoTaskExecutionHelper> {}

        /// <summary>
        /// Holds the helpers from the change dictionary plus the additional ones, nulls skipped, in
        /// the order they were added; they are run in that order on every logon state change.
        /// </summary>
        private List<LantavoTaskExecutionHelper> _executionHelpers; 

        /// <summary>
        /// Completed at most once through TrySetResult: null when the logon state is unknown, true
        /// when logged on, false when finalization fails. A state of false leaves the task pending
        /// until a later logon change.
        /// </summary>
        private TaskCompletionSource<Boolean?> _connectionFinalizationTaskCompletionSource;

        /// <summary>
        /// A private field for the auto property <see cref="CommunicationContext"/>.
        /// </summary>
        private ILantavoCommunicationContext _communicationContext;
        /// <summary>
        /// Provides all components about the communication between the client and the server.
        /// </summary>
        protected ILantavoCommunicationContext CommunicationContext { get { return _communicationContext; } }

        /// <summary>
        /// A private field for the auto property <see cref="ChangesManager"/>.
        /// </summary>
        private ILantavoChangesManager _changesManager;
        /// <summary>
        /// Provides control over changes in control contents.
        /// </summary>
        protected ILantavoChangesManager ChangesManager { get { return _changesManager; } }

        /// <summary>
        /// A private field for the auto property <see cref="ConnectionController"/>.
        /// </summary>
        private ILantavoConnectionController _connectionController;
        /// <summary>
        /// Provides details about components like the session id that changes from status to status. 
        /// This makes the connection controller mainly responsible for actions that are executed when
        /// the session id changes. E.g. show the logon page when there is no session.
        /// </summary>
        protected ILantavoConnectionController ConnectionController { get { return _connectionController; } }

        /// <summary>
        /// Gets the type of the server this controller is connected to.
        /// </summary>
        public LantavoServerType ServerType { get { return CommunicationContext.ServerType; } }

        /// <summary>
        /// Gets a task that is finialized when the <see cref="ConnectionController"/> is finalized. 
        /// The result is <c>true</c> when the connection is established and <c>false</c> when the connection could not be established.
        /// </summary>
        public Task<Boolean?> ConnectionFinalizationTask { get { return _connectionFinalizationTaskCompletionSource.Task; } }

        /// <summary>
        /// Initializes a new instance of the <see cref="LantavoController"/> class.
        /// </summary>
        /// <param name="communicationContext"></param>
        /// <exception cref="ArgumentNullException"><c>communicationContext</c> is <c>null</c>.</exception>
        protected LantavoController(ILantavoCommunicationContext communicationContext) 
            : base(false)
        {
            // Only the communication context is mandatory here; the changes manager and the
            // connection controller stay null and must then be supplied in some other way before
            // FinalizeConstructorCoreAsync needs them.
            if(communicationContext == null)
            {
                throw new ArgumentNullException(LantavoNewToolsPortable.GetMemberName(() => communicationContext));
            }
            LantavoControllerConstructor(communicationContext, null, null);
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="LantavoController"/> class.
        /// </summary>
        /// <param name="communicationContext"></param>
        /// <param name="changesManager">The change manager to use.</param>
        /// <exception cref="ArgumentNullException"><c>communicationContext</c> is <c>null</c>.</exception>
        /// <exception cref="ArgumentNullException"><c>changesManager</c> is <c>null</c>.</exception>
        protected LantavoController(ILantavoCommunicationContext communicationContext, ILantavoChangesManager changesManager)
            : base(false)
        {
            if(communicationContext == null)
            {
                throw new ArgumentNullException(LantavoNewToolsPortable.GetMemberName(() => communicationContext));
            }
            if(changesManager == null)
            {
                throw new ArgumentNullException(LantavoNewToolsPortable.GetMemberName(() => changesManager));
            }
            // The connection controller stays null; FinalizeConstructorCoreAsync falls back to
            // this instance if it implements the connection controller interface.
            LantavoControllerConstructor(communicationContext, changesManager, null);
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="LantavoController"/> class.
        /// </summary>
        /// <param name="communicationContext"></param>
        /// <param name="connectionController">The controller to be used.</param>
        /// <exception cref="ArgumentNullException"><c>communicationContext</c> is <c>null</c>.</exception>
        /// <exception cref="ArgumentNullException"><c>connectionController</c> is <c>null</c>.</exception>
        protected LantavoController(ILantavoCommunicationContext communicationContext, ILantavoConnectionController connectionController) 
            : base(false)
        {
            if(communicationContext == null)
            {
                throw new ArgumentNullException(LantavoNewToolsPortable.GetMemberName(() => communicationContext));
            }
            if(connectionController == null)
            {
                throw new ArgumentNullException(LantavoNewToolsPortable.GetMemberName(() => connectionController));
            }
            // Without a changes manager, a non-empty change dictionary later fails with
            // InvalidOperationException.
            LantavoControllerConstructor(communicationContext, null, connectionController);
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="LantavoController"/> class.
        /// </summary>
        /// <param name="communicationContext"></param>
        /// <param name="changesManager">The change manager to use.</param>
        /// <param name="connectionController">The controller to be used.</param>
        /// <exception cref="ArgumentNullException"><c>communicationContext</c> is <c>null</c>.</exception>
        /// <exception cref="ArgumentNullException"><c>changesManager</c> is <c>null</c>.</exception>
        /// <exception cref="ArgumentNullException"><c>connectionController</c> is <c>null</c>.</exception>
        protected LantavoController(ILantavoCommunicationContext communicationContext,
            ILantavoChangesManager changesManager,
            ILantavoConnectionController connectionController) 
            : base(false) 
        {
            if(communicationContext == null)
            {
                throw new ArgumentNullException(LantavoNewToolsPortable.GetMemberName(() => communicationContext));
            }
            if(changesManager == null)
            {
                throw new ArgumentNullException(LantavoNewToolsPortable.GetMemberName(() => changesManager));
            }
            if(connectionController == null)
            {
                throw new ArgumentNullException(LantavoNewToolsPortable.GetMemberName(() => connectionController));
            }
            LantavoControllerConstructor(communicationContext, changesManager, connectionController);
        }

        /// <summary>
        /// Initializes the derived class.
        /// </summary>
        /// <param name="communicationContext"></param>
        /// <param name="changesManager"></param>
        /// <param name="connectionController"></param>
        private void LantavoControllerConstructor(
                ILantavoCommunicationContext communicationContext, 
                ILantavoChangesManager changesManager, 
                ILantavoConnectionController connectionController)
        {
            _communicationContext = communicationContext;
            _changesManager = changesManager;
            _connectionController = connectionController;
            // The list and the completion source are created before the event subscription, so a
            // handler that runs early never sees them as null.
            _executionHelpers = new List<LantavoTaskExecutionHelper>();
            _connectionFinalizationTaskCompletionSource = new TaskCompletionSource<Boolean?>();
            // This subscription is removed only in Cleanup; until then the context keeps this
            // controller reachable.
            _communicationContext.PropertyChanged += CommunicationContext_PropertyChanged;
        }

        /// <summary>
        /// Throws a new not implemented Exception.
        /// </summary>
        /// <param name="finalizeAsync"></param>
        /// <returns></returns>
        protected sealed override Boolean FinalizeConstructor(Func<Task> finalizeAsync)
        {
            // Sealed so that derived controllers cannot bypass the overload that registers changes
            // and execution helpers.
            throw new NotImplementedException("This method is not implemented! Use another overload instead.");
        }

        /// <summary>
        /// Finalizes the construction of the controller. This does not create the task, but
        /// registers the given changes and their corresponding execution helper at the change manager and
        /// calls base.FinalizeConstructor(finallyInitializeAsync).
        /// </summary>
        /// <param name="finallyInitializeAsync">The parameter <em>finallyInitialize</em> of the method 
        /// <see cref="LantavoControllerBase.FinalizeConstructor(Func{Task})"/>.</param>
        /// <param name="changeDictionary"></param>
        /// <param name="additionalExecutionHelpers"></param>
        /// <returns>The parameter <em>finallyInitialize</em> of the method 
        /// <see cref="LantavoControllerBase.FinalizeConstructor(Func{Task})"/>.</returns>
        protected virtual Boolean FinalizeConstructor(Func<Task> finallyInitializeAsync, 
                                              LantavoController.ChangeDictionary changeDictionary, 
                                              params LantavoTaskExecutionHelper[] additionalExecutionHelpers)
        {
            // The base receives a deferred delegate, so registration and helper runs happen inside
            // the base finalization rather than here.
            return base.FinalizeConstructor(() => FinalizeConstructorCoreAsync(finallyInitializeAsync, changeDictionary, additionalExecutionHelpers));
        }

        /// <summary>
        /// Cleanup all event hanlders.
        /// </summary>
        /// <remarks>Overwrite this method to do other cleanup operations at application exit.</remarks>
        protected virtual void Cleanup()
        {
            // Unsubscribing from a connection controller that was never subscribed does nothing,
            // so this is harmless when no helpers were registered.
            _communicationContext.PropertyChanged -= CommunicationContext_PropertyChanged;
            if(_connectionController != null)
            {
                _connectionController.PropertyChanged -= ConnectionController_PropertyChanged;
            }
        }

        /// <summary>
        /// Finalizes the construction of the controller.
        /// </summary>
        /// <param name="finallyInitializeAsync"></param>
        /// <param name="changeDictionary"></param>
        /// <param name="additionalExecutionHelpers"></param>
        /// <returns></returns>
        private async Task FinalizeConstructorCoreAsync(Func<Task> finallyInitializeAsync,
                                                LantavoController.ChangeDictionary changeDictionary,
                                                LantavoTaskExecutionHelper[] additionalExecutionHelpers)
        {
            try
            {
                if(finallyInitializeAsync != null)
                {
                    // Runs before any registration, so the caller's initialization is complete
                    // before the first helper can start.
                    await finallyInitializeAsync();
                }
                if(changeDictionary != null && changeDictionary.Any())
                {
                    if(_changesManager == null)
                    {
                        // Checked only when there is something to register; an empty or null
                        // dictionary needs no changes manager.
                        throw new InvalidOperationException("The changes manager is null although there are changes to register.");
                    }
                    foreach(KeyValuePair<LantavoChanges, LantavoTaskExecutionHelper> change in changeDictionary)
                    {
                        // A null helper is still registered with the changes manager but is never
                        // run here.
                        _changesManager.Register(change.Key, change.Value);
                        if(change.Value != null)
                        {
                            _executionHelpers.Add(change.Value);
                        }
                    }
                }
                // Additional helpers are run but not registered for any change.
                if(additionalExecutionHelpers != null && additionalExecutionHelpers.Any())
                {
                    foreach(LantavoTaskExecutionHelper helper in additionalExecutionHelpers)
                    {
                        if(helper != null)
                        {
                            _executionHelpers.Add(helper);
                        }
                    }
                }
                if(_executionHelpers.Any())
                {
                    // Only resolved when helpers exist; with no helpers a missing connection
                    // controller is allowed and the logon state then reads as null.
                    _connectionController = _connectionController ?? this as ILantavoConnectionController;
                    if(_connectionController == null)
                    {
                        throw new InvalidOperationException("The connection controller is null although there are execution helpers.");
                    }
                }
            }
            catch
            {
                // Any failure above completes the finalization task with false before rethrowing,
                // so awaiters are not left waiting forever.
                _connectionFinalizationTaskCompletionSource.TrySetResult(false);
                throw;
            }
            // Subscribed outside the try block, so a failure above never leaves a handler
            // attached.
            if(_executionHelpers.Any())
            {
                _connectionController.PropertyChanged += ConnectionController_PropertyChanged;
            }
            // Runs the helpers once for the current logon state, since no IsLoggedOn change may
            // follow.
            await HandleIsLoggedOnOrNot();
        }

        /// <summary>
        /// Handling execution helpers when yor logon state has changed.
        /// </summary>
        /// <returns></returns>
        private async Task HandleIsLoggedOnOrNot()
        {
            // Captured before the helpers run so the result reflects the state that triggered the
            // run, even if a helper changes it.
            Boolean? isLoggedOnWhenEnteringMethod = _connectionController?.IsLoggedOn;
            // Helpers run even when not logged on, so they can react to the logged-off state.
            await ExecutionHelpersRunAsync();
            // null means no connection controller or an unknown logon state; either one settles
            // the task as null.
            if(!isLoggedOnWhenEnteringMethod.HasValue)
            {
                _connectionFinalizationTaskCompletionSource.TrySetResult(null);
            }
            else if(isLoggedOnWhenEnteringMethod.Value)
            {
                // A false logon state sets no result, so ConnectionFinalizationTask keeps waiting
                // for a later logon.
                _connectionFinalizationTaskCompletionSource.TrySetResult(true);
            }
        }

        /// <summary>
        /// Run all execution helpers.
        /// </summary>
        /// <returns></returns>
        private async Task ExecutionHelpersRunAsync()
        {
            foreach(LantavoTaskExecutionHelper helper in _executionHelpers)
            {
                try
                {
                    // Helpers run one after another; a slow helper delays all later ones.
                    await helper.RunAsync();
                }
                catch(Exception ex)
                {
                    // One failing helper is traced and the rest still run; TaskCanceledException
                    // is passed as the type reported as a warning rather than an exception.
                    LantavoTracer.TraceExceptionOrWarning<TaskCanceledException>(ex, false, true,
                        "Thrown by TaskExecutionHelper '{1}' of {0}.", GetType().Name, helper.Name);
                }
            }
        }

        /// <summary>
        /// Handles property changed events of <see cref="_communicationContext"/>.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void CommunicationContext_PropertyChanged(Object sender, PropertyChangedEventArgs e)
        {
            try
            {
                if(e.PropertyName == ServerTypePropertyName)
                {
                    // Raised again through the dispatcher, so listeners bound to this controller
                    // receive ServerType on the UI thread instead of on the thread that changed
                    // the context.
                    LantavoDispatcherHelper.RunNormalPriorityAsync(() =>
                    {
                        OnPropertyChanged(ServerTypePropertyName);
                    });
                }
            }
            catch(Exception ex)
            {
                LantavoTracer.TraceException(ex);
            }
        }

        /// <summary>
        /// Handles property changed events of <see cref="_connectionController"/>.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        async void ConnectionController_PropertyChanged(Object sender, PropertyChangedEventArgs e)
        {
            try
            {
                if(e.PropertyName == LantavoConnectionController.IsLoggedOnPropertyName)
                {
                    await HandleIsLoggedOnOrNot();
                }
            }
            catch(Exception ex)
            {
                // async void: every exception must be caught here, because an exception that
                // escapes would not reach the caller and could end the process.
                LantavoTracer.TraceException(ex);
            }
        }
    }
}
