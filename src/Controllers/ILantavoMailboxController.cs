using System;
using System.Collections.Generic;
using System.Linq;
using De.Lantavo.Common.Model;
using System.ComponentModel;
using System.Collections.ObjectModel;
using De.Lantavo.Common;
using De.Lantavo.Common.FileSystem;

namespace De.Lantavo.Client.Common.Controllers
{
    /// <summary>
    /// Contract for the mailboxes known to the client. It also receives mailbox callbacks from the
    /// server, so its collections can change outside the caller's own requests. Each open mailbox
    /// is tracked by a mailbox helper under a mailbox key.
    /// </summary>
    public interface ILantavoMailboxController : ILantavoController, ILantavoDownloadAcceptor, INotifyPropertyChanged, ILantavoServiceCallbackMailbox
    {
        /// <summary>
        /// Every mailbox, including those not currently available.
        /// </summary>
        ObservableCollection<LantavoMailboxInfo> AllMailboxes
        {
            get;
        }

        /// <summary>
        /// Only the mailboxes that can currently be used.
        /// </summary>
        ObservableCollection<LantavoMailboxInfo> AvailableMailboxes
        {
            get;
        }

        /// <summary>
        /// Mailbox types that can be chosen when calling CreateNewMailbox.
        /// </summary>
        ObservableCollection<LantavoMailboxType> AvailableMailboxModules
        {
            get;
        }

        /// <summary>
        /// Moves the browsing position of the mailbox helper with this key to the given directory.
        /// </summary>
        void SetCurrentDirectory(Guid mailboxKey, LantavoMailboxObject directory);

        /// <summary>
        /// Moves the browsing position to the parent of the given directory.
        /// </summary>
        void SetCurrentDirectoryToParent(Guid mailboxKey, LantavoMailboxObject directory);

        /// <summary>
        /// Moves the browsing position back to the root of the given mailbox.
        /// </summary>
        void SetCurrentDirectoryToRoot(Guid mailboxKey, LantavoMailboxInfo mailbox);

        /// <summary>
        /// Gets the LantavoMailboxHelper from the mailbox controller with the corresponding MailboxKey.
        /// </summary>
        /// <param name="mailboxKey">the mailbox key</param>
        /// <returns>a LantavoMailboxController with the corresponding Guid or null, if it is not available.</returns>
        LantavoMailboxHelper GetMailboxHelper(Guid mailboxKey);

        /// <summary>
        /// Removes the mailboxelper with the corresponing mailboxkey from the mailboxhelpers-list.
        /// </summary>
        /// <param name="mailboxKey">the mailbox key</param>
        /// <returns>true, if the mailboxhelper was removed successfully, else false</returns>
        bool RemoveMailboxHelper(Guid mailboxKey);

        /// <summary>
        /// Gets the LantavoMailboxHelper from the mailbox controller by its children object.
        /// </summary>
        /// <param name="childrenObject">the children object</param>
        /// <returns>a LantavoMailboxHelper matching the children object or null, if it is not available.</returns>
        LantavoMailboxHelper GetMailboxHelperByChildrenObject(object childrenObject);

        /// <summary>
        /// Gets the MailboxKey from the stored MailboyHelpers by children object.
        /// </summary>
        /// <param name="childrenObject">the children object</param>
        /// <returns>a guid or Guide.Empty, if it is not available.</returns>
        Guid GetMailboxKeyByChildrenObject(object childrenObject);

        /// <summary>
        /// Gets the MailboxKey from the stored MailboyHelpers by mailbox helper.
        /// </summary>
        /// <param name="mailboxHelper">the mailbox helper</param>
        /// <returns>a guid or Guide.Empty, if it is not available.</returns>
        Guid GetMailboxKeyByMailboxHelper(object mailboxHelper);

        /// <summary>
        /// Adds a new mailbox or updates an existing one.
        /// </summary>
        /// <param name="mailbox">the mailbox</param>
        void AddOrUpdateListEntry(LantavoMailboxInfo mailbox);

        /// <summary>
        /// To be called when authentication via the browser is finished for the specified mailbox.
        /// </summary>
        /// <param name="requestId">The id of the authentication request.</param>
        /// <param name="canceled">if set to <c>true</c> the authentication has been canceled.</param>
        void FinishMailboxAuthenticationNeeded(Guid requestId, bool canceled);

        /// <summary>
        /// Hands an authorization code received for the request with this id on to the waiting
        /// mailbox authentication.
        /// </summary>
        void DispatchAuthorizationCode(Guid requestID,string code);

        /// <summary>
        /// Marks the authorization for the request with this id as completed; this follows
        /// DispatchAuthorizationCode for the same request.
        /// </summary>
        void DispatchAuthorizationCompleted(Guid requestID);


        /// <summary>
        /// Creates a new LantavoMailbox with the given LantavoMailboxType.
        /// </summary>
        /// <param name="mailboxType">the new mailbox's type</param>
        /// <returns>a new LantavoMailboxInfo</returns>
        LantavoMailboxInfo CreateNewMailbox(LantavoMailboxType mailboxType);

        /// <summary>
        /// Empties the mailboxes of all offline and manually imported jobfiles in the mailbox with the given id.
        /// </summary>
        /// <param name="mailboxId">the mailbox Id</param>
        void EmptyMailbox(int mailboxId);

        /// <summary>
        /// Takes all offline and manually imported jobfiles in the mailbox with the given Id and upload all of
        /// them into the specefied local file directory.
        /// </summary>
        /// <param name="mailboxId">the mailbox Id</param>
        void TransferMailbox(int mailboxId, ILantavoFileInfo targetFile);

        /// <summary>
        /// Sends a request to the server, whether the mailbox can be accesed or not.
        /// </summary>
        /// <param name="mailboxId">The id of a mailbox to be tested</param>
        void TestMailboxConnection(Guid mailboxHelperKey, int mailboxId);

        /// <summary>
        /// Places the file at the given path into the mailbox, tagged with the request id and the
        /// upload category; completion is reported through ServerFileUploadFinished.
        /// </summary>
        void CustomFilesToMailbox(Guid requestId,LantavoCustomUploadCategory requestedFileType, int mailboxId, string path);

        /// <summary>
        /// Gets the root mailbox object.
        /// </summary>
        /// <param name="mailboxId">The mailbox Id.</param>
        /// <param name="callback">The callback.</param>
        void GetRootObjectForMailboxRoot(int mailboxId, Action<IEnumerable<LantavoMailboxObject>, LantavoMailboxException> callback);

        /// <summary>
        /// Gets the mailbox children for the mailbox.
        /// </summary>
        /// <param name="parent">The parent.</param>
        /// <param name="callback">The callback.</param>
        void GetChildrenForMailboxObject(LantavoMailboxObject parent, Action<IEnumerable<LantavoMailboxObject>, LantavoMailboxException> callback);

        /// <summary>
        /// For the test button if a scan-to-file-destination path user entered a valid path.
        /// </summary>
        /// <param name="mailboxKey">the currently used mailboxKey</param>
        /// <param name="scanSetting">the current LantavoScanSetting</param>
        /// <param name="currentNamingSchema">the current used naming schema</param>
        /// <param name="namingSchemaCounter">the current used naming schema counter</param>
        void TestScanToFileDestinationPath(Guid mailboxKey, LantavoScanSetting scanSetting, string currentNamingSchema, int namingSchemaCounter);

        /// <summary>
        /// Invalidates any last queried valid state in order to cause the client to obtain a fresh check from the server.
        /// </summary>
        /// <param name="mailboxId">The mailbox.</param>
        void InvalidateLastValidState(int mailboxId);
    
         /// <summary>
        /// Occurs when file upload is finished from a server request.
        /// </summary>
        event EventHandler<LantavoServerFileUploadFinishedEventArgs> ServerFileUploadFinished;
    }
}
