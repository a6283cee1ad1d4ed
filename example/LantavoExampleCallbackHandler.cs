using System;
using De.Lantavo.Client.Common;
using De.Lantavo.Common;
using De.Lantavo.Common.FileSystem;

namespace De.Lantavo.Client.Example
{
    /// <summary>
    /// The client program's callback handler: forwards each server callback to the part that
    /// handles it. The parts are set once they are built, after the channel builder.
    /// </summary>
    public sealed class LantavoExampleCallbackHandler : ILantavoServiceCallback
    {
        public ILantavoServiceCallbackConnection Connection { get; set; }

        public ILantavoServiceCallbackChanges Changes { get; set; }

        public ILantavoServiceCallbackSetting Setting { get; set; }

        public ILantavoServiceCallbackFileTransfer FileTransfer { get; set; }

        public ILantavoServiceCallbackMailbox Mailbox { get; set; }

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

        public void ServiceCallbackSaveFilePackage(Guid interactionId, Guid? customId, byte[] package)
        {
            FileTransfer?.ServiceCallbackSaveFilePackage(interactionId, customId, package);
        }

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
    }
}
