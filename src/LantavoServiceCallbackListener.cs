using System;
using System.ServiceModel;
using De.Lantavo.Common;
using De.Lantavo.Common.FileSystem;

namespace De.Lantavo.Client.Common
{
    /// <summary>
    /// The object behind the duplex channel: hands every server callback to the client's
    /// callback handler and traces what the handler throws.
    /// </summary>
    [CallbackBehavior(ConcurrencyMode = ConcurrencyMode.Multiple, UseSynchronizationContext = false)]
    public sealed class LantavoServiceCallbackListener : ILantavoServiceCallback
    {
        private readonly ILantavoServiceCallback _handler;

        public LantavoServiceCallbackListener(ILantavoServiceCallback handler)
        {
            _handler = handler ?? throw new ArgumentNullException(nameof(handler));
        }

        public void ServiceCallbackInformAboutServerShutdown(LantavoShutdownReason reason)
        {
            Forward(h => h.ServiceCallbackInformAboutServerShutdown(reason));
        }

        public void ServiceInformChanges(LantavoChanges changes)
        {
            Forward(h => h.ServiceInformChanges(changes));
        }

        public void ServiceCallbackReportTestEmailResult(Guid interactionId, int smtpResult)
        {
            Forward(h => h.ServiceCallbackReportTestEmailResult(interactionId, smtpResult));
        }

        public void ServiceCallbackProcessFileInteractionReply(Guid interactionId, Guid? customId, bool transferNeeded)
        {
            Forward(h => h.ServiceCallbackProcessFileInteractionReply(interactionId, customId, transferNeeded));
        }

        public void ServiceCallbackInitiateFileInteraction(Guid interactionId, Guid? customId, LantavoInteractionCategory interactionCategory, LantavoFileInfoBasic fileInfoBasic, LantavoFileDetectionOption fileDetectionOption)
        {
            Forward(h => h.ServiceCallbackInitiateFileInteraction(interactionId, customId, interactionCategory, fileInfoBasic, fileDetectionOption));
        }

        public void ServiceCallbackBeginSaveFile(Guid interactionId, Guid? customId)
        {
            Forward(h => h.ServiceCallbackBeginSaveFile(interactionId, customId));
        }

        public void ServiceCallbackEndSaveFile(Guid interactionId, Guid? customId)
        {
            Forward(h => h.ServiceCallbackEndSaveFile(interactionId, customId));
        }

        public void ServiceCallbackCancelSaveFile(Guid interactionId, Guid? customId)
        {
            Forward(h => h.ServiceCallbackCancelSaveFile(interactionId, customId));
        }

        public void ServiceCallbackSaveFilePackage(Guid interactionId, Guid? customId, byte[] package)
        {
            Forward(h => h.ServiceCallbackSaveFilePackage(interactionId, customId, package));
        }

        public void ServiceCallbackNotifyUpdatePackageStatus(Guid updateId, LantavoUpdatePackageStatus status)
        {
            Forward(h => h.ServiceCallbackNotifyUpdatePackageStatus(updateId, status));
        }

        public void ServiceCallbackNotifyPackageInstallationStatus(Guid packageId, LantavoPackageInstallationStatus status)
        {
            Forward(h => h.ServiceCallbackNotifyPackageInstallationStatus(packageId, status));
        }

        public void ServiceCallbackServerFileUploadFinished(Guid requestId, bool success)
        {
            Forward(h => h.ServiceCallbackServerFileUploadFinished(requestId, success));
        }

        private void Forward(Action<ILantavoServiceCallback> callback)
        {
            try
            {
                callback(_handler);
            }
            catch (Exception ex)
            {
                LantavoTracer.TraceException(ex);
            }
        }
    }
}
