using System;
using System.ComponentModel;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using De.Lantavo.Common.Model;
using De.Lantavo.Common;

namespace De.Lantavo.Client.Common.Controllers
{
    /// <summary>
    /// Contract for users, roles, features and accounting fields. It also acts as the
    /// authentication provider and secure printing validation provider, so logging on and off goes
    /// through it.
    /// </summary>
    public interface ILantavoUserAccountingController : ILantavoAuthenticationProvider, INotifyPropertyChanged, ILantavoSecurePrintingValidationProvider
    {
        /// <summary>
        /// Every user, with no filter.
        /// </summary>
        ObservableCollection<LantavoUser> AllUsers
        {
            get;
        }

        /// <summary>
        /// Users that are not obsolete.
        /// </summary>
        ObservableCollection<LantavoUser> ActiveUsers
        {
            get;
        }

        /// <summary>
        /// Users that are not hidden.
        /// </summary>
        ObservableCollection<LantavoUser> VisibleUsers
        {
            get;
        }

        /// <summary>
        /// Roles that can be assigned.
        /// </summary>
        ObservableCollection<LantavoRole> AvailableRoles
        {
            get;
        }

        /// <summary>
        /// Roles that are not obsolete.
        /// </summary>
        ObservableCollection<LantavoRole> ActiveRoles
        {
            get;
        }

        /// <summary>
        /// Features that roles can grant.
        /// </summary>
        ObservableCollection<LantavoFeature> AvailableFeatures
        {
            get;
        }

        /// <summary>
        /// Accounting fields, grouped by container.
        /// </summary>
        ObservableCollection<LantavoAccountingFieldContainer> AccountingFields
        {
            get;
        }

        /// <summary>
        /// The combined answer on anonymous use; the server and client values below feed into it.
        /// </summary>
        bool IsAnonymousUsageAllowed
        {
            get;
        }

        /// <summary>
        /// When true, print jobs have to be secured.
        /// </summary>
        bool EnforceSecuredPrint
        {
            get;
        }

        /// <summary>
        /// Whether the server setting allows anonymous use; the client cannot change this value.
        /// </summary>
        bool IsAnonymousUsageAllowedByServer
        {
            get;
        }

        /// <summary>
        /// Whether this client allows anonymous use; the only one of these values the client can
        /// set.
        /// </summary>
        bool IsAnonymousUsageAllowedByClient
        {
            get;
            set;
        }

        /// <summary>
        /// When true, accounting values are cleared after a print is submitted.
        /// </summary>
        bool ClearAccountingAfterSubmitPrint
        {
            get;
        }

        /// <summary>
        /// When true, accounting values are cleared after a copy is submitted.
        /// </summary>
        bool ClearAccountingAfterSubmitCopy
        {
            get;
        }

        /// <summary>
        /// When true, accounting values are cleared after a scan is submitted.
        /// </summary>
        bool ClearAccountingAfterSubmitScan
        {
            get;
        }

        /// <summary>
        /// Occurs when all list entries were updated successfully.
        /// </summary>
        event EventHandler<EventArgs> AvailableFeaturesUpdatedSuccessfully;

        /// <summary>
        /// Occurs when all list entries were updated successfully.
        /// </summary>
        event EventHandler<EventArgs> AvailableRolesUpdatedSuccessfully;

        /// <summary>
        /// Occurs when all list entries were updated successfully.
        /// </summary>
        event EventHandler<EventArgs> UsersUpdatedSuccessfully;

        /// <summary>
        /// Occurs when all list entries were updated successfully.
        /// </summary>
        event EventHandler<EventArgs> AllUsersUpdatedSuccessfully;

        /// <summary>
        /// Occurs when all visible list entries were updated successfully.
        /// </summary>
        event EventHandler<EventArgs> VisibleUsersUpdatedSuccessfully;

        /// <summary>
        /// Occurs when all active list entries were updated successfully.
        /// </summary>
        event EventHandler<EventArgs> ActiveUsersUpdatedSuccessfully;

        /// <summary>
        /// Occurs when all list entries were updated successfully.
        /// </summary>
        event EventHandler<EventArgs> AccountingFieldsUpdatedSuccessfully;

        /// <summary>
        /// Occurs when a user authentication is required.
        /// </summary>
        event EventHandler<EventArgs> UserAuthenticationRequired;

        /// <summary>
        /// Saves the or delete users.
        /// </summary>
        /// <param name="itemsToBeSaved">The items to be saved.</param>
        /// <param name="itemsToBeDeleted">The items to be deleted.</param>
        /// <param name="asynchronously">if set to <c>true</c> [asynchronously].</param>
        void SaveOrDeleteUsers(IEnumerable<LantavoUser> itemsToBeSaved, IEnumerable<LantavoUser> itemsToBeDeleted, bool asynchronously);

        /// <summary>
        /// Authenticates the user with the specified credentials.
        /// </summary>
        /// <param name="credentials">The credentials.</param>
        /// <returns>The valid user.</returns>
        LantavoAuthenticationContainer AuthenticateUser(LantavoCredential credentials);

        /// <summary>
        /// Tries the authenticate user.
        /// </summary>
        /// <param name="credentials">The credentials.</param>
        /// <param name="isAnonymousUsageAllowed">Whether anonymous usage is allowed.</param>
        /// <returns><c>true</c> if the user could be authenticated, <c>false</c> otherwise.</returns>
        bool TryAuthenticateUser(LantavoCredential credentials, bool? isAnonymousUsageAllowed);

        /// <summary>
        /// Logs off the user who is logged on at the moment.
        /// </summary>
        void DisconnectCurrentUser();

        /// <summary>
        /// Logs off the user holding the given authentication token, which need not be the current
        /// user.
        /// </summary>
        void DisconnectUser(Guid authenticationToken);


        /// <summary>
        /// Saves or deletes roles.
        /// </summary>
        /// <param name="itemsToBeSaved">The items to be saved.</param>
        /// <param name="itemsToBeDeleted">The items to be deleted.</param>
        /// <param name="asynchronously">if set to <c>true</c> [asynchronously].</param>
        void SaveOrDeleteRoles(IEnumerable<LantavoRole> itemsToBeSaved, IEnumerable<LantavoRole> itemsToBeDeleted, bool asynchronously);


        /// <summary>
        /// Saves a single role.
        /// </summary>
        void SaveRole(LantavoRole role);

        /// <summary>
        /// Deletes a single role.
        /// </summary>
        void DeleteRole(LantavoRole role);

        /// <summary>
        /// Applies the given user accounting setting.
        /// </summary>
        void UpdateSetting(LantavoUserAccountingSetting setting);


        /// <summary>
        /// Saves or deletes accounting items.
        /// </summary>
        /// <param name="itemsToBeSaved">The items to be saved.</param>
        /// <param name="itemsToBeDeleted">The items to be deleted.</param>
        /// <param name="tagId">the tag id for selection of the items to get.</param>
        /// <param name="asynchronously">if set to <c>true</c> [asynchronously].</param>
        void SaveOrDeleteAccountingItems(IEnumerable<LantavoAccountingItem> itemsToBeSaved, IEnumerable<LantavoAccountingItem> itemsToBeDeleted, int tagId, bool asynchronously);

        /// <summary>
        /// Authenticates user with a accounting item.
        /// </summary>
        /// <param name="credentials">An instance of <see cref="LantavoCredential"/> providing the user credential for authentication.</param>
        /// <returns>A valid user item.</returns>
        LantavoAccountingItem AuthenticateAccountingItem(LantavoCredential credentials);
    }

    /// <summary>
    /// Provides a mailbox list filtered by a filter text.
    /// </summary>
    public interface ILantavoFilteredMailboxesProvider
    {
        /// <summary>
        /// Mailboxes that match MailboxFilter; changing the filter changes this collection.
        /// </summary>
        ObservableCollection<LantavoMailboxInfo> FilteredMailboxes
        {
            get;
        }

        /// <summary>
        /// Text used to filter the mailboxes.
        /// </summary>
        string MailboxFilter { get; set; }
    }
}
