/*
 * Declares the user, role and accounting operations of the service contract, all request-reply.
 * One call returns users, roles and features together as a Tuple, so all three lists come from a
 * single server answer. The batch saves take a List and an asynchronously flag, and roles also
 * have single-item save and delete calls.
 */
using System;
using System.Collections.Generic;
using System.ServiceModel;
using De.Lantavo.Common.Model;

namespace De.Lantavo.Common
{
    /// <summary>
    /// Users, roles, features and accounting.
    /// </summary>
    public partial interface ILantavoService
    {
        [OperationContract]
        Tuple<IEnumerable<LantavoUser>, IEnumerable<LantavoRole>, IEnumerable<LantavoFeature>> ServiceGetAllUsersRolesAndFeatures();

        [OperationContract]
        IEnumerable<LantavoAccountingFieldContainer> ServiceGetAllAccountingFields();

        /// <summary>
        /// Each salt comes as a raw byte array.
        /// </summary>
        [OperationContract]
        IEnumerable<byte[]> ServiceGetSessionSalts();

        [OperationContract]
        LantavoUserAccountingSetting ServiceGetUserAccountingSetting();

        [OperationContract]
        void ServiceUpdateAccountingSetting(LantavoUserAccountingSetting setting);

        /// <summary>
        /// Saves the users; a user marked IsDeleted is deleted.
        /// </summary>
        [OperationContract]
        void ServiceSaveUsers(List<LantavoUser> users, bool asynchronously);

        [OperationContract]
        void ServiceSaveRoles(List<LantavoRole> roles, bool asynchronously);

        [OperationContract]
        void ServiceSaveRole(LantavoRole role);

        [OperationContract]
        void ServiceDeleteRole(LantavoRole role);

        /// <summary>
        /// tagId is a single int that applies to the whole batch of items.
        /// </summary>
        [OperationContract]
        void ServiceSaveAccountingItems(List<LantavoAccountingItem> items, int tagId, bool asynchronously);

        /// <summary>
        /// Null when the credential is refused; a credential without identifier asks for
        /// anonymous use.
        /// </summary>
        [OperationContract]
        LantavoAuthenticationContainer ServiceAuthenticateUser(LantavoCredential credential);

        /// <summary>
        /// Takes a Guid authenticationToken, the same type that ServiceSubmitJobItem takes.
        /// </summary>
        [OperationContract]
        void ServiceDisconnectUser(Guid authenticationToken);

        /// <summary>
        /// Takes the same LantavoCredential type as ServiceAuthenticateUser but returns a
        /// LantavoAccountingItem.
        /// </summary>
        [OperationContract]
        LantavoAccountingItem ServiceAuthenticateAccountingItem(LantavoCredential credential);
    }
}
