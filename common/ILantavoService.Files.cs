using System;
using System.Collections.Generic;
using System.ServiceModel;
using De.Lantavo.Common.FileSystem;

namespace De.Lantavo.Common
{
    /// <summary>
    /// File transfer: a file is offered, the receiver replies whether it needs it, then the file
    /// goes in packages. The client's side of a transfer to it are the callbacks below.
    /// </summary>
    public partial interface ILantavoService
    {
        /// <summary>
        /// Asks the server to send the files with these fingerprints; returns the fingerprints it
        /// does not have. With checkFiles it only checks; with transferOnlyIfNoUnavailable it sends
        /// nothing when one is missing.
        /// </summary>
        [OperationContract]
        IEnumerable<string> ServiceRequestFileUpload(Guid? customId, LantavoInteractionCategory uploadCategory, IEnumerable<string> fileFingerprints, bool checkFiles, bool transferOnlyIfNoUnavailable);

        [OperationContract]
        void ServiceInitiateFileInteraction(Guid interactionId, Guid? customId, LantavoInteractionCategory interactionCategory, LantavoFileInfoBasic fileInfoBasic, LantavoFileDetectionOption fileDetectionOption);

        [OperationContract]
        void ServiceProcessFileInteractionReply(Guid interactionId, bool transferNeeded);

        [OperationContract]
        void ServiceBeginSaveFile(Guid interactionId);

        [OperationContract]
        void ServiceSaveFilePackage(Guid interactionId, byte[] package);

        [OperationContract]
        void ServiceEndSaveFile(Guid interactionId);

        [OperationContract]
        void ServiceCancelSaveFile(Guid interactionId);

        [OperationContract]
        void ServiceConfirmUpdateInstall(Guid updateId, bool doInstall);
    }

    public partial interface ILantavoServiceCallback : ILantavoServiceCallbackFileTransfer
    {
        [OperationContract(IsOneWay = true)]
        new void ServiceCallbackProcessFileInteractionReply(Guid interactionId, Guid? customId, bool transferNeeded);

        [OperationContract(IsOneWay = true)]
        new void ServiceCallbackInitiateFileInteraction(Guid interactionId, Guid? customId, LantavoInteractionCategory interactionCategory, LantavoFileInfoBasic fileInfoBasic, LantavoFileDetectionOption fileDetectionOption);

        [OperationContract(IsOneWay = true)]
        new void ServiceCallbackBeginSaveFile(Guid interactionId, Guid? customId);

        [OperationContract(IsOneWay = true)]
        new void ServiceCallbackEndSaveFile(Guid interactionId, Guid? customId);

        [OperationContract(IsOneWay = true)]
        new void ServiceCallbackCancelSaveFile(Guid interactionId, Guid? customId);

        [OperationContract(IsOneWay = true)]
        new void ServiceCallbackSaveFilePackage(Guid interactionId, Guid? customId, byte[] package);

        [OperationContract(IsOneWay = true)]
        new void ServiceCallbackNotifyUpdatePackageStatus(Guid updateId, LantavoUpdatePackageStatus status);

        [OperationContract(IsOneWay = true)]
        new void ServiceCallbackNotifyPackageInstallationStatus(Guid packageId, LantavoPackageInstallationStatus status);
    }

    public interface ILantavoServiceCallbackFileTransfer
    {
        void ServiceCallbackProcessFileInteractionReply(Guid interactionId, Guid? customId, bool transferNeeded);

        void ServiceCallbackInitiateFileInteraction(Guid interactionId, Guid? customId, LantavoInteractionCategory interactionCategory, LantavoFileInfoBasic fileInfoBasic, LantavoFileDetectionOption fileDetectionOption);

        void ServiceCallbackBeginSaveFile(Guid interactionId, Guid? customId);

        void ServiceCallbackEndSaveFile(Guid interactionId, Guid? customId);

        void ServiceCallbackCancelSaveFile(Guid interactionId, Guid? customId);

        void ServiceCallbackSaveFilePackage(Guid interactionId, Guid? customId, byte[] package);

        void ServiceCallbackNotifyUpdatePackageStatus(Guid updateId, LantavoUpdatePackageStatus status);

        void ServiceCallbackNotifyPackageInstallationStatus(Guid packageId, LantavoPackageInstallationStatus status);
    }

    /// <summary>
    /// Whether the update package of a version was verified.
    /// </summary>
    public class LantavoUpdatePackageStatus
    {
        public string VersionNumber { get; set; }

        public bool Verified { get; set; }
    }

    public class LantavoPackageInstallationStatus
    {
        public bool InstallationSuccess { get; set; }
    }

    public class LantavoUpdateVerifyEventArgs : EventArgs
    {
        public LantavoUpdateVerifyEventArgs(Guid updateId, LantavoUpdatePackageStatus status)
        {
            UpdateId = updateId;
            Status = status;
        }

        public Guid UpdateId { get; }

        public LantavoUpdatePackageStatus Status { get; }
    }

    /// <summary>
    /// The callbacks of the server to a client that prints the server's jobs.
    /// </summary>
    public interface ILantavoServiceCallbackPrintServiceJob
    {
    }

    public interface ILantavoServiceCallbackPowerManagement
    {
    }

    public interface ILantavoServiceCallbackSoftwareUpdate
    {
    }

    /// <summary>
    /// The power state of the host printer.
    /// </summary>
    public enum LantavoPrinterPowerState
    {
        On,
        PowerSave,
        Off
    }
}
