/*
 * Routes each callback the server sends to one of seven handler properties, grouped by concern:
 * connection, changes, setting, file transfer, mailbox, job management and file detail. Every
 * method makes a null-conditional call on its target, so a callback that arrives while that
 * property is still unset is dropped without error. No method returns a value or keeps any state
 * of its own.
 */
using System;
using System.Collections.Generic;
using De.Lantavo.Client.Common;
using De.Lantavo.Common;
using De.Lantavo.Common.FileSystem;
using De.Lantavo.Common.Model;

namespace De.Lantavo.Client.Example
{
    /// <summary>
    /// The client program's callback handler: forwards each server callback to the part that
    /// handles it. The parts are set once they are built, after the channel builder.
    /// </summary>
    public sealed class LantavoExampleCallbackHandler : ILantavoServiceCallback
    {
        /// <summary>
        /// Receives only the shutdown notice; if it is null when the server shuts down, the notice
        /// is lost and nothing else in this class reacts to it.
        /// </summary>
        public ILantavoServiceCallbackConnection Connection { get; set; }

        /// <summary>
        /// Receives every change the server reports; until this is assigned those changes are
        /// dropped, not queued.
        /// </summary>
        public ILantavoServiceCallbackChanges Changes { get; set; }

        public ILantavoServiceCallbackSetting Setting { get; set; }

        /// <summary>
        /// Takes most of the callbacks: file interactions, the save-file begin, package, end and
        /// cancel sequence, and the update-package and package-installation status reports.
        /// </summary>
        public ILantavoServiceCallbackFileTransfer FileTransfer { get; set; }

        /// <summary>
        /// Only the upload-finished report goes here, while saving files goes to FileTransfer.
        /// </summary>
        public ILantavoServiceCallbackMailbox Mailbox { get; set; }

        /// <summary>
        /// The same object may implement this interface and the file detail interface and be
        /// assigned to both properties; the two properties are still set independently.
        /// </summary>
        public ILantavoServiceCallbackJobManagement JobManagement { get; set; }

        public ILantavoServiceCallbackFileDetail FileDetail { get; set; }

        public void ServiceCallbackInformAboutServerShutdown(LantavoShutdownReason reason)
        {
            Connection?.ServiceCallbackInformAboutServerShutdown(reason);
        }

        public void ServiceInformChanges(LantavoChanges changes)
        {
            Changes?.ServiceInformChanges(changes);
        }

        public void ServiceCallbackReportTestEmailResult(Guid interactionId, int smtpResult)
        {
            Setting?.ServiceCallbackReportTestEmailResult(interactionId, smtpResult);
        }

        public void ServiceCallbackProcessFileInteractionReply(Guid interactionId, Guid? customId, bool transferNeeded)
        {
            FileTransfer?.ServiceCallbackProcessFileInteractionReply(interactionId, customId, transferNeeded);
        }

        public void ServiceCallbackInitiateFileInteraction(Guid interactionId, Guid? customId, LantavoInteractionCategory interactionCategory, LantavoFileInfoBasic fileInfoBasic, LantavoFileDetectionOption fileDetectionOption)
        {
            FileTransfer?.ServiceCallbackInitiateFileInteraction(interactionId, customId, interactionCategory, fileInfoBasic, fileDetectionOption);
        }

        public void ServiceCallbackBeginSaveFile(Guid interactionId, Guid? customId)
        {
            FileTransfer?.ServiceCallbackBeginSaveFile(interactionId, customId);
        }

        public void ServiceCallbackEndSaveFile(Guid interactionId, Guid? customId)
        {
            FileTransfer?.ServiceCallbackEndSaveFile(interactionId, customId);
        }

        public void ServiceCallbackCancelSaveFile(Guid interactionId, Guid? customId)
        {
            FileTransfer?.ServiceCallbackCancelSaveFile(interactionId, customId);
        }

        /// <summary>
        /// Each chunk is passed on as received; matching it to its Begin and End call by
        /// interactionId and customId is left to the receiver.
        /// </summary>
        public void ServiceCallbackSaveFilePackage(Guid interactionId, Guid? customId, byte[] package)
        {
            FileTransfer?.ServiceCallbackSaveFilePackage(interactionId, customId, package);
        }

        /// <summary>
        /// Update status goes to FileTransfer and not to a separate handler, so a program that
        /// leaves FileTransfer unset loses these reports too.
        /// </summary>
        public void ServiceCallbackNotifyUpdatePackageStatus(Guid updateId, LantavoUpdatePackageStatus status)
        {
            FileTransfer?.ServiceCallbackNotifyUpdatePackageStatus(updateId, status);
        }

        public void ServiceCallbackNotifyPackageInstallationStatus(Guid packageId, LantavoPackageInstallationStatus status)
        {
            FileTransfer?.ServiceCallbackNotifyPackageInstallationStatus(packageId, status);
        }

        public void ServiceCallbackServerFileUploadFinished(Guid requestId, bool success)
        {
            Mailbox?.ServiceCallbackServerFileUploadFinished(requestId, success);
        }

        public void ServiceCallbackHandleJobItemResult(LantavoJobItemResult result, Guid customId, LantavoJobItem jobItem, Guid templateId, LantavoJobItem templateJob)
        {
            JobManagement?.ServiceCallbackHandleJobItemResult(result, customId, jobItem, templateId, templateJob);
        }

        public void ServiceCallbackHandleJobFileConstructed(Guid interactionId, Guid? customId, LantavoJobFile jobFile)
        {
            FileDetail?.ServiceCallbackHandleJobFileConstructed(interactionId, customId, jobFile);
        }

        public void ServiceCallbackHandleFileDetailInitialized(Guid interactionId, Guid? customId, LantavoJobFile jobFile)
        {
            FileDetail?.ServiceCallbackHandleFileDetailInitialized(interactionId, customId, jobFile);
        }

        public void ServiceCallbackHandleFileDetailFinished(Guid interactionId, Guid? customId, LantavoJobFile jobFile)
        {
            FileDetail?.ServiceCallbackHandleFileDetailFinished(interactionId, customId, jobFile);
        }

        public void ServiceCallbackHandlePageDetailFinished(Guid interactionId, Guid? customId, LantavoJobPage jobPage, LantavoPageDetail pageDetail, int indexWithinPageDetails)
        {
            FileDetail?.ServiceCallbackHandlePageDetailFinished(interactionId, customId, jobPage, pageDetail, indexWithinPageDetails);
        }

        public void ServiceCallbackRequestFileDetailDetection(Guid interactionId, Guid? customId, LantavoFileInfoBasic fileInfoBasic, bool isExtended, bool detectColor)
        {
            FileDetail?.ServiceCallbackRequestFileDetailDetection(interactionId, customId, fileInfoBasic, isExtended, detectColor);
        }

        /// <summary>
        /// This overload takes the interface type. The compiler picks it when the caller's static
        /// type is ILantavoFileInfoBasic and picks the other one for LantavoFileInfoBasic, and each
        /// forwards to the matching overload on FileDetail.
        /// </summary>
        public void ServiceCallbackRequestFileDetailDetection(Guid interactionId, Guid? customId, ILantavoFileInfoBasic fileInfoBasic, bool isExtended, bool detectColor)
        {
            FileDetail?.ServiceCallbackRequestFileDetailDetection(interactionId, customId, fileInfoBasic, isExtended, detectColor);
        }

        /// <summary>
        /// The sequence is passed on without being enumerated, so a lazily built sequence is
        /// evaluated only by FileDetail, if at all.
        /// </summary>
        public void ServiceCallbackCancelFileDetailDetection(IEnumerable<Guid> interactionIds)
        {
            FileDetail?.ServiceCallbackCancelFileDetailDetection(interactionIds);
        }
    }
}
