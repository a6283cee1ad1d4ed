using System;
using System.Collections.Generic;
using System.ComponentModel;
using De.Lantavo.Common;
using De.Lantavo.Common.FileSystem;

namespace De.Lantavo.Client.Common.Controllers
{
    /// <summary>
    /// Interface for a controller which is responsible for transferring files between client and server.
    /// </summary>
    public interface ILantavoFileTransferController : ILantavoController, ILantavoDownloadAcceptor, INotifyPropertyChanged, ILantavoServiceCallbackFileTransfer
    {
        /// <summary>
        /// Gets the events of the file upload sender.
        /// </summary>
        ILantavoFileTransferEvents FileUploadSenderEvents
        {
            // Events raised while the client sends files to the server.
            get;
        }

        /// <summary>
        /// Gets the events of the file download receiver.
        /// </summary>
        ILantavoFileTransferEvents FileDownloadReceiverEvents
        {
            // Events raised while the client receives files from the server; kept apart from the
            // upload events so handlers for one direction never see the other.
            get;
        }

        /// <summary>
        /// Occurs when a file interaction reply has been processed.
        /// </summary>
        event EventHandler<LantavoFileInteractionReplyProcessedEventArgs> FileInteractionReplyProcessed;

        /// <summary>
        /// Requests the upload of the files with the specified fingerprints.
        /// </summary>
        /// <param name="customId">A mark to identify the interaction afterwards for user and clients</param>
        /// <param name="uploadCategory">The upload category.</param>
        /// <param name="fileFingerprints">The fingerprints of the files.</param>
        /// <param name="checkFiles">if set to <c>true</c> the files will be checked.</param>
        /// <param name="transferOnlyIfNoUnavailable">if set to <c>true</c> the transfer only takes place if no file is unavailable.</param>
        /// <returns>The resulting list of strings.</returns>
        IEnumerable<string> RequestFileUpload(Guid? customId, LantavoInteractionCategory uploadCategory, IEnumerable<string> fileFingerprints, bool checkFiles, bool transferOnlyIfNoUnavailable);

        /// <summary>
        /// Initiates a file interaction.
        /// </summary>
        /// <param name="customId">A mark to identify the interaction afterwards for user and clients</param>
        /// <param name="interactionCategory">The interaction category.</param>
        /// <param name="fileInfoBasic">Information about the file.</param>
        /// <param name="fileDetectionOption">The file detection option.</param>
        /// <param name="handleInteractionId">The handler receiving the interaction id.</param>
        /// <returns>The id of the interaction.</returns>
        Guid InitiateFileInteraction(Guid? customId, LantavoInteractionCategory interactionCategory, ILantavoFileInfoBasic fileInfoBasic, LantavoFileDetectionOption fileDetectionOption, Action<Guid?, Guid> handleInteractionId);

        /// <summary>
        /// Occurs when the status of a package installation is notified.
        /// </summary>
        event EventHandler<LantavoServerFileUploadFinishedEventArgs> NotifyPackageInstallationStatus;

        /// <summary>
        /// Occurs when the status of an update package is notified.
        /// </summary>
        event EventHandler<LantavoUpdateVerifyEventArgs> NotifyUpdatePackageStatus;

        /// <summary>
        /// Confirms whether the update with the specified id should be installed.
        /// </summary>
        /// <param name="updateId">The update id.</param>
        /// <param name="doInstall">if set to <c>true</c> the update will be installed.</param>
        void ConfirmUpdateInstall(Guid updateId, bool doInstall);
    }
}
