using System;
using System.Collections.Generic;
using System.ServiceModel;
using De.Lantavo.Common.Model;

namespace De.Lantavo.Common
{
    /// <summary>
    /// Mailboxes: their list, content, files put into them and transferred from them.
    /// </summary>
    public partial interface ILantavoService
    {
        [OperationContract]
        IEnumerable<LantavoMailboxInfo> ServiceGetMailboxes();

        [OperationContract]
        void ServiceAddUpdateMailboxes(IEnumerable<LantavoMailboxInfo> entries);

        /// <summary>
        /// The root object of the mailbox for a null parentPath, else the objects in the folder at
        /// parentPath; null for an unknown mailbox or folder.
        /// </summary>
        [OperationContract]
        IEnumerable<LantavoMailboxObject> ServiceGetMailboxObjects(int mailboxId, string parentPath);

        [OperationContract]
        void ServiceEmptyMailbox(int mailboxId);

        /// <summary>
        /// The server sends each file of the mailbox, as a MailboxTransfer interaction with
        /// requestId as its custom id.
        /// </summary>
        [OperationContract]
        void ServiceTransferMailbox(Guid requestId, int mailboxId);

        /// <summary>
        /// The server puts the file at path into the mailbox and calls back
        /// ServiceCallbackServerFileUploadFinished.
        /// </summary>
        [OperationContract]
        void ServiceCustomFilesToMailbox(Guid requestId, LantavoCustomUploadCategory requestedFileType, int mailboxId, string path);

        [OperationContract]
        void ServiceTestMailboxConnection(Guid mailboxHelperKey, int mailboxId);

        [OperationContract]
        void ServiceInvalidateLastValidState(int mailboxId);

        [OperationContract]
        void ServiceTestScanToFileDestinationPath(Guid mailboxKey, LantavoScanSetting scanSetting, string currentNamingSchema, int namingSchemaCounter);

        [OperationContract]
        void ServiceFinishMailboxAuthentication(Guid requestId, bool canceled);

        [OperationContract]
        void ServiceDispatchAuthorizationCode(Guid requestId, string code);

        [OperationContract]
        void ServiceDispatchAuthorizationCompleted(Guid requestId);
    }

    public partial interface ILantavoServiceCallback : ILantavoServiceCallbackMailbox
    {
        [OperationContract(IsOneWay = true)]
        new void ServiceCallbackServerFileUploadFinished(Guid requestId, bool success);
    }

    public interface ILantavoServiceCallbackMailbox
    {
        void ServiceCallbackServerFileUploadFinished(Guid requestId, bool success);
    }
}
