#region Using directives

using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using De.Lantavo.Common;
using De.Lantavo.Common.Model;
using JetBrains.Annotations;
using System.Threading.Tasks;

#endregion

namespace De.Lantavo.Client.Common.Controllers
{
	/// <summary>
	/// 	This controller collects information about users and roles from the server
	/// 	and manages the currently connected user and its authentication to the server.
	/// </summary>
	public sealed class LantavoUserAccountingController : LantavoController, ILantavoUserAccountingController, ILantavoAccountingValidationProvider, ILantavoUserAccountingProvider
	{
		/// <summary>
		///		This executor updates the list of users and roles.
		/// </summary>
		readonly LantavoTaskExecutionHelper _executorUpdateUsersRolesAndFeatures;

		/// <summary>
		///		This executor updates the list of session salts.
		/// </summary>
		readonly LantavoTaskExecutionHelper _executorUpdateSessionSalts;

		/// <summary>
		/// 	An observable collection holding all users.
		/// </summary>
		private readonly ObservableCollection<LantavoUser> _allUsers;

		/// <summary>
		/// 	An observable collection holding all the users that can be shown on the user interface.
		/// </summary>
		private readonly ObservableCollection<LantavoUser> _visibleUsers;

		/// <summary>
		/// 	An observable collection holding all the visible users that are not deleted and active (not suspended).
		/// </summary>
		private readonly ObservableCollection<LantavoUser> _activeUsers;

		/// <summary>
		/// 	An observable collection holding all available roles.
		/// </summary>
		private readonly ObservableCollection<LantavoRole> _availableRoles;

		/// <summary>
		/// 	An observable collection holding all active roles.
		/// </summary>
		private readonly ObservableCollection<LantavoRole> _activeRoles;

		/// <summary>
		/// 	An observable collection holding all features.
		/// 	Features are part of functional roles.
		/// </summary>
		private readonly ObservableCollection<LantavoFeature> _availableFeatures;

		/// <summary>
		/// 	Whether anonymous usage (without user authentication) is allowed. (only accurate when server enforces secured print)
		/// </summary>
		private bool _isAnonymousUsageAllowed;

		/// <summary>
		/// 	Whether anonymous usage is allowed on the server.
		/// </summary>
		private bool _isAnonymousUsageAllowedByServer;

		/// <summary>
		/// 	Whether anonymous usage is allowed on this client.
		/// </summary>
		private bool _isAnonymousUsageAllowedByClient;

		/// <summary>
		/// 	Indicates whether server enforces secured print (every print job will be stored until
		/// 	the user identifies himself on a printer, other print options will be ignored).
		/// </summary>
		private bool _enforceSecuredPrint;

		/// <summary>
		///		Indicates whether accounting will be cleared after submit of any print job
		/// </summary>
		private bool _clearAccountingAfterSubmitPrint;

		/// <summary>
		///		Indicates whether accounting will be cleared after submit of any copy job
		/// </summary>
		private bool _clearAccountingAfterSubmitCopy;

		/// <summary>
		///		Indicates whether accounting will be cleared after submit of any scan job
		/// </summary>
		private bool _clearAccountingAfterSubmitScan;

		/// <summary>
		/// 	The current authentication of this controller.
		/// </summary>
		private LantavoAuthenticationContainer _authentication;

		/// <summary>
		/// 	An observable collection holding all user accounting fields.
		/// </summary>
		private readonly ObservableCollection<LantavoAccountingFieldContainer> _accountingFields;

		/// <summary>
		/// 	List of all available session salts.
		/// </summary>
		private List<byte[]> _sessionSalts;

		/// <summary>
		/// 	The associated setting controller.
		/// </summary>
		private ILantavoSettingController _settingController;

		/// <summary>
		/// 	Gets all users.
		/// 	Note that this list may not contains users that are hidden due to non existing active functional roles
		/// 	or users that are in the same group as the user itself. To access all available users,
		/// 	you may access the multiton controller (CommunicationContext).
		/// 	This list also contains users that are "deleted" (being "flagged" as deleted).
		/// 	You should have a look at the <see cref="ActiveUsers"/> if you want all visible not-deleted users.
		/// </summary>
		/// <value>
		/// 	All users.
		/// </value>
		public ObservableCollection<LantavoUser> AllUsers
		{
			get
			{
				return _allUsers;
			}
		}

		/// <summary>
		/// 	Gets all users that can be shown on user interfaces (which does not mean that these users would be enabled and not deleted).
		/// 	Users that are hidden are users that are in another group, for example when the database partitioning feature is used,
		/// 	or the user has no access to.
		/// </summary>
		/// <value>
		/// 	The visible users.
		/// </value>
		public ObservableCollection<LantavoUser> VisibleUsers
		{
			get
			{
				return _visibleUsers;
			}
		}

		/// <summary>
		/// 	Gets all active users that are visible.
		/// 	This list is a filtered list provided through <see cref="VisibleUsers"/> that contains only those users
		/// 	that are flagged as not deleted.
		/// </summary>
		/// <value>
		/// 	All active users.
		/// </value>
		public ObservableCollection<LantavoUser> ActiveUsers
		{
			get
			{
				return _activeUsers;
			}
		}

		/// <summary>
		/// 	Gets all available roles.
		/// 	To access all active roles, you may access the multiton controller (CommunicationContext).
		/// </summary>
		/// <value>
		/// 	All available roles.
		/// </value>
		public ObservableCollection<LantavoRole> AvailableRoles
		{
			get
			{
				return _availableRoles;
			}
		}

		/// <summary>
		/// 	Gets all roles that are not flagged as deleted.
		/// </summary>
		/// <value>
		/// 	The active roles.
		/// </value>
		public ObservableCollection<LantavoRole> ActiveRoles
		{
			get
			{
				return _activeRoles;
			}
		}

		/// <summary>
		/// 	Gets all available features.
		/// </summary>
		/// <value>
		/// 	The features.
		/// </value>
		public ObservableCollection<LantavoFeature> AvailableFeatures
		{
			get
			{
				return _availableFeatures;
			}
		}

		/// <summary>
		/// 	Gets whether anonymous usage (without user authentication) is allowed. (only accurate when server enforces secured print)
		/// </summary>
		/// <value>
		/// 	<c>true</c> if anonymous usage is allowed; otherwise, <c>false</c>.
		/// </value>
		/// <remarks>
		/// 	Anonymous usage can be enabled/disabled by server and client configuration.
		/// </remarks>
		public bool IsAnonymousUsageAllowed
		{
			get
			{
				return _isAnonymousUsageAllowed;
			}
		}

		/// <summary>
		/// 	Gets or sets (only locally changable) whether anonymous usage is allowed on the server.
		/// </summary>
		/// <value>
		/// 	<c>true</c> if anonymous usage is allowed by server; otherwise, <c>false</c>.
		/// </value>
		/// <remarks>
		/// 	This is a client side setting that must be matched by server side setting to enable anonymous usage.
		/// </remarks>
		public bool IsAnonymousUsageAllowedByServer
		{
			get
			{
				return _isAnonymousUsageAllowedByServer;
			}
			private set
			{
				UpdateAnonymousUsageAllowance(value, byServer: true);
			}
		}

		/// <summary>
		/// 	Gets or sets (only locally changable) whether anonymous usage is allowed on this client.
		/// </summary>
		/// <value>
		/// 	<c>true</c> if anonymous usage is allowed by client; otherwise, <c>false</c>.
		/// </value>
		/// <remarks>
		/// 	This is a client side setting that must be matched by server side setting to enable anonymous usage.
		/// </remarks>
		public bool IsAnonymousUsageAllowedByClient
		{
			get
			{
				return _isAnonymousUsageAllowedByClient;
			}
			set
			{
				UpdateAnonymousUsageAllowance(value, byServer: false);
			}
		}

		/// <summary>
		/// 	Gets whether server enforces secured print (every print job will be stored until
		/// 	the user identifies himself on a printer, other print options will be ignored).
		/// </summary>
		/// <value>
		/// 	<c>true</c> if secure print is enforced; otherwise, <c>false</c>.
		/// </value>
		public bool EnforceSecuredPrint
		{
			get
			{
				return _enforceSecuredPrint;
			}
			private set
			{
				if (value != _enforceSecuredPrint)
				{
					_enforceSecuredPrint = value;
					OnPropertyChanged(EnforceSecuredPrintPropertyName);
				}
			}
		}

		/// <summary>
		/// 	Indicates whether accounting will be cleared after submit of any print job
		/// </summary>
		public bool ClearAccountingAfterSubmitPrint
		{
			get
			{
				return _clearAccountingAfterSubmitPrint;
			}
			private set
			{
				if (value != _clearAccountingAfterSubmitPrint)
				{
					_clearAccountingAfterSubmitPrint = value;
					OnPropertyChanged(ClearAccountingAfterSubmitPrintPropertyName);
				}
			}
		}

		/// <summary>
		/// 	Indicates whether accounting will be cleared after submit of any copy job
		/// </summary>
		public bool ClearAccountingAfterSubmitCopy
		{
			get
			{
				return _clearAccountingAfterSubmitCopy;
			}
			private set
			{
				if (value != _clearAccountingAfterSubmitCopy)
				{
					_clearAccountingAfterSubmitCopy = value;
					OnPropertyChanged(ClearAccountingAfterSubmitCopyPropertyName);
				}
			}
		}

		/// <summary>
		/// 	Indicates whether accounting will be cleared after submit of any scan job
		/// </summary>
		public bool ClearAccountingAfterSubmitScan
		{
			get
			{
				return _clearAccountingAfterSubmitScan;
			}
			private set
			{
				if (value != _clearAccountingAfterSubmitScan)
				{
					_clearAccountingAfterSubmitScan = value;
					OnPropertyChanged(ClearAccountingAfterSubmitScanPropertyName);
				}
			}
		}

		/// <summary>
		/// 	Gets the current authentication of this controller.
		/// </summary>
		/// <value>
		/// 	The authentication.
		/// </value>
		[CanBeNull]
		public LantavoAuthenticationContainer Authentication
		{
			get
			{
				return _authentication;
			}
			private set
			{
				if (!ReferenceEquals(_authentication, value))
				{
					_authentication = value;
					OnPropertyChanged(AuthenticationPropertyName);
				}
			}
		}

		/// <summary>
		/// 	Gets all accounting fields configured in the system.
		/// </summary>
		/// <value>
		/// 	All accounting fields.
		/// </value>
		[NotNull]
		public ObservableCollection<LantavoAccountingFieldContainer> AccountingFields
		{
			get
			{
				return _accountingFields;
			}
		}

		/// <summary>
		///		Gets all allowed secure printing modes.
		/// </summary>
		/// <value>
		///		All allowed secure printing modes.
		/// </value>
		[NotNull]
        public ObservableCollection<LantavoSecurePrintingMode> AllowedSecurePrintingModes { get; private set; }

		/// <summary>
		/// 	Initializes a new instance of the <see cref="LantavoUserAccountingController" /> class.
		/// </summary>
		/// <param name="communicationContext">The associated communication context.</param>
		/// <param name="changesManager">Changes Manager the controller is associated to.</param>
		/// <param name="connectionController">Connection controller the controller is associated to.</param>
		/// <param name="settingController">Setting controller.</param>
		/// <param name="providers">The providers associated with this controller.</param>
		/// <exception cref="System.ArgumentNullException">communicationContext, changesManager, settingController, providers</exception>
		public LantavoUserAccountingController(ILantavoCommunicationContext communicationContext, ILantavoChangesManager changesManager, ILantavoConnectionController connectionController, ILantavoSettingController settingController, ILantavoProviders providers)
			: base(communicationContext, changesManager, connectionController)
		{
			if (providers == null)
			{
				throw new ArgumentNullException(nameof(providers));
			}
			if (settingController == null)
			{
				throw new ArgumentNullException(LantavoNewToolsPortable.GetMemberName(() => settingController));
			}

		    AllowedSecurePrintingModes = new ObservableCollection<LantavoSecurePrintingMode>();

			_settingController = settingController;
            _settingController.KeyCodeData.PropertyChanged += KeyCodeData_PropertyChanged;

			_isAnonymousUsageAllowedByServer = false;
			_isAnonymousUsageAllowedByClient = true;
			_enforceSecuredPrint = false;
			// With the server flag starting at false, anonymous usage starts disallowed. It only
			// becomes allowed once a server setting arrives that permits it.
			_isAnonymousUsageAllowed = _isAnonymousUsageAllowedByServer && _isAnonymousUsageAllowedByClient && !_enforceSecuredPrint;

			_allUsers = new ObservableCollection<LantavoUser>();
			_visibleUsers = new ObservableCollection<LantavoUser>();
			_activeUsers = new ObservableCollection<LantavoUser>();
			_availableRoles = new ObservableCollection<LantavoRole>();
			_activeRoles = new ObservableCollection<LantavoRole>();
			_availableFeatures = new ObservableCollection<LantavoFeature>();
			_accountingFields = new ObservableCollection<LantavoAccountingFieldContainer>();

            _executorUpdateUsersRolesAndFeatures = new LantavoTaskExecutionHelper("UserAccountingController-UpdateUsersRolesAndFeatures")
                .SetWorker(UpdateUsersRolesAndFeaturesViaExecutionHelperAsync);
            _executorUpdateSessionSalts = new LantavoTaskExecutionHelper("UserAccountingController-UpdateSessionSalts")
                .SetWorker(UpdateSessionSaltsViaExecutionHelperAsync);

		    // The handler is attached before the first mode calculation. Later changes to
		    // EnforceSecuredPrint or Authentication then keep the allowed printing modes in step.
		    PropertyChanged += This_PropertyChanged;
			UpdateAllowedSecurePrintingModes();

			// This controller registers itself as the validation and user accounting provider for
			// the shared providers.
			providers.AccountingValidationProvider = this;
			providers.SecurePrintingValidationProvider = this;
			providers.UserAccountingProvider = this;

			// register the executors for the server side changes they handle
			var changes = new ChangeDictionary();
			// Server change notifications of these kinds rerun the matching executor.
			changes.Add(LantavoChanges.UserAccounting, _executorUpdateUsersRolesAndFeatures);
			changes.Add(LantavoChanges.SessionSalts, _executorUpdateSessionSalts);
            FinalizeConstructor(null, changes, new LantavoTaskExecutionHelper[0]);
		}

		/// <summary>
		/// 	Occurs when available features have been updated.
		/// </summary>
		public event EventHandler<EventArgs> AvailableFeaturesUpdatedSuccessfully;

		/// <summary>
		/// 	Called when <see cref="AvailableFeaturesUpdatedSuccessfully" /> is raised.
		/// </summary>
		private void OnAvailableFeaturesUpdatedSuccessfully()
		{
			AvailableFeaturesUpdatedSuccessfully.Raise(this, EventArgs.Empty);
		}

		/// <summary>
		/// 	Occurs when available roles have been updated.
		/// </summary>
		public event EventHandler<EventArgs> AvailableRolesUpdatedSuccessfully;

		/// <summary>
		/// 	Called when <see cref="AvailableRolesUpdatedSuccessfully" /> is raised.
		/// </summary>
		private void OnAvailableRolesUpdatedSuccessfully()
		{
			AvailableRolesUpdatedSuccessfully.Raise(this, EventArgs.Empty);
		}

		/// <summary>
		/// 	Occurs when users have been updated.
		/// </summary>
		public event EventHandler<EventArgs> UsersUpdatedSuccessfully;

		/// <summary>
		/// 	Called when <see cref="UsersUpdatedSuccessfully" /> is raised.
		/// </summary>
		private void OnUsersUpdatedSuccessfully()
		{
			UsersUpdatedSuccessfully.Raise(this, EventArgs.Empty);
		}

		/// <summary>
		/// 	Occurs when all users have been updated.
		/// </summary>
		public event EventHandler<EventArgs> AllUsersUpdatedSuccessfully;

		/// <summary>
		/// 	Called when <see cref="AllUsersUpdatedSuccessfully" /> is raised.
		/// </summary>
		private void OnAllUsersUpdatedSuccessfully()
		{
			AllUsersUpdatedSuccessfully.Raise(this, EventArgs.Empty);
		}

		/// <summary>
		/// 	Occurs when visible users have been updated.
		/// </summary>
		public event EventHandler<EventArgs> VisibleUsersUpdatedSuccessfully;

		/// <summary>
		/// 	Called when <see cref="VisibleUsersUpdatedSuccessfully" /> is raised.
		/// </summary>
		private void OnVisibleUsersUpdatedSuccessfully()
		{
			VisibleUsersUpdatedSuccessfully.Raise(this, EventArgs.Empty);
		}

		/// <summary>
		/// 	Occurs when active users have been updated.
		/// </summary>
		public event EventHandler<EventArgs> ActiveUsersUpdatedSuccessfully;

		/// <summary>
		/// 	Called when <see cref="ActiveUsersUpdatedSuccessfully" /> is raised.
		/// </summary>
		private void OnActiveUsersUpdatedSuccessfully()
		{
			ActiveUsersUpdatedSuccessfully.Raise(this, EventArgs.Empty);
		}

		/// <summary>
		/// 	Occurs when accounting fields have been updated.
		/// </summary>
		public event EventHandler<EventArgs> AccountingFieldsUpdatedSuccessfully;

		/// <summary>
		/// 	Called when <see cref="AccountingFieldsUpdatedSuccessfully" /> is raised.
		/// </summary>
		private void OnAccountingFieldsUpdatedSuccessfully()
		{
			AccountingFieldsUpdatedSuccessfully.Raise(this, EventArgs.Empty);
		}

		/// <summary>
		///		Occurs when user authentication is required (but anonymous usage is not allowed).
		/// </summary>
		public event EventHandler<EventArgs> UserAuthenticationRequired;

		/// <summary>
		/// 	Called when <see cref="UserAuthenticationRequired" /> is raised.
		/// </summary>
		private void OnUserAuthenticationRequired()
		{
			UserAuthenticationRequired.Raise(this, EventArgs.Empty);
		}

		private void KeyCodeData_PropertyChanged(object sender, PropertyChangedEventArgs e)
		{
		    try
		    {
				// A change of the license key code forces the current user to disconnect and
				// authenticate again. Exceptions are traced so they cannot propagate into the
				// raiser of the event.
				if (e?.PropertyName == LantavoKeyCodeData.KeyCodePropertyName)
				{
				    LantavoTracer.TraceInfo("Disconnecting user due to license change");
				    DisconnectCurrentUser();
				}
			}
		    catch (Exception ex)
		    {
		        ex.TraceException();
		    }
		}

		/// <summary>
		/// 	Handles the PropertyChanged event of this object.
		/// </summary>
		/// <param name="sender">The source of the event.</param>
		/// <param name="e">The <see cref="System.ComponentModel.PropertyChangedEventArgs" /> instance containing the event data.</param>
		private void This_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
		{
		    try
		    {
				if (e.PropertyName == EnforceSecuredPrintPropertyName)
				{
					UpdateAllowedSecurePrintingModes();
					UpdateAnonymousUsageAllowance(_isAnonymousUsageAllowedByServer, byServer: true);
				}
				else if (e.PropertyName == AuthenticationPropertyName)
				{
					UpdateAllowedSecurePrintingModes();
				}
			}
		    catch (Exception ex)
		    {
		        ex.TraceException();
		    }
		}

		/// <summary>
		///		Updates the allowed secure printing modes.
		/// </summary>
		private void UpdateAllowedSecurePrintingModes()
		{
		    // AccountInfoAndId is always allowed. AccountInfo is allowed only while secured print
		    // is not enforced. AdditionalData is allowed only while a named user is authenticated,
		    // so an anonymous authentication without a User does not count. Each mode is added
		    // only when absent, so the collection never holds duplicates.
		    if (!AllowedSecurePrintingModes.Contains(LantavoSecurePrintingMode.AccountInfoAndId))
                AllowedSecurePrintingModes.Add(LantavoSecurePrintingMode.AccountInfoAndId);

            if (_enforceSecuredPrint)
                AllowedSecurePrintingModes.Remove(LantavoSecurePrintingMode.AccountInfo);
            else if (!AllowedSecurePrintingModes.Contains(LantavoSecurePrintingMode.AccountInfo))
                AllowedSecurePrintingModes.Add(LantavoSecurePrintingMode.AccountInfo);

			if (Authentication == null || Authentication.User == null)
                AllowedSecurePrintingModes.Remove(LantavoSecurePrintingMode.AdditionalData);
			else if (!AllowedSecurePrintingModes.Contains(LantavoSecurePrintingMode.AdditionalData))
                AllowedSecurePrintingModes.Add(LantavoSecurePrintingMode.AdditionalData);
		}

		/// <summary>
		/// 	Updates the anonymous usage allowance.
		/// </summary>
		/// <param name="value">if set to <c>true</c> [value].</param>
		/// <param name="byServer">if set to <c>true</c> [by server].</param>
		private void UpdateAnonymousUsageAllowance(Boolean value, Boolean byServer)
		{
			// Null means nothing changed. True means the server-side flag changed, and false means
			// the client-side flag changed. The value picks which property name gets notified.
			Boolean? changedByServer = null;
			if (byServer)
			{
				if (_isAnonymousUsageAllowedByServer != value)
				{
					_isAnonymousUsageAllowedByServer = value;
					changedByServer = true;
				}
			}
			else
			{
				if (_isAnonymousUsageAllowedByClient != value)
				{
					_isAnonymousUsageAllowedByClient = value;
					changedByServer = false;
				}
			}

			// The combined flag needs all three conditions: server allows, client allows, and
			// secured print is not enforced. For example, server true, client true and enforce
			// false gives true, while server true, client true and enforce true gives false.
			// It is recomputed on every call, so a change of EnforceSecuredPrint alone counts too.
			// PropertyChanged for the combined flag is raised only when the result actually
			// flips.
			value = _isAnonymousUsageAllowedByServer && _isAnonymousUsageAllowedByClient && !_enforceSecuredPrint;
			if (_isAnonymousUsageAllowed != value)
			{
				_isAnonymousUsageAllowed = value;
				OnPropertyChanged(IsAnonymousUsageAllowedPropertyName);
			}
			if (changedByServer != null)
			{
				// Change notification is raised only for the side whose stored flag changed.
				OnPropertyChanged(changedByServer.Value ? IsAnonymousUsageAllowedByServerPropertyName : IsAnonymousUsageAllowedByClientPropertyName);
			}
		}

        /// <summary>
        ///     Updates the session salts in accordance with the executor's way.
        /// </summary>
        /// <returns>A task being executed.</returns>
        private async Task UpdateSessionSaltsViaExecutionHelperAsync()
        {
            try
            {
                // begin async operation first, then switch to the dispatcher thread, otherwise a deadlock may occur (while calling sync methods from the server side context)
                var sessionSaltsTask = ConnectionController.IsLoggedOn ? GetSessionSaltsAsync() : null;

				// update salts
                var sessionSalts = sessionSaltsTask != null ? await sessionSaltsTask : null;
                // A null result from a failed or skipped request becomes an empty list, so the
                // "actual" salt reads as null afterwards.
                if (sessionSalts == null)
	                sessionSalts = new List<byte[]>();

                lock (_sessionSaltLock)
                {
                    // A new list is built and swapped in under the lock. Readers of SessionSalts
                    // therefore keep a list that is never modified in place afterwards.
                    _sessionSalts = new List<byte[]>(sessionSalts);
                }

                OnSessionSaltChanged();
            }
            catch (Exception ex)
            {
        		ex.TraceException();
            }
        }

		/// <summary>
		/// 	Updates the list of users and roles via executor in their own semantic.
		/// </summary>
		/// <returns>A task being executed.</returns>
        private async Task UpdateUsersRolesAndFeaturesViaExecutionHelperAsync()
        {
            try
            {
                // begin async operation first, then switch to the dispatcher thread, otherwise a deadlock may occur (while calling sync methods from the server side context)
                var latestUsersRolesAndFeaturesTask = ConnectionController.IsLoggedOn ? GetAvailableUsersRolesAndFeaturesAsync() : null;
                var latestAccountingFieldsTask = ConnectionController.IsLoggedOn ? GetAccountingFieldsAsync() : null;

                //==========================
                var latestUsersRolesAndFeatures = latestUsersRolesAndFeaturesTask != null ? await latestUsersRolesAndFeaturesTask : null;
                // Empty arrays stand in for a missing result. Merging them clears the features,
                // roles and users collections rather than leaving stale entries.
                latestUsersRolesAndFeatures = latestUsersRolesAndFeatures ?? new Tuple<IEnumerable<LantavoUser>, IEnumerable<LantavoRole>, IEnumerable<LantavoFeature>>(new LantavoUser[0], new LantavoRole[0], new LantavoFeature[0]);
                //==========================
                var userPartResult = await LantavoDispatcherHelper.RunNormalPriorityAsync(() =>
                {
                    var result = new LantavoUserAccountingUserPartControllerDispatcherHelperResult();

                    result.AvailableFeaturesUpdated = AvailableFeatures
                        .UpdateFrom(latestUsersRolesAndFeatures.Item3,
                            LantavoFeature.IdComparer,
                            (entry, otherEntry) =>
                            {
                                // Note that since this comparer takes two entries from two different collections, we know that actual entries must differ,
                                // thus, we can use entry-specific behaviour to update its values.
                                var isUpdated = !entry.ContentEquals(otherEntry);
                                if (isUpdated)
                                {
                                    entry.CopyContentFrom(otherEntry);
                                }
                                return isUpdated;
                            });

                    result.AvailableRolesUpdated = AvailableRoles
                        .UpdateFrom(latestUsersRolesAndFeatures.Item2,
                            LantavoRole.IdComparer,
                            (entry, otherEntry) =>
                            {
                                // Note that since this comparer takes two entries from two different collections, we know that actual entries must differ,
                                // thus, we can use entry-specific behaviour to update its values.
                                var isUpdated = !entry.ContentEquals(otherEntry, considerFeatureIds: false);
                                // ReSharper disable AssignNullToNotNullAttribute
                                entry.CopyContentFrom(otherEntry, considerFeatureIds: false);
                                // ReSharper restore AssignNullToNotNullAttribute
                                return isUpdated;
                            });

                    // After merging, every role is relinked to the feature instances held in
                    // AvailableFeatures. This keeps references pointing at the live objects rather
                    // than at the ones just received from the server.
                    foreach (var availableRole in AvailableRoles)
                    {
                        availableRole.UpdateFeatureReferences(AvailableFeatures);
                    }

                    // Active roles are those neither deleted nor inactive. They are matched by Id
                    // when updating the existing collection.
                    var activeRoles = AvailableRoles.Where(x => !x.IsDeleted && x.IsActive);
                    // ReSharper disable PossibleMultipleEnumeration
                    ActiveRoles.UpdateCollectionFrom(activeRoles, LantavoTransformationComparer.Create<ILantavoAccountingItem, Int64>(item => item.Id));
                    // ReSharper restore PossibleMultipleEnumeration

                    // ReSharper disable AccessToModifiedClosure
                    result.AllUsersUpdated = AllUsers
                        .UpdateFrom(latestUsersRolesAndFeatures.Item1,
                            LantavoPasswordAccountingBase.IdComparer,
                            (entry, otherEntry) =>
                            {
                                // Note that since this comparer takes two entries from two different collections, we know that actual entries must differ,
                                // thus, we can use entry-specific behaviour to update its values.
                                var isUpdated = !entry.ContentEquals(otherEntry, considerPassword: false, considerRoleIds: false);
                                if (isUpdated)
                                {
                                    entry.CopyContentFrom(otherEntry, considerPassword: false, considerRoleIds: false);
                                }
                                return isUpdated;
                            });

                    // Users are relinked to the current AvailableRoles instances, for the same
                    // reason as the role-to-feature relinking above.
                    foreach (LantavoUser user in AllUsers)
                    {
                        user.UpdateRoleReferences(AvailableRoles);
                    }

                    // Visible users here are all users not flagged as deleted. Active users are
                    // the subset of those that are also active, so ActiveUsers is always contained
                    // in VisibleUsers.
                    var visibleUsers = AllUsers.Where(x => !x.IsDeleted);
                    // ReSharper disable PossibleMultipleEnumeration
                    result.VisibleUsersUpdated = VisibleUsers.UpdateCollectionFrom(visibleUsers, LantavoPasswordAccountingBase.IdComparer);
                    // ReSharper restore PossibleMultipleEnumeration
                    var activeUsers = visibleUsers.Where(x => x.IsActive);
                    result.ActiveUsersUpdated = ActiveUsers.UpdateCollectionFrom(activeUsers, LantavoPasswordAccountingBase.IdComparer);
                    // ReSharper restore AccessToModifiedClosure

                    return result;
                });

                // Event order is features, then roles, then the user lists.
                // UsersUpdatedSuccessfully is raised once at the end if any of the three user
                // lists changed.
                if (userPartResult.AvailableFeaturesUpdated)
                {
                    OnAvailableFeaturesUpdatedSuccessfully();
                }
                if (userPartResult.AvailableRolesUpdated)
                {
                    OnAvailableRolesUpdatedSuccessfully();
                }
                var fireUsersUpdated = false;
                if (userPartResult.AllUsersUpdated)
                {
                    OnAllUsersUpdatedSuccessfully();
                    fireUsersUpdated = true;
                }
                if (userPartResult.VisibleUsersUpdated)
                {
                    OnVisibleUsersUpdatedSuccessfully();
                    fireUsersUpdated = true;
                }
                if (userPartResult.ActiveUsersUpdated)
                {
                    OnActiveUsersUpdatedSuccessfully();
                    fireUsersUpdated = true;
                }
                if (fireUsersUpdated)
                {
                    OnUsersUpdatedSuccessfully();
                }
                //==========================
                var latestAccountingFields = latestAccountingFieldsTask != null ? await latestAccountingFieldsTask : null;
                latestAccountingFields = latestAccountingFields ?? new List<LantavoAccountingFieldContainer>();
                //==========================
                var accountingPartResult = await LantavoDispatcherHelper.RunNormalPriorityAsync(() =>
                {
                    var result = new LantavoUserAccountingAccountingPartControllerDispatcherResult();

                    // remove all items with id not present in the new collections
                    foreach (var field in AccountingFields.Where(x => !latestAccountingFields.Any(y => y.TagId == x.TagId)).ToList())
                    {
                        AccountingFields.Remove(field);
                        result.AccountingFieldsUpdated = true;
                    }
                    // merge all new fields
                    foreach (var accountingField in latestAccountingFields)
                    {
                        var field = AccountingFields.FirstOrDefault(x => x.TagId == accountingField.TagId);
                        // A new TagId adds the received container itself. An existing TagId keeps
                        // the current instance and merges the new content into it.
                        if (field == null)
                        {
                            AccountingFields.Add(accountingField);
                            result.AccountingFieldsUpdated = true;
                        }
                        else
                        {
                            var mergeResult = field.Merge(accountingField);
                            result.ContainerResults.Add(new Tuple<LantavoAccountingFieldContainer, LantavoAccountingFieldContainerMergeResult>(field, mergeResult));
                            result.AccountingFieldsUpdated = result.AccountingFieldsUpdated || mergeResult.ContainerUpdated;
                        }
                    }

                    return result;
                });

                // Per-container item events are raised outside the dispatcher, after the merge has
                // finished.
                foreach (var containerResult in accountingPartResult.ContainerResults)
                {
                    if (containerResult.Item2.ItemsUpdated)
                    {
                        containerResult.Item1.FireItemsUpdatedSuccessfully();
                    }
                    if (containerResult.Item2.ActiveItemsUpdated)
                    {
                        containerResult.Item1.FireActiveItemsUpdatedSuccessfully();
                    }
                }
                if (accountingPartResult.AccountingFieldsUpdated)
                {
                    OnAccountingFieldsUpdatedSuccessfully();
                }

                // check if status quo is still valid
                if (!ConnectionController.IsLoggedOn)
                {
                    Authentication = null;
                }
                else if (Authentication != null && Authentication.User != null && !ActiveUsers.Any(x => x.Id == Authentication.User.Id))
                {
                    Authentication = null;
                }
                //==========================
                var settingResult = ConnectionController.IsLoggedOn ?
                    await CommunicationContext.ExecuteAsync(service => service.ServiceGetUserAccountingSetting(), "service.ServiceGetUserAccountingSetting()", "UpdateUsersRolesAndFeaturesViaExecutionHelperAsync")
                    : null;
                //==========================
                if (settingResult != null)
                {
                    // Each setting is applied only when the server sends a value, so missing
                    // values keep the previous state.
                    if (settingResult.ClearAccountingAfterSubmitPrint.HasValue)
                    {
                        ClearAccountingAfterSubmitPrint = settingResult.ClearAccountingAfterSubmitPrint.Value;
                    }
                    if (settingResult.ClearAccountingAfterSubmitCopy.HasValue)
                    {
                        ClearAccountingAfterSubmitCopy = settingResult.ClearAccountingAfterSubmitCopy.Value;
                    }
                    if (settingResult.ClearAccountingAfterSubmitScan.HasValue)
                    {
                        ClearAccountingAfterSubmitScan = settingResult.ClearAccountingAfterSubmitScan.Value;
                    }

                    // This is applied before the anonymous flag below. The setter's change handler
                    // then updates the printing modes before authentication is triggered.
                    if (settingResult.EnforceSecuredPrint.HasValue)
                    {
                        EnforceSecuredPrint = settingResult.EnforceSecuredPrint.Value;
                    }

                    if (settingResult.IsAnonymousUsageAllowed.HasValue)
                    {
                        // regularly we should check whether authentication is null but user is anonymous, now we simply force that state to occur
                        if (!settingResult.IsAnonymousUsageAllowed.Value && Authentication != null && Authentication.User == null)
                        {
                            Authentication = null;
                        }
                        // The anonymous authentication is cleared before the server flag is
                        // updated. This keeps TriggerAuthentication below from seeing a stale
                        // anonymous state.
                        IsAnonymousUsageAllowedByServer = settingResult.IsAnonymousUsageAllowed.Value;

                        // if we don't have an authentication, but can authenticate, do so (in any case: trigger authentication)
                        if (Authentication == null)
                        {
                            // This runs only when the server sent an anonymous setting and no
                            // authentication remains. It either logs in anonymously or raises
                            // UserAuthenticationRequired.
                            TriggerAuthentication();
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                ex.TraceException();
            }

        }

		/// <summary>
		/// 	Gets the available users roles and features by requesting appropriate informations from the database.
		/// 	This method is designed to be execute by <see cref="_executorUpdateUsersRolesAndFeatures"/>.
		/// </summary>
		/// <returns>
		/// 	A task being executed.
		/// </returns>
		private Task<System.Tuple<IEnumerable<LantavoUser>, IEnumerable<LantavoRole>, IEnumerable<LantavoFeature>>> GetAvailableUsersRolesAndFeaturesAsync()
		{
			try
			{
				// A synchronous exception while starting the request is traced. The method then
				// returns a completed task with a null result, which callers treat as an empty
				// set.
				return CommunicationContext.ExecuteAsync(service => service.ServiceGetAllUsersRolesAndFeatures(), "service.ServiceGetAllUsersRolesAndFeatures()", "GetAvailableUsersRolesAndFeaturesAsync");
			}
			catch (Exception ex)
			{
				ex.TraceException();
				return LantavoTaskExtensions.CreateCompletedTask<Tuple<IEnumerable<LantavoUser>, IEnumerable<LantavoRole>, IEnumerable<LantavoFeature>>>(null);
			}
		}

		/// <summary>
		/// 	Gets the account accounting fields by requesting appropriate information from the database.
		/// </summary>
		/// <returns>
		/// 	A task being executed.
		/// </returns>
		private Task<IEnumerable<LantavoAccountingFieldContainer>> GetAccountingFieldsAsync()
		{
			try
			{
				return CommunicationContext.ExecuteAsync(service => service.ServiceGetAllAccountingFields(), "service.ServiceGetAllAccountingFields()", "GetAccountingFieldsAsync");
			}
			catch (Exception ex)
			{
				ex.TraceException();
				return LantavoTaskExtensions.CreateCompletedTask<IEnumerable<LantavoAccountingFieldContainer>>(null);
			}
		}

		/// <summary>
		/// 	Gets the session salts.
		/// 	This method is called by <see cref="UpdateSessionSaltsViaExecutionHelperAsync"/>.
		/// </summary>
		/// <returns>A task being executed.</returns>
		private Task<IEnumerable<byte[]>> GetSessionSaltsAsync()
		{
			try
			{
				return CommunicationContext.ExecuteAsync(service => service.ServiceGetSessionSalts(), "service.ServiceGetSessionSalts()", "GetSessionSaltsAsync");
			}
			catch (Exception ex)
			{
				ex.TraceException();
				return LantavoTaskExtensions.CreateCompletedTask<IEnumerable<byte[]>>(null);
			}
		}

		/// <summary>
		/// 	Performs an authentication at the server side using the provided credentials.
		/// 	Made private to avoid outside access to it. It is just called by trigger routines.
		/// </summary>
		private void TriggerAuthentication()
		{
			// This uses the combined flag, so anonymous login also requires that secured print is
			// not enforced.
			if (IsAnonymousUsageAllowed)
			{
				DoAnonymousLogin();
			}
			else
			{
				OnUserAuthenticationRequired();
			}
		}

		/// <summary>
		/// 	Triggers anonymous login (no other user needed, but also no additional user role).
		/// </summary>
		private void DoAnonymousLogin()
		{
			// An empty credential is sent to the server as the anonymous login. The resulting
			// container has no User when the login succeeds as anonymous.
			var anonymousCredential = new LantavoCredential(); // represents an anonymous credential object
			AuthenticateUser(anonymousCredential);
		}

		/// <summary>
		///		Resets the state of this controller. This may be useful when user authentication settings
		///		changed and disconnection can't be performed anymore (cause user may not have permission
		///		to disconnect in new state).
		/// </summary>
		public void Reset()
		{
			// Only the local authentication is cleared. No disconnect is sent to the server.
			Authentication = null;
		}

		/// <summary>
		/// 	Saves or deletes the specified users.
		/// </summary>
		/// <param name="itemsToBeSaved">The items to be saved.</param>
		/// <param name="itemsToBeDeleted">The items to be deleted.</param>
		/// <param name="asynchronously">Flag whether to execute the server request as async (asynchronous) context or not</param>
		public void SaveOrDeleteUsers(IEnumerable<LantavoUser> itemsToBeSaved, IEnumerable<LantavoUser> itemsToBeDeleted, bool asynchronously)
		{
			var items = new List<LantavoUser>(); // represents the items that actually have to be commited to the database
			if (itemsToBeSaved != null && itemsToBeSaved.Any())
			{
				// Null entries are dropped. The filtered copy also means later changes to the
				// caller's sequence do not affect the request.
				var copiedSaveList = itemsToBeSaved.Where(x => x != null).ToList();
				items.AddRange(copiedSaveList);
			}
			if (itemsToBeDeleted != null && itemsToBeDeleted.Any())
			{
				// An item whose Id is also in the save list is saved, not deleted. The save
				// request takes precedence over deletion.
				var idsNotToBeDeleted = items.Select(x => x.Id).ToList();
				var copiedDeletionList = itemsToBeDeleted.Where(x => x != null && !idsNotToBeDeleted.Contains(x.Id)).ToList();
				foreach (var item in copiedDeletionList)
				{
					// Deletion is a flag sent in the same save request. The password is cleared,
					// so deleted users are sent without one.
					item.IsDeleted = true;
					item.Password = null;
				}
				items.AddRange(copiedDeletionList);
			}
			// if we have requested any work, then commit data to the database
			if (items.Any())
			{
				try
				{
					CommunicationContext.Execute(service => service.ServiceSaveUsers(items, asynchronously), "service.ServiceSaveUsers(items, asynchronously)", "SaveOrDeleteUsers");
				}
				catch (Exception ex)
				{
					ex.TraceException();
				}
			}
		}

		/// <summary>
		/// 	Saves or deletes the specified roles.
		/// </summary>
		/// <param name="itemsToBeSaved">The items to be saved.</param>
		/// <param name="itemsToBeDeleted">The items to be deleted.</param>
		/// <param name="asynchronously">Flag whether to execute the server request as async (asynchronous) context or not</param>
		public void SaveOrDeleteRoles(IEnumerable<LantavoRole> itemsToBeSaved, IEnumerable<LantavoRole> itemsToBeDeleted, bool asynchronously)
		{
			var items = new List<LantavoRole>(); // represents the items that actually have to be commited to the database
			if (itemsToBeSaved != null && itemsToBeSaved.Any())
			{
				var copiedSaveList = itemsToBeSaved.Where(x => x != null).ToList();
				if (itemsToBeDeleted != null)
				{
					// Here the passed in role instances are maybe not set with their proper Ids,
					// so they take the Id of a role to be deleted that has the same display name.
					foreach (var item in copiedSaveList)
					{
						// A saved role takes the Id of a deleted role with an equal DisplayName.
						// The Id check below then keeps that deleted role out of the deletion
						// list, so the old record is reused rather than deleted.
						var deletedItem = itemsToBeDeleted.FirstOrDefault(x => x.DisplayName == item.DisplayName);
						if (deletedItem != null)
						{
							item.Id = deletedItem.Id;
						}
					}
				}
				items.AddRange(copiedSaveList);
			}
			if (itemsToBeDeleted != null && itemsToBeDeleted.Any())
			{
				var idsNotToBeDeleted = items.Select(x => x.Id).ToList();
				var copiedDeletionList = itemsToBeDeleted.Where(x => x != null && !idsNotToBeDeleted.Contains(x.Id)).ToList();
				foreach (var item in copiedDeletionList)
				{
					item.IsDeleted = true;
				}
				items.AddRange(copiedDeletionList);
			}
			// if we have requested any work, then commit data to the database
			if (items.Any())
			{
				try
				{
					CommunicationContext.Execute(service => service.ServiceSaveRoles(items, asynchronously), "service.ServiceSaveRoles(items, asynchronously)", "SaveOrDeleteRoles");
				}
				catch (Exception ex)
				{
					ex.TraceException();
				}
			}
		}

		/// <summary>
		/// 	Performs an authentication at the server side using the provided credentials.
		/// </summary>
		/// <param name="credentials">The credentials.</param>
		/// <returns>The server side authentication result.</returns>
		[CanBeNull]
		public LantavoAuthenticationContainer AuthenticateUser(LantavoCredential credentials)
		{
			if (credentials == null)
			{
				throw new ArgumentNullException(LantavoNewToolsPortable.GetMemberName(() => credentials));
			}

			try
			{
				// Any exception leaves Authentication null. A failed call therefore also ends a
				// previous authentication.
				Authentication = CommunicationContext.Execute(service => service.ServiceAuthenticateUser(credentials), "service.ServiceAuthenticateUser(credentials)", "AuthenticateUser");
			}
			catch (Exception ex)
			{
				Authentication = null;
				ex.TraceException();
			}

			return Authentication;
		}

		/// <summary>
		/// 	Tries to authenticate a user with the provided credentials using <see cref="AuthenticateUser" />.
		/// </summary>
		/// <param name="credentials">The credentials.</param>
		/// <param name="isAnonymousUsageAllowed">Whether to allow anonymous usage (if authentication fails) or not. Leave <c>null</c> to automatically detect this behaviour.</param>
		/// <returns>
		/// 	Whether the authentication attempt succeeded or not.
		/// </returns>
		public Boolean TryAuthenticateUser(LantavoCredential credentials, Boolean? isAnonymousUsageAllowed = null)
		{
			var isAuthenticated = false;
			if (credentials != null)
			{
				var result = AuthenticateUser(credentials);
				// Success requires a named User. An anonymous result does not count here.
				if (result != null && result.User != null)
				{
					isAuthenticated = true;
					LantavoTracer.TraceInfo("Authentication succeeded. User: {0}.", result.User.DisplayName);
				}
			}

			if (!isAuthenticated)
			{
				// Anonymous success involves no server call and leaves Authentication unchanged.
				// An explicit parameter overrides the controller's combined flag.
				if (isAnonymousUsageAllowed ?? IsAnonymousUsageAllowed)
				{
					isAuthenticated = true;
					LantavoTracer.TraceInfo("Authentication succeeded anonymously.");
				}
			}

			if (!isAuthenticated)
			{
				LantavoTracer.TraceInfo("Authentication failed. Credentials: {0}.", credentials == null ? "null" : credentials.Identifier);
			}

			return isAuthenticated;
		}

		/// <summary>
		/// 	Disconnects the current user from the system.
		/// 	This method can be used fro example when user login/password has changed, then old "session" has to be closed
		/// 	and user gets a new session through authentication using the new data (as successful authentication closes previous
		/// 	sessions and opens new ones).
		/// </summary>
		public void DisconnectCurrentUser()
		{
			// Nothing happens before initialization or without an authentication. Otherwise the
			// server session is closed, local state cleared, and a new authentication is triggered
			// right away.
			if (IsInitialized && Authentication != null)
			{
				DisconnectUser(Authentication.AuthenticationToken);
				Authentication = null;
				TriggerAuthentication();
			}
		}

		/// <summary>
		/// 	Disconnects a user from with a specified authentication token.
		/// </summary>
		/// <param name="authenticationToken">The authentication token.</param>
		public void DisconnectUser(Guid authenticationToken)
		{
			try
			{
				CommunicationContext.Execute(service => service.ServiceDisconnectUser(authenticationToken), "service.ServiceDisconnectUser(authenticationToken)", "DisconnectUser");
			}
			catch (Exception ex)
			{
				ex.TraceException();
			}
		}

		/// <summary>
		/// 	Saves a role on the server including all its attributes.
		/// </summary>
		/// <param name="role">The role, may not be <c>null</c>.</param>
		public void SaveRole(LantavoRole role)
		{
			if (role == null)
			{
				throw new ArgumentNullException(LantavoNewToolsPortable.GetMemberName(() => role));
			}

			try
			{
				CommunicationContext.Execute(service => service.ServiceSaveRole(role), "service.ServiceSaveRole(role)", "SaveRole");
			}
			catch (Exception ex)
			{
				ex.TraceException();
			}
		}

		/// <summary>
		/// 	Deletes a role on the server including all its attributes.
		/// </summary>
		/// <param name="role">The role, may not be <c>null</c>.</param>
		public void DeleteRole(LantavoRole role)
		{
			if (role == null)
			{
				throw new ArgumentNullException(LantavoNewToolsPortable.GetMemberName(() => role));
			}

			try
			{
				CommunicationContext.Execute(service => service.ServiceDeleteRole(role), "service.ServiceDeleteRole(role)", "DeleteRole");
			}
			catch (Exception ex)
			{
				ex.TraceException();
			}
		}

		/// <summary>
		/// 	Sets the (common) user accounting settings applicaple to all user accounts.
		/// </summary>
		/// <param name="setting">The setting.</param>
		public void UpdateSetting(LantavoUserAccountingSetting setting)
		{
			if (setting == null)
			{
				throw new ArgumentNullException(LantavoNewToolsPortable.GetMemberName(() => setting));
			}

			try
			{
				CommunicationContext.Execute(service => service.ServiceUpdateAccountingSetting(setting), "service.ServiceUpdateAccountingSetting(setting)", "UpdateSetting");
			}
			catch (Exception ex)
			{
				ex.TraceException();
			}
		}

		/// <summary>
		/// 	Saves or deletes the specified accounting items.
		/// </summary>
		/// <param name="itemsToBeSaved">The items to be saved.</param>
		/// <param name="itemsToBeDeleted">The items to be deleted.</param>
		/// <param name="tagId">The associated accounting tag.</param>
		/// <param name="asynchronously">Flag whether to execute the server request as async (asynchronous) context or not</param>
		public void SaveOrDeleteAccountingItems(IEnumerable<LantavoAccountingItem> itemsToBeSaved, IEnumerable<LantavoAccountingItem> itemsToBeDeleted, Int32 tagId, bool asynchronously)
		{
			var items = new List<LantavoAccountingItem>(); // represents the items that actually have to be commited to the database
			if (itemsToBeSaved != null && itemsToBeSaved.Any())
			{
				var copiedSaveList = itemsToBeSaved.Where(x => x != null).ToList();
				items.AddRange(copiedSaveList);
			}
			if (itemsToBeDeleted != null && itemsToBeDeleted.Any())
			{
				var idsNotToBeDeleted = items.Select(x => x.Id).ToList();
				var copiedDeletionList = itemsToBeDeleted.Where(x => x != null && !idsNotToBeDeleted.Contains(x.Id)).ToList();
				foreach (var item in copiedDeletionList)
				{
					item.IsDeleted = true;
				}
				items.AddRange(copiedDeletionList);
			}
			// if we have requested any work, then commit data to the database
			if (items.Any())
			{
				try
				{
					CommunicationContext.Execute(service => service.ServiceSaveAccountingItems(items, tagId, asynchronously), "service.ServiceSaveAccountingItems(items, tagId, asynchronously)", "SaveOrDeleteAccountingItems");
				}
				catch (Exception ex)
				{
					ex.TraceException();
				}
			}
		}

		/// <summary>
		/// 	Performs an authentication at the server side using the provided credentials for accounting items.
		/// </summary>
		/// <param name="credentials">The credentials.</param>
		/// <returns>The server side authentication result.</returns>
		[CanBeNull]
		public LantavoAccountingItem AuthenticateAccountingItem(LantavoCredential credentials)
		{
			if (credentials == null)
			{
				throw new ArgumentNullException(LantavoNewToolsPortable.GetMemberName(() => credentials));
			}

			LantavoAccountingItem accountingItem;
			try
			{
				accountingItem = CommunicationContext.Execute(service => service.ServiceAuthenticateAccountingItem(credentials), "service.ServiceAuthenticateAccountingItem(credentials)", "AuthenticateAccountingItem");
			}
			catch (Exception ex)
			{
				accountingItem = null;
				ex.TraceException();
			}

			return accountingItem;
		}

		/// <summary>
		///		Validates whether the user have selected a valid accounting choice for this field.
		/// </summary>
		/// <param name="value">The selected value, may be null or empty.</param>
		/// <param name="tagId">The associated tag id.</param>
		/// <returns><code>True</code> whether value is valid choice, otherwise <code>false</code>.</returns>
        public bool AccountingValueValid(string value, int tagId)
	    {
			// An unknown tagId never validates.
			var field = AccountingFields.FirstOrDefault(x => x.TagId == tagId);
			if (field == null)
			{
                return false;
			}

	        switch (field.Restriction)
	        {
	            case LantavoAccountingFieldRestriction.NoRestriction:
	                return true;
                case LantavoAccountingFieldRestriction.Notempty:
	                // Null, empty and whitespace-only values are rejected.
	                return !string.IsNullOrWhiteSpace(value);
                case LantavoAccountingFieldRestriction.NotemptyAndNolist:
                case LantavoAccountingFieldRestriction.Nolist:
	                // A field with no items accepts any value, including null. Otherwise the value
	                // must equal an item's DisplayName exactly, case included.
	                return !field.Items.Any() || field.Items.FirstOrDefault(x => x.DisplayName == value) != null;
                default:
	                // Unknown restriction values are logged and rejected.
	                LantavoTracer.TraceError("Invalid accounting field restriction {0}", field.Restriction);
                    return false;
	        }
	    }

		/// <summary>
		/// 	The synchronization lock to access the session salts.
		/// </summary>
		private readonly Object _sessionSaltLock = new Object();

		/// <summary>
		/// 	The synchronization lock to access the session salts.
		/// </summary>
		public Object SessionSaltLock { get { return _sessionSaltLock; } }

		/// <summary>
		/// 	Gets the session salts.
		/// </summary>
		/// <value>
		/// 	The actual session salts.
		/// </value>
		public IEnumerable<byte[]> SessionSalts
		{
			get
			{
				lock (_sessionSaltLock)
				{
					// This returns the stored list reference, which is null until the first salt
					// update. Callers that need several consistent reads can hold SessionSaltLock
					// themselves.
					return _sessionSalts;
				}
			}
		}

		/// <summary>
		/// 	Occurs when session salts have changed.
		/// </summary>
		public event EventHandler<EventArgs> SessionSaltChanged;

		/// <summary>
		/// 	Called when <see cref="SessionSaltChanged" /> is raised.
		/// </summary>
		private void OnSessionSaltChanged()
		{
			SessionSaltChanged.Raise(this, EventArgs.Empty);
		}

		/// <summary>
		///		Finalizes the salt after job went without errors.
		/// </summary>
        public void FinalSalt()
        {
			// intentionally left blank
        }

		/// <summary>
		/// 	Returns the user related to the specified user identification.
		/// </summary>
		/// <param name="userId">The user identification.</param>
		/// <returns>The user with the specified user identification if existing; otherwise <code>null</code>.</returns>
		[CanBeNull]
        public LantavoUser GetUserById(Int32 userId)
        {
            // Only visible users are searched, so users flagged as deleted return null.
            return VisibleUsers.FirstOrDefault(x => x.Id == userId);
        }

		/// <summary>
		/// 	Gets all available accounting tags.
		/// </summary>
		/// <value>All available accounting tags.</value>
		[NotNull, ItemNotNull]
		public IEnumerable<LantavoAccountingTag> Tags 
		{
			get
			{
				// New tag objects are created on every enumeration, one per accounting field, in
				// field order.
				return AccountingFields.Select(x => new LantavoAccountingTag
				{
					Id = x.TagId,
					DisplayName = x.DisplayName
				});
			}
		}

		/// <summary>
		/// 	The most recent session salt or returns <code>null</code>.
		/// 	We make this method public to fulfil the requirements of <see cref="De.Lantavo.Common.ILantavoChangingSessionSalt" />, which is used by the
		///		<see cref="LantavoDocument.DocumentIdentification" /> class to obtain a proper salt.
		/// </summary>
		/// <returns>The actual used salt or <code>null</code>.</returns>
		[CanBeNull]
		public Byte[] GetActualSalt()
		{
			lock(_sessionSaltLock)
			{
				// The first entry is treated as the current salt. The result is null before the
				// first update and whenever the list is empty.
				return _sessionSalts != null ? _sessionSalts.FirstOrDefault() : null;
			}
		}

		/// <summary>
		/// 	The name of the <see cref="AllUsers"/> property.
		/// </summary>
		public static readonly string AllUsersPropertyName = LantavoNewToolsPortable.GetMemberName((LantavoUserAccountingController x) => x.AllUsers);

		/// <summary>
		/// 	The name of the <see cref="VisibleUsers"/> property.
		/// </summary>
		public static readonly string VisibleUsersPropertyName = LantavoNewToolsPortable.GetMemberName((LantavoUserAccountingController x) => x.VisibleUsers);

		/// <summary>
		/// 	The name of the <see cref="ActiveUsers"/> property.
		/// </summary>
		public static readonly string ActiveUsersPropertyName = LantavoNewToolsPortable.GetMemberName((LantavoUserAccountingController x) => x.ActiveUsers);

		/// <summary>
		/// 	The name of the <see cref="AvailableRoles"/> property.
		/// </summary>
		public static readonly string AvailableRolesPropertyName = LantavoNewToolsPortable.GetMemberName((LantavoUserAccountingController x) => x.AvailableRoles);

		/// <summary>
		/// 	The name of the <see cref="ActiveRoles"/> property.
		/// </summary>
		public static readonly string ActiveRolesPropertyName = LantavoNewToolsPortable.GetMemberName((LantavoUserAccountingController x) => x.ActiveRoles);

		/// <summary>
		/// 	The name of the <see cref="AvailableFeatures"/> property.
		/// </summary>
		public static readonly string AvailableFeaturesPropertyName = LantavoNewToolsPortable.GetMemberName((LantavoUserAccountingController x) => x.AvailableFeatures);

		/// <summary>
		/// 	The name of the <see cref="IsAnonymousUsageAllowed"/> property.
		/// </summary>
		public static readonly string IsAnonymousUsageAllowedPropertyName = LantavoNewToolsPortable.GetMemberName((LantavoUserAccountingController x) => x.IsAnonymousUsageAllowed);

		/// <summary>
		/// 	The name of the <see cref="IsAnonymousUsageAllowedByServer"/> property.
		/// </summary>
		public static readonly string IsAnonymousUsageAllowedByServerPropertyName = LantavoNewToolsPortable.GetMemberName((LantavoUserAccountingController x) => x.IsAnonymousUsageAllowedByServer);

		/// <summary>
		/// 	The name of the <see cref="IsAnonymousUsageAllowedByClient"/> property.
		/// </summary>
		public static readonly string IsAnonymousUsageAllowedByClientPropertyName = LantavoNewToolsPortable.GetMemberName((LantavoUserAccountingController x) => x.IsAnonymousUsageAllowedByClient);

		/// <summary>
		/// 	The name of the <see cref="EnforceSecuredPrint"/> property.
		/// </summary>
		public static readonly string EnforceSecuredPrintPropertyName = LantavoNewToolsPortable.GetMemberName((LantavoUserAccountingController x) => x.EnforceSecuredPrint);

		/// <summary>
		/// 	The name of the <see cref="ClearAccountingAfterSubmitPrint"/> property.
		/// </summary>
		public static readonly string ClearAccountingAfterSubmitPrintPropertyName = LantavoNewToolsPortable.GetMemberName((LantavoUserAccountingController x) => x.ClearAccountingAfterSubmitPrint);

		/// <summary>
		/// 	The name of the <see cref="ClearAccountingAfterSubmitCopy"/> property.
		/// </summary>
		public static readonly string ClearAccountingAfterSubmitCopyPropertyName = LantavoNewToolsPortable.GetMemberName((LantavoUserAccountingController x) => x.ClearAccountingAfterSubmitCopy);

		/// <summary>
		/// 	The name of the <see cref="ClearAccountingAfterSubmitScan"/> property.
		/// </summary>
		public static readonly string ClearAccountingAfterSubmitScanPropertyName = LantavoNewToolsPortable.GetMemberName((LantavoUserAccountingController x) => x.ClearAccountingAfterSubmitScan);

		/// <summary>
		/// 	The name of the <see cref="Authentication"/> property.
		/// </summary>
		public static readonly string AuthenticationPropertyName = LantavoNewToolsPortable.GetMemberName((LantavoUserAccountingController x) => x.Authentication);

		/// <summary>
		/// 	The name of the <see cref="AccountingFields"/> property.
		/// </summary>
		public static readonly string AccountingFieldsPropertyName = LantavoNewToolsPortable.GetMemberName((LantavoUserAccountingController x) => x.AccountingFields);

		/// <summary>
		/// 	The name of the <see cref="SessionSalts"/> property.
		/// </summary>
		public static readonly string SessionSaltsPropertyName = LantavoNewToolsPortable.GetMemberName((LantavoUserAccountingController x) => x.SessionSalts);

		/// <summary>
		/// 	Result of the accounting field part of the update that runs on the dispatcher.
		/// </summary>
		private class LantavoUserAccountingAccountingPartControllerDispatcherResult
		{
			public bool AccountingFieldsUpdated { get; set; }

			/// <summary>
			/// Each entry pairs a container with its merge result. The item events are raised from
			/// these entries after the dispatcher returns.
			/// </summary>
			public List<Tuple<LantavoAccountingFieldContainer, LantavoAccountingFieldContainerMergeResult>> ContainerResults { get; set; }

			public LantavoUserAccountingAccountingPartControllerDispatcherResult()
			{
				AccountingFieldsUpdated = false;
				ContainerResults = new List<Tuple<LantavoAccountingFieldContainer, LantavoAccountingFieldContainerMergeResult>>();
			}
		}

		/// <summary>
		/// 	Result of the user, role and feature part of the update that runs on the dispatcher.
		/// </summary>
		private class LantavoUserAccountingUserPartControllerDispatcherHelperResult
		{
			public bool AvailableFeaturesUpdated { get; set; }

			public bool AvailableRolesUpdated { get; set; }

			public bool AllUsersUpdated { get; set; }

			public bool VisibleUsersUpdated { get; set; }

			public bool ActiveUsersUpdated { get; set; }
		}
	}
}
