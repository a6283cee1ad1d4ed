// Stand-in for the Lantavo server: file transfer. The server keeps the files that clients send it
// in a temporary folder of its own, known by their fingerprints, and sends files with the same
// transfer assistant as the client, through the session's callbacks.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using De.Lantavo.Common;
using De.Lantavo.Common.FileSystem;
using De.Lantavo.Common.Model;

namespace De.Lantavo.StandIn
{
    public sealed partial class LantavoServiceStandIn
    {
        private static readonly string StoreFolder = Path.Combine(Path.GetTempPath(), "lantavo-standin-" + System.Diagnostics.Process.GetCurrentProcess().Id);
        private static readonly LantavoFileSystemFactory FileSystem = new LantavoFileSystemFactory();
        private static readonly Dictionary<string, string> FilesByFingerprint = new Dictionary<string, string>();

        private LantavoFileTransferAssistant _transfers;

        private LantavoFileTransferAssistant Transfers => System.Threading.LazyInitializer.EnsureInitialized(ref _transfers, () => new LantavoFileTransferAssistant(new LantavoFileReceiverProxy(
            (receiverId, interactionId, customId, category, fileInfo, option) => _callback.ServiceCallbackInitiateFileInteraction(interactionId, customId, category, LantavoFileInfoBasic.CreateFrom(fileInfo), option),
            (receiverId, interactionId, customId) => _callback.ServiceCallbackBeginSaveFile(interactionId, customId),
            (receiverId, interactionId, customId) => _callback.ServiceCallbackEndSaveFile(interactionId, customId),
            (receiverId, interactionId, customId) => _callback.ServiceCallbackCancelSaveFile(interactionId, customId),
            (receiverId, interactionId, customId, package) => _callback.ServiceCallbackSaveFilePackage(interactionId, customId, package)), FileSystem, -1));

        public IEnumerable<string> ServiceRequestFileUpload(Guid? customId, LantavoInteractionCategory uploadCategory, IEnumerable<string> fileFingerprints, bool checkFiles, bool transferOnlyIfNoUnavailable)
        {
            List<string> known;
            lock (Sync)
            {
                known = fileFingerprints.Where(FilesByFingerprint.ContainsKey).Select(x => FilesByFingerprint[x]).ToList();
            }
            var unknown = fileFingerprints.Where(x => !FilesByFingerprint.ContainsKey(x)).ToList();
            if (!checkFiles && !(transferOnlyIfNoUnavailable && unknown.Any()))
            {
                Send(known, customId, uploadCategory);
            }
            return unknown;
        }

        /// <summary>
        /// A file the server has already is not sent again; any other is saved in the store and
        /// known by the fingerprint of what arrived.
        /// </summary>
        public void ServiceInitiateFileInteraction(Guid interactionId, Guid? customId, LantavoInteractionCategory interactionCategory, LantavoFileInfoBasic fileInfoBasic, LantavoFileDetectionOption fileDetectionOption)
        {
            bool transferNeeded;
            lock (Sync)
            {
                transferNeeded = !FilesByFingerprint.ContainsKey(fileInfoBasic.Fingerprint ?? string.Empty);
            }
            if (transferNeeded)
            {
                var path = Path.Combine(StoreFolder, "files", interactionId + Path.GetExtension(fileInfoBasic.FullPath));
                Transfers.HandleInitiateSaveFile(interactionId, customId, path, fileInfoBasic.Size, canceled =>
                {
                    var fingerprint = canceled ? null : FileSystem.CreateFileInfo(path).Fingerprint;
                    Console.WriteLine($"File {fileInfoBasic.FullPath} ({interactionCategory}): " + (canceled ? "canceled" : $"{new FileInfo(path).Length} bytes arrived, fingerprint {fingerprint}"));
                    if (!canceled)
                    {
                        lock (Sync)
                        {
                            FilesByFingerprint[fingerprint] = path;
                        }
                        SendJobFileOfJob(interactionId, customId, interactionCategory, path, fileInfoBasic);
                    }
                });
            }
            var callback = _callback;
            Task.Run(() =>
            {
                if (IsJobFile(customId, interactionCategory))
                {
                    callback.ServiceCallbackHandleJobFileConstructed(interactionId, customId, new LantavoJobFile { OriginalFileName = fileInfoBasic.DisplayFullPath ?? fileInfoBasic.FullPath, HashCode = fileInfoBasic.Fingerprint });
                }
                callback.ServiceCallbackProcessFileInteractionReply(interactionId, customId, transferNeeded);
                if (!transferNeeded)
                {
                    lock (Sync)
                    {
                        SendJobFileOfJob(interactionId, customId, interactionCategory, FilesByFingerprint[fileInfoBasic.Fingerprint], fileInfoBasic);
                    }
                }
            });
        }

        public void ServiceProcessFileInteractionReply(Guid interactionId, bool transferNeeded) => Transfers.HandleProcessFileInteractionReply(interactionId, transferNeeded);

        public void ServiceBeginSaveFile(Guid interactionId) => Transfers.HandleBeginSaveFile(interactionId);

        public void ServiceSaveFilePackage(Guid interactionId, byte[] package) => Transfers.HandleSaveFilePackage(interactionId, package);

        public void ServiceEndSaveFile(Guid interactionId) => Transfers.HandleEndSaveFile(interactionId);

        public void ServiceCancelSaveFile(Guid interactionId) => Transfers.HandleCancelSaveFile(interactionId);

        public void ServiceConfirmUpdateInstall(Guid updateId, bool doInstall)
        {
            Console.WriteLine($"No update {updateId} to install.");
        }

        /// <summary>
        /// A file added to a job is constructed as a job file when it is offered, and detected
        /// once the server has it.
        /// </summary>
        private void SendJobFileOfJob(Guid interactionId, Guid? customId, LantavoInteractionCategory category, string path, ILantavoFileInfoBasic fileInfo)
        {
            if (IsJobFile(customId, category))
            {
                SendJobFileDetail(interactionId, customId, path, fileInfo);
            }
        }

        private static bool IsJobFile(Guid? customId, LantavoInteractionCategory category)
        {
            return customId.HasValue && (category == LantavoInteractionCategory.AddInitialData || category == LantavoInteractionCategory.AddExtendedData);
        }

        internal static void DeleteStore()
        {
            if (Directory.Exists(StoreFolder))
            {
                Directory.Delete(StoreFolder, true);
            }
        }

        /// <summary>
        /// Offers each file to the client, off the calling thread.
        /// </summary>
        private void Send(IEnumerable<string> paths, Guid? customId, LantavoInteractionCategory category)
        {
            foreach (var path in paths.ToList())
            {
                Task.Run(() => Transfers.InitiateFileInteraction(Guid.Empty, customId, category, FileSystem.CreateFileInfo(path), null, null));
            }
        }
    }
}
