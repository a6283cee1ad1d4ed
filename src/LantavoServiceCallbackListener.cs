/*
 * Implements the server's callback contract as a thin relay. Each callback method wraps the call
 * to the same method on the handler in Forward, which traces any exception instead of letting it
 * leave the listener. Because of the CallbackBehavior settings, WCF may call several methods at
 * once on different threads and does not marshal them to a synchronization context. The handler
 * therefore has to cope with concurrent calls on arbitrary threads. The one explicit interface
 * method converts its file info and then takes the same path as the public overload.
 */
using System;
using System.Collections.Generic;
using System.ServiceModel;
using De.Lantavo.Common;
using De.Lantavo.Common.FileSystem;
using De.Lantavo.Common.Model;

namespace De.Lantavo.Client.Common
{
    /// <summary>
    /// The object behind the duplex channel: hands every server callback to the client's
    /// callback handler and traces what the handler throws.
    /// </summary>
    [CallbackBehavior(ConcurrencyMode = ConcurrencyMode.Multiple, UseSynchronizationContext = false)]
    public sealed class LantavoServiceCallbackListener : ILantavoServiceCallback
    {
        /// <summary>
        /// Every callback is relayed to this handler; the constructor rejects null, so Forward
        /// never sees a null handler.
        /// </summary>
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
            // Change notifications reach the handler like every other callback, on whatever thread
            // WCF uses.
            Forward(h => h.ServiceInformChanges(changes));
        }

        public void ServiceCallbackReportTestEmailResult(Guid interactionId, int smtpResult)
        {
            Forward(h => h.ServiceCallbackReportTestEmailResult(interactionId, smtpResult));
        }

        public void ServiceCallbackProcessFileInteractionReply(Guid interactionId, Guid? customId, bool transferNeeded)
        {
            // Each lambda captures the method's arguments and passes them to the handler
            // unchanged.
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
            // The package bytes are passed on as received; the handler is called with the same
            // array.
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

        public void ServiceCallbackHandleJobItemResult(LantavoJobItemResult result, Guid customId, LantavoJobItem jobItem, Guid templateId, LantavoJobItem templateJob)
        {
            Forward(h => h.ServiceCallbackHandleJobItemResult(result, customId, jobItem, templateId, templateJob));
        }

        public void ServiceCallbackHandleJobFileConstructed(Guid interactionId, Guid? customId, LantavoJobFile jobFile)
        {
            Forward(h => h.ServiceCallbackHandleJobFileConstructed(interactionId, customId, jobFile));
        }

        public void ServiceCallbackHandleFileDetailInitialized(Guid interactionId, Guid? customId, LantavoJobFile jobFile)
        {
            Forward(h => h.ServiceCallbackHandleFileDetailInitialized(interactionId, customId, jobFile));
        }

        public void ServiceCallbackHandleFileDetailFinished(Guid interactionId, Guid? customId, LantavoJobFile jobFile)
        {
            Forward(h => h.ServiceCallbackHandleFileDetailFinished(interactionId, customId, jobFile));
        }

        public void ServiceCallbackHandlePageDetailFinished(Guid interactionId, Guid? customId, LantavoJobPage jobPage, LantavoPageDetail pageDetail, int indexWithinPageDetails)
        {
            Forward(h => h.ServiceCallbackHandlePageDetailFinished(interactionId, customId, jobPage, pageDetail, indexWithinPageDetails));
        }

        public void ServiceCallbackRequestFileDetailDetection(Guid interactionId, Guid? customId, LantavoFileInfoBasic fileInfoBasic, bool isExtended, bool detectColor)
        {
            Forward(h => h.ServiceCallbackRequestFileDetailDetection(interactionId, customId, fileInfoBasic, isExtended, detectColor));
        }

        public void ServiceCallbackCancelFileDetailDetection(IEnumerable<Guid> interactionIds)
        {
            // The id sequence is passed to the handler as the listener received it.
            Forward(h => h.ServiceCallbackCancelFileDetailDetection(interactionIds));
        }

        /// <summary>
        /// This explicit implementation serves callers holding the file-detail interface. It
        /// converts the interface-typed file info with CreateFrom and goes through the public
        /// overload, so the handler receives a LantavoFileInfoBasic.
        /// </summary>
        void ILantavoServiceCallbackFileDetail.ServiceCallbackRequestFileDetailDetection(Guid interactionId, Guid? customId, ILantavoFileInfoBasic fileInfoBasic, bool isExtended, bool detectColor)
        {
            ServiceCallbackRequestFileDetailDetection(interactionId, customId, LantavoFileInfoBasic.CreateFrom(fileInfoBasic), isExtended, detectColor);
        }

        /// <summary>
        /// Central relay for all callbacks: it runs the call on the handler and is the single place
        /// where handler exceptions are caught.
        /// </summary>
        private void Forward(Action<ILantavoServiceCallback> callback)
        {
            try
            {
                callback(_handler);
            }
            catch (Exception ex)
            {
                // The exception is traced and swallowed, so no handler exception leaves the
                // listener's methods into the WCF runtime.
                LantavoTracer.TraceException(ex);
            }
        }
    }
}
