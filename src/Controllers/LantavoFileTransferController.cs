/*
 * Moves files between this client and the server through one file-transfer assistant. Outgoing
 * saves start at InitiateFileInteraction. The assistant then drives the private Call* methods, and
 * each of them checks that the receiver is placeholderServerId before forwarding the step to the
 * service. Incoming saves start at ServiceCallbackInitiateFileInteraction, which asks the download
 * manager for a target path, registers the save with the assistant and replies to the server.
 * Later Begin, package, End and Cancel callbacks go straight to the assistant, and FinishSaveFile
 * hands the outcome back to the download manager. _interactionCatalog links the two ends by
 * keeping each incoming interaction's category until the save finishes.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Threading.Tasks;

using De.Lantavo.Common;
using De.Lantavo.Common.FileSystem;
using De.Lantavo.Common.Model;

namespace De.Lantavo.Client.Common.Controllers
{
    public sealed class LantavoFileTransferController : LantavoController, ILantavoFileTransferController
    {
        /// <summary>
        /// Random per instance, so it stands for the server only inside this controller. It is the
        /// receiver id given to the assistant for every outgoing interaction, and each Call* method
        /// drops any step whose receiver id differs.
        /// </summary>
        private readonly Guid placeholderServerId = Guid.NewGuid();

        /// <summary>
        /// Holds the category of each incoming save from its registration in
        /// ServiceCallbackInitiateFileInteraction until FinishSaveFile removes it. It is concurrent
        /// so that adding and removing need no extra lock.
        /// </summary>
        private readonly ConcurrentDictionary<Guid, LantavoInteractionCategory> _interactionCatalog;

        private readonly ILantavoFileTransferAssistant _fileTransferAssistant;

        private readonly LantavoClientDownloadManager _clientDownloadManager;

        /// <summary>
        /// Both event properties return the assistant's event objects, so subscribers attach to the
        /// assistant rather than to this controller.
        /// </summary>
        public ILantavoFileTransferEvents FileUploadSenderEvents
        {
            get { return _fileTransferAssistant.FileUploadSenderEvents; }
        }

        public ILantavoFileTransferEvents FileDownloadReceiverEvents
        {
            get { return _fileTransferAssistant.FileDownloadReceiverEvents; }
        }

        public LantavoFileTransferController(ILantavoCommunicationContext communicationContext, ILantavoConnectionController connectionController, ILantavoPreviewController previewController, ILantavoPrintSetController printSetController, ILantavoFileSystemFactory fileSystemFactory,
            ILantavoMailboxController mailboxController, ILantavoGraphicsEngineController graphicsEngineController, ILantavoJobTransferManager jobTransferManager, ILantavoListEntryController<LantavoImageEntry> stampImageController)
            : base(communicationContext, connectionController)
        {
            // Only this argument is checked here; the others go unchecked to the base class and
            // the download manager.
            if (fileSystemFactory == null)
            {
                throw new ArgumentNullException(LantavoNewToolsPortable.GetMemberName(() => fileSystemFactory));
            }

            _clientDownloadManager = new LantavoClientDownloadManager(connectionController, previewController, printSetController, fileSystemFactory, mailboxController,
                graphicsEngineController, jobTransferManager, stampImageController);

            // The proxy delegates are the Call* methods below, so every outgoing step the
            // assistant takes reaches the service through them.
            _fileTransferAssistant = new LantavoFileTransferAssistant(new LantavoFileReceiverProxy(CallInitiateFileInteraction, CallBeginSaveFile, CallEndSaveFile, CallCancelSaveFile, CallSaveFilePackage), fileSystemFactory, -1);
            _interactionCatalog = new ConcurrentDictionary<Guid, LantavoInteractionCategory>();
            // Called last, once the download manager, assistant and catalog all exist.
            FinalizeConstructor(null, null);
        }

        #region ILantavoFileTransferController

        public event EventHandler<LantavoFileInteractionReplyProcessedEventArgs> FileInteractionReplyProcessed;

        private void OnFileInteractionReplyProcessed(LantavoFileInteractionReplyProcessedEventArgs e)
        {
            LantavoNewToolsPortable.Raise(FileInteractionReplyProcessed, this, e);
        }

        #endregion ILantavoFileTransferController

        #region ILantavoFileTransferController - Upload

        public IEnumerable<string> RequestFileUpload(Guid? customId, LantavoInteractionCategory uploadCategory, IEnumerable<string> fileFingerprints, bool checkFiles, bool transferOnlyIfNoUnavailable)
        {
        	// This is a synchronous round trip that returns whatever the service answers for these
        	// fingerprints. The string argument repeats the call as text.
        	return CommunicationContext.Execute<IEnumerable<string>>(service => service.ServiceRequestFileUpload(customId, uploadCategory, fileFingerprints, checkFiles, transferOnlyIfNoUnavailable), "service.ServiceRequestFileUpload(customId, uploadCategory, fileFingerprints, checkFiles, transferOnlyIfNoUnavailable)");
        }

        #endregion ILantavoFileTransferController - Upload

        #region ILantavoFileTransferController - Save Asynchronously

        public Guid InitiateFileInteraction(Guid? customId, LantavoInteractionCategory interactionCategory, ILantavoFileInfoBasic fileInfoBasic, LantavoFileDetectionOption fileDetectionOption, Action<Guid?, Guid> handleInteractionId)
        {
            try
            {
                // placeholderServerId is passed as the receiver, so the later Call* steps pass
                // their receiver check. handleInteractionId is passed through unchanged.
                return _fileTransferAssistant.InitiateFileInteraction(placeholderServerId, customId, interactionCategory, fileInfoBasic, fileDetectionOption, handleInteractionId);
            }
            catch (Exception ex)
            {
                LantavoTracer.TraceExceptionMessageAndType(ex);
                // A bare throw keeps the original stack trace after the exception has been traced.
                throw;
            }
        }

        #endregion ILantavoFileTransferController - Save Asynchronously

        #region ILantavoServiceCallbackFileTransfer Interface

        #region ILantavoServiceCallbackFileTransfer - Save

        /// <summary>
        /// <para>No client helper thread. Needs no context feed.</para>
        /// </summary>
        public void ServiceCallbackProcessFileInteractionReply(Guid interactionId, Guid? customId, bool transferNeeded)
        {
            // A false result is treated as a reply to an interaction this client never started. It
            // is traced, and FileInteractionReplyProcessed is not raised.
            if (!_fileTransferAssistant.HandleProcessFileInteractionReply(interactionId, transferNeeded))
            {
                LantavoTracer.TraceThisCannotHappen("FileInteractionReply({0}, {1}, {2}) without InitiateFileInteraction.", interactionId, customId, transferNeeded);
                return;
            }

            OnFileInteractionReplyProcessed(new LantavoFileInteractionReplyProcessedEventArgs(interactionId, customId, transferNeeded));
        }

        /// <summary>
        /// <para>No client helper thread. Needs no context feed.</para>
        /// </summary>
        public void ServiceCallbackInitiateFileInteraction(Guid interactionId, Guid? customId, LantavoInteractionCategory interactionCategory, LantavoFileInfoBasic fileInfoBasic, LantavoFileDetectionOption fileDetectionOption)
        {
            if (fileInfoBasic == null)
            {
                throw new ArgumentNullException(LantavoNewToolsPortable.GetMemberName(() => fileInfoBasic));
            }

            // A null result skips the commit, and the server is told that no transfer is needed.
            // Otherwise both tuple items go unchanged to DownloadCommitFileInfo.
            Tuple<string, bool> downloadInfoIfFileCompleted = _clientDownloadManager.AcceptorGetDownloadPath(interactionId, customId, interactionCategory, fileInfoBasic);

            bool transferNeeded;
            if (downloadInfoIfFileCompleted == null)
            {
                transferNeeded = false;
            }
            else
            {
                // transferNeeded comes from the commit. When it is false, nothing is registered
                // with the catalog or the assistant.
                transferNeeded = _clientDownloadManager.DownloadCommitFileInfo(interactionId, customId, interactionCategory, fileInfoBasic, downloadInfoIfFileCompleted.Item1, downloadInfoIfFileCompleted.Item2, out var downloadFilePath);
                if (transferNeeded)
                {
                    // The category is added before the assistant learns of the save, so it is in
                    // place for FinishSaveFile. On a duplicate id, the earlier category is kept, a
                    // trace is written and the save still goes ahead.
                    if (!_interactionCatalog.TryAdd(interactionId, interactionCategory))
                    {
                        LantavoTracer.TraceThisCannotHappen("duplicate InteractionCategory for InteractionId {0}", interactionId);
                    }

                    // The closure captures the ids and the path, so the assistant only has to
                    // supply the canceled flag.
                    Action<bool> finishSaveFile = canceled => FinishSaveFile(interactionId, customId, canceled, downloadFilePath);
                    _fileTransferAssistant.HandleInitiateSaveFile(interactionId, customId, downloadFilePath, fileInfoBasic.Size, finishSaveFile);
                }
            }

            // A reply is sent for every incoming interaction, with or without a transfer. Task.Run
            // lets this callback return before the reply goes out, and any exception from the
            // reply stays in the discarded task instead of reaching the caller.
            Task.Run(() => CommunicationContext.Execute(service => service.ServiceProcessFileInteractionReply(interactionId, transferNeeded), "service.ServiceProcessFileInteractionReply(interactionId, transferNeeded)"));
        }

        /// <summary>
        /// <para>No client helper thread. Needs no context feed.</para>
        /// </summary>
        public void ServiceCallbackBeginSaveFile(Guid interactionId, Guid? customId)
        {
            // This callback and the End, Cancel and package callbacks key only on interactionId;
            // customId is not used.
            _fileTransferAssistant.HandleBeginSaveFile(interactionId);
        }

        /// <summary>
        /// <para>No client helper thread. Needs no context feed.</para>
        /// </summary>
        public void ServiceCallbackEndSaveFile(Guid interactionId, Guid? customId)
        {
            _fileTransferAssistant.HandleEndSaveFile(interactionId);
        }

        /// <summary>
        /// <para>No client helper thread. Needs no context feed.</para>
        /// </summary>
        public void ServiceCallbackCancelSaveFile(Guid interactionId, Guid? customId)
        {
            _fileTransferAssistant.HandleCancelSaveFile(interactionId);
        }

        /// <summary>
        /// <para>No client helper thread. Needs no context feed.</para>
        /// </summary>
        public void ServiceCallbackSaveFilePackage(Guid interactionId, Guid? customId, byte[] package)
        {
            _fileTransferAssistant.HandleSaveFilePackage(interactionId, package);
        }

        #endregion ILantavoServiceCallbackFileTransfer - Save

        #region ILantavoServiceCallbackFileTransfer - Software Updates

        public void ConfirmUpdateInstall(Guid updateId, bool doInstall)
        {
            // Forwards the install decision for updateId to the service synchronously.
            CommunicationContext.Execute(service => service.ServiceConfirmUpdateInstall(updateId, doInstall), "service.ServiceConfirmUpdateInstall(updateId, doInstall)");
        }

        /// <summary>
        /// <para>No client helper thread. Needs no context feed.</para>
        /// </summary>
        public void ServiceCallbackNotifyUpdatePackageStatus(Guid updateId, LantavoUpdatePackageStatus status)
        {
            // A null status is rejected before any event is raised or traced.
            if (status == null)
            {
                throw new ArgumentNullException(LantavoNewToolsPortable.GetMemberName(() => status));
            }

            OnNotifyUpdatePackageStatus(new LantavoUpdateVerifyEventArgs(updateId, status));
            LantavoTracer.TraceInfo("Got informed by the server that the update to {0} is {1}.", status.VersionNumber, status.Verified ? "valid" : "not valid");
        }

        public event EventHandler<LantavoUpdateVerifyEventArgs> NotifyUpdatePackageStatus;

        private void OnNotifyUpdatePackageStatus(LantavoUpdateVerifyEventArgs e)
        {
            LantavoNewToolsPortable.Raise(NotifyUpdatePackageStatus, this, e);
        }

        /// <summary>
        /// <para>No client helper thread. Needs no context feed.</para>
        /// </summary>
        public void ServiceCallbackNotifyPackageInstallationStatus(Guid packageId, LantavoPackageInstallationStatus status)
        {
            if (status == null)
            {
                throw new ArgumentNullException(LantavoNewToolsPortable.GetMemberName(() => status));
            }

            // Only InstallationSuccess from the status reaches the event args, paired with
            // packageId.
            OnNotifyPackageInstallationStatus(new LantavoServerFileUploadFinishedEventArgs(packageId, status.InstallationSuccess));
        }

        public event EventHandler<LantavoServerFileUploadFinishedEventArgs> NotifyPackageInstallationStatus;

        private void OnNotifyPackageInstallationStatus(LantavoServerFileUploadFinishedEventArgs e)
        {
            LantavoNewToolsPortable.Raise(NotifyPackageInstallationStatus, this, e);
        }

        #endregion ILantavoServiceCallbackFileTransfer - Software Updates

        #endregion ILantavoServiceCallbackFileTransfer Interface

        #region wiring of FileTransferAssistant

        private void FinishSaveFile(Guid interactionId, Guid? customId, bool canceled, string finalFilePath)
        {
            LantavoInteractionCategory interactionCategory;
            // Removing the entry ends the interaction's bookkeeping. If no entry exists, only a
            // trace is written and the download manager is not informed.
            if (!_interactionCatalog.TryRemove(interactionId, out interactionCategory))
            {
                LantavoTracer.TraceThisCannotHappen("no InteractionCategory for InteractionId {0}", interactionId);
            }
            else
            {
                // canceled comes from the assistant. customId and finalFilePath come from the
                // closure built in ServiceCallbackInitiateFileInteraction.
                _clientDownloadManager.AcceptorInformDownloadFinished(interactionId, customId, interactionCategory, canceled, finalFilePath);
            }
        }

        /// <summary>
        /// <para>No client helper thread. Needs no context feed.</para>
        /// </summary>
        private void CallInitiateFileInteraction(Guid receiverId, Guid interactionId, Guid? customId, LantavoInteractionCategory interactionCategory, ILantavoFileInfoBasic fileInfoBasic, LantavoFileDetectionOption fileDetectionOption)
        {
            // The proxy only ever addresses the server. Any other receiver id is traced and the
            // step is dropped, so nothing reaches the service.
            if (receiverId != placeholderServerId)
            {
                LantavoTracer.TraceThisCannotHappen("The {0} of {1} has to be the server.", typeof(ILantavoFileReceiverProxy).Name, GetType().Name);
                return;
            }

            // The file info is converted to the concrete LantavoFileInfoBasic type before it is passed
            // to the service.
            CommunicationContext.Execute(service => service.ServiceInitiateFileInteraction(interactionId, customId, interactionCategory, LantavoFileInfoBasic.CreateFrom(fileInfoBasic), fileDetectionOption), "service.ServiceInitiateFileInteraction(interactionId, customId, interactionCategory, LantavoFileInfoBasic.CreateFrom(fileInfoBasic), fileDetectionOption)");
        }

        /// <summary>
        /// <para>No client helper thread. Needs no context feed.</para>
        /// </summary>
        private void CallBeginSaveFile(Guid receiverId, Guid interactionId, Guid? customId)
        {
            if (receiverId != placeholderServerId)
            {
                LantavoTracer.TraceThisCannotHappen("The {0} of {1} has to be the server.", typeof(ILantavoFileReceiverProxy).Name, GetType().Name);
                return;
            }

            // Only the interaction id reaches the service; customId stays on the client, as in the
            // End, Cancel and package steps.
            CommunicationContext.Execute(service => service.ServiceBeginSaveFile(interactionId), "service.ServiceBeginSaveFile(interactionId)");
        }

        /// <summary>
        /// <para>No client helper thread. Needs no context feed.</para>
        /// </summary>
        private void CallEndSaveFile(Guid receiverId, Guid interactionId, Guid? customId)
        {
            if (receiverId != placeholderServerId)
            {
                LantavoTracer.TraceThisCannotHappen("The {0} of {1} has to be the server.", typeof(ILantavoFileReceiverProxy).Name, GetType().Name);
                return;
            }

            CommunicationContext.Execute(service => service.ServiceEndSaveFile(interactionId), "service.ServiceEndSaveFile(interactionId)");
        }

        /// <summary>
        /// <para>No client helper thread. Needs no context feed.</para>
        /// </summary>
        private void CallCancelSaveFile(Guid receiverId, Guid interactionId, Guid? customId)
        {
            if (receiverId != placeholderServerId)
            {
                LantavoTracer.TraceThisCannotHappen("The {0} of {1} has to be the server.", typeof(ILantavoFileReceiverProxy).Name, GetType().Name);
                return;
            }

            CommunicationContext.Execute(service => service.ServiceCancelSaveFile(interactionId), "service.ServiceCancelSaveFile(interactionId)");
        }

        /// <summary>
        /// <para>No client helper thread. Needs no context feed.</para>
        /// </summary>
        private void CallSaveFilePackage(Guid receiverId, Guid interactionId, Guid? customId, byte[] package)
        {
            if (receiverId != placeholderServerId)
            {
                LantavoTracer.TraceThisCannotHappen("The {0} of {1} has to be the server.", typeof(ILantavoFileReceiverProxy).Name, GetType().Name);
                return;
            }

            // The package bytes are forwarded as given, with no size check here.
            CommunicationContext.Execute(service => service.ServiceSaveFilePackage(interactionId, package), "service.ServiceSaveFilePackage(interactionId, package)");
        }

        #endregion wiring of FileTransferAssistant

        #region IDisposable implementation

        /// <summary>
        /// Set once, it makes every later Dispose call a no-op.
        /// </summary>
        private bool _disposed;

        private void Dispose(bool disposing)
        {
            if (!_disposed)
            {
                // Only the assistant is disposed. With disposing false, only the flag is set.
                if (disposing && _fileTransferAssistant != null)
                {
                    _fileTransferAssistant.Dispose();
                }

                _disposed = true;
            }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        #endregion IDisposable implementation
    }
}
