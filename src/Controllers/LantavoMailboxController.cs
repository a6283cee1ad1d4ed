/*
 * Keeps the server's mailbox list through the list-entry base class, which reloads it when a
 * Mailboxes change is reported. Views browse a mailbox through helpers stored under a key of their
 * choice. SetCurrentDirectory creates the helper and fills its children from a background query
 * that GetMailboxObjects makes. A mailbox transfer passes through three steps. TransferMailbox
 * stores the target folder under a new request id. GetDownloadPath maps each file of that request
 * to a path in the folder and records it under the file's interaction id. InformDownloadFinished
 * consumes that record, copies the file into place if it landed elsewhere, and raises
 * ServerFileUploadFinished.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using De.Lantavo.Common;
using De.Lantavo.Common.FileSystem;
using De.Lantavo.Common.Model;

namespace De.Lantavo.Client.Common.Controllers
{
    /// <summary>
    /// The server's mailboxes: the list, refreshed on Mailboxes changes; a mailbox helper for each
    /// key that a view browses a mailbox with; and the files that a mailbox transfer sends to this
    /// client, which end up in the transfer's folder under their own names.
    /// </summary>
    public class LantavoMailboxController : LantavoListEntryController<LantavoMailboxInfo>, ILantavoMailboxController
    {
        private readonly ILantavoFileSystemFactory _fileSystemFactory;
        /// <summary>
        /// A helper is created by the first SetCurrentDirectory call with a key and is dropped only
        /// by RemoveMailboxHelper.
        /// </summary>
        private readonly ConcurrentDictionary<Guid, LantavoMailboxHelper> _mailboxHelpers = new ConcurrentDictionary<Guid, LantavoMailboxHelper>();
        /// <summary>
        /// Maps a transfer's request id to the folder path taken from TransferMailbox;
        /// GetDownloadPath looks it up by the download's custom id.
        /// </summary>
        private readonly ConcurrentDictionary<Guid, string> _transferFolders = new ConcurrentDictionary<Guid, string>();
        /// <summary>
        /// Maps a download's interaction id to the path chosen in GetDownloadPath;
        /// InformDownloadFinished removes each entry when it handles it.
        /// </summary>
        private readonly ConcurrentDictionary<Guid, string> _transferFilePaths = new ConcurrentDictionary<Guid, string>();

        /// <summary>
        /// The base class receives the service calls that read and save the list and the change
        /// flag that triggers a reload.
        /// </summary>
        public LantavoMailboxController(ILantavoCommunicationContext communicationContext, ILantavoChangesManager changesManager, ILantavoConnectionController connectionController, ILantavoFileSystemFactory fileSystemFactory)
            : base(communicationContext, changesManager, connectionController, context => context.Execute(service => service.ServiceGetMailboxes()),
                (context, entries) => context.Execute(service => service.ServiceAddUpdateMailboxes(entries)), LantavoChanges.Mailboxes)
        {
            _fileSystemFactory = fileSystemFactory ?? throw new ArgumentNullException(nameof(fileSystemFactory));
            // Every value of the mailbox type enum is offered as a module.
            AvailableMailboxModules = new ObservableCollection<LantavoMailboxType>((LantavoMailboxType[])Enum.GetValues(typeof(LantavoMailboxType)));
            // Called last, after the factory and the module list are set.
            FinalizeConstructor();
        }

        public ObservableCollection<LantavoMailboxInfo> AllMailboxes => AllListEntries;

        public ObservableCollection<LantavoMailboxInfo> AvailableMailboxes => ActiveListEntries;

        public ObservableCollection<LantavoMailboxType> AvailableMailboxModules { get; }

        public event EventHandler<LantavoServerFileUploadFinishedEventArgs> ServerFileUploadFinished;

        public LantavoMailboxInfo CreateNewMailbox(LantavoMailboxType mailboxType)
        {
            return new LantavoMailboxInfo { MailboxType = mailboxType };
        }

        public void SetCurrentDirectoryToRoot(Guid mailboxKey, LantavoMailboxInfo mailbox)
        {
            // The query has a null parent path, which asks for the root; the callback runs on a
            // thread-pool thread, and on an exception the current directory stays as it was.
            GetRootObjectForMailboxRoot(mailbox.Id, (root, exception) =>
            {
                if (exception == null)
                {
                    SetCurrentDirectory(mailboxKey, root.First());
                }
            });
        }

        /// <summary>
        /// Makes directory the current directory of the helper with the key, which is made for a
        /// new key, and loads its children.
        /// </summary>
        public void SetCurrentDirectory(Guid mailboxKey, LantavoMailboxObject directory)
        {
            // GetOrAdd creates the helper on the first call for a key and reuses it afterwards.
            var helper = _mailboxHelpers.GetOrAdd(mailboxKey, key => new LantavoMailboxHelper(this, key));
            helper.SetCurrentLocation(directory);
            // The old children are cleared before the query so they are not shown while the new
            // ones load.
            helper.ClearChildren();
            // The children are applied on the dispatcher; a failed query passes null, which
            // becomes an empty list.
            GetChildrenForMailboxObject(directory, (children, exception) =>
                LantavoDispatcherHelper.RunNormalPriorityAsync(() => helper.UpdateChildren(children ?? Enumerable.Empty<LantavoMailboxObject>())));
        }

        public void SetCurrentDirectoryToParent(Guid mailboxKey, LantavoMailboxObject directory)
        {
            // The parent is the path up to the last '/': "a/b/c" gives "a/b" with the name "b". A
            // path without '/', or a null path, has the root as its parent.
            var separator = (directory.Path ?? string.Empty).LastIndexOf('/');
            if (separator < 0)
            {
                // Only the mailbox id is set, because the root lookup needs nothing else.
                SetCurrentDirectoryToRoot(mailboxKey, new LantavoMailboxInfo { Id = directory.MailboxId });
                return;
            }
            var path = directory.Path.Substring(0, separator);
            SetCurrentDirectory(mailboxKey, new LantavoMailboxObject { MailboxId = directory.MailboxId, Name = path.Split('/').Last(), Path = path, IsDirectory = true });
        }

        public LantavoMailboxHelper GetMailboxHelper(Guid mailboxKey)
        {
            return _mailboxHelpers.TryGetValue(mailboxKey, out var helper) ? helper : null;
        }

        public bool RemoveMailboxHelper(Guid mailboxKey)
        {
            return _mailboxHelpers.TryRemove(mailboxKey, out _);
        }

        public LantavoMailboxHelper GetMailboxHelperByChildrenObject(object childrenObject)
        {
            return GetMailboxHelper(GetMailboxKeyByChildrenObject(childrenObject));
        }

        public Guid GetMailboxKeyByChildrenObject(object childrenObject)
        {
            // Returns the key of the first helper whose children contain the object, or Guid.Empty
            // when there is none; an object that is not a mailbox object is looked up as null.
            return _mailboxHelpers.FirstOrDefault(x => x.Value.Children.Contains(childrenObject as LantavoMailboxObject)).Key;
        }

        public Guid GetMailboxKeyByMailboxHelper(object mailboxHelper)
        {
            // The match is by reference; Guid.Empty is returned when no helper matches.
            return _mailboxHelpers.FirstOrDefault(x => ReferenceEquals(x.Value, mailboxHelper)).Key;
        }

        /// <summary>
        /// The mailbox's root object; a LantavoMailboxException for a mailbox that the server does not have.
        /// </summary>
        public void GetRootObjectForMailboxRoot(int mailboxId, Action<IEnumerable<LantavoMailboxObject>, LantavoMailboxException> callback)
        {
            // A null parent path stands for the root; children of a directory are asked for with
            // its path, or with an empty string when it has no path.
            GetMailboxObjects(mailboxId, null, callback);
        }

        public void GetChildrenForMailboxObject(LantavoMailboxObject parent, Action<IEnumerable<LantavoMailboxObject>, LantavoMailboxException> callback)
        {
            GetMailboxObjects(parent.MailboxId, parent.Path ?? string.Empty, callback);
        }

        public void EmptyMailbox(int mailboxId)
        {
            CommunicationContext.Execute(service => service.ServiceEmptyMailbox(mailboxId));
        }

        /// <summary>
        /// The server sends the mailbox's files into the folder of targetFile.
        /// </summary>
        public void TransferMailbox(int mailboxId, ILantavoFileInfo targetFile)
        {
            // A fresh request id links this call to the downloads that follow; GetDownloadPath
            // finds the folder only for downloads whose custom id equals it.
            var requestId = Guid.NewGuid();
            // The FullPath is used as the folder that each transferred file's name is combined
            // with.
            _transferFolders[requestId] = targetFile.FullPath;
            CommunicationContext.Execute(service => service.ServiceTransferMailbox(requestId, mailboxId));
        }

        public void CustomFilesToMailbox(Guid requestId, LantavoCustomUploadCategory requestedFileType, int mailboxId, string path)
        {
            CommunicationContext.Execute(service => service.ServiceCustomFilesToMailbox(requestId, requestedFileType, mailboxId, path));
        }

        public void TestMailboxConnection(Guid mailboxHelperKey, int mailboxId)
        {
            CommunicationContext.Execute(service => service.ServiceTestMailboxConnection(mailboxHelperKey, mailboxId));
        }

        public void InvalidateLastValidState(int mailboxId)
        {
            CommunicationContext.Execute(service => service.ServiceInvalidateLastValidState(mailboxId));
        }

        public void TestScanToFileDestinationPath(Guid mailboxKey, LantavoScanSetting scanSetting, string currentNamingSchema, int namingSchemaCounter)
        {
            CommunicationContext.Execute(service => service.ServiceTestScanToFileDestinationPath(mailboxKey, scanSetting, currentNamingSchema, namingSchemaCounter));
        }

        /// <summary>
        /// Tells the server that the browser authentication of the request with this id ended.
        /// </summary>
        public void FinishMailboxAuthenticationNeeded(Guid requestId, bool canceled)
        {
            CommunicationContext.Execute(service => service.ServiceFinishMailboxAuthentication(requestId, canceled));
        }

        public void DispatchAuthorizationCode(Guid requestID, string code)
        {
            CommunicationContext.Execute(service => service.ServiceDispatchAuthorizationCode(requestID, code));
        }

        public void DispatchAuthorizationCompleted(Guid requestID)
        {
            CommunicationContext.Execute(service => service.ServiceDispatchAuthorizationCompleted(requestID));
        }

        public void ServiceCallbackServerFileUploadFinished(Guid requestId, bool success)
        {
            ServerFileUploadFinished.Raise(this, new LantavoServerFileUploadFinishedEventArgs(requestId, success));
        }

        /// <summary>
        /// A file of a mailbox transfer goes into the transfer's folder, under its own name.
        /// </summary>
        public override Tuple<string, bool> GetDownloadPath(Guid interactionId, Guid? customId, LantavoInteractionCategory interactionCategory, ILantavoFileInfoBasic fileInfoBasic)
        {
            // Downloads of other categories, downloads without a custom id, and downloads for an
            // unknown request id are left to the base class.
            if (interactionCategory != LantavoInteractionCategory.MailboxTransfer || customId == null || !_transferFolders.TryGetValue(customId.Value, out var folder))
            {
                return base.GetDownloadPath(interactionId, customId, interactionCategory, fileInfoBasic);
            }
            // Only the file name of the sent path is kept: folder C:\out and a sent file
            // D:\srv\a.pdf give C:\out\a.pdf.
            var path = Path.Combine(folder, Path.GetFileName(fileInfoBasic.FullPath));
            // The path is recorded under the interaction id so that InformDownloadFinished
            // recognizes this download as part of a transfer.
            _transferFilePaths[interactionId] = path;
            return Tuple.Create(path, false);
        }

        /// <summary>
        /// A file that arrived elsewhere (the server's own file, or one named by its fingerprint)
        /// is copied to its path in the transfer's folder. Each file raises ServerFileUploadFinished
        /// with the transfer's request id.
        /// </summary>
        public override bool InformDownloadFinished(Guid interactionId, Guid? customId, LantavoInteractionCategory interactionCategory, bool canceled, string finalFilePath)
        {
            // TryRemove means each interaction is finished once; interactions not recorded by
            // GetDownloadPath go to the base class.
            if (!_transferFilePaths.TryRemove(interactionId, out var path))
            {
                return base.InformDownloadFinished(interactionId, customId, interactionCategory, canceled, finalFilePath);
            }
            var success = !canceled;
            // A canceled download is reported as failed without copying, and a file already at its
            // target path is not copied.
            if (success && finalFilePath != path)
            {
                try
                {
                    // The copy overwrites any file of the same name in the transfer's folder.
                    _fileSystemFactory.CreateFileInfo(finalFilePath).CopyTo(path, true);
                }
                catch (Exception ex)
                {
                    ex.TraceException("Copying {0} to {1} failed.", finalFilePath, path);
                    // A failed copy is traced and reported as failed, not thrown.
                    success = false;
                }
            }
            // customId has a value here, because GetDownloadPath records a path only for downloads
            // that have a custom id.
            ServerFileUploadFinished.Raise(this, new LantavoServerFileUploadFinishedEventArgs(customId.Value, success));
            return success;
        }

        private void GetMailboxObjects(int mailboxId, string parentPath, Action<IEnumerable<LantavoMailboxObject>, LantavoMailboxException> callback)
        {
            // The service call runs on the thread pool, so the caller returns at once and the
            // callback runs on a pool thread.
            Task.Run(() =>
            {
                var objects = CommunicationContext.Execute(service => service.ServiceGetMailboxObjects(mailboxId, parentPath))?.ToList();
                // The callback gets either the objects with a null exception, or null with an
                // exception naming the mailbox and path.
                callback(objects, objects == null ? new LantavoMailboxException(LantavoTracer.Format("Mailbox {0} has no folder '{1}'.", mailboxId, parentPath)) : null);
            });
        }
    }
}
