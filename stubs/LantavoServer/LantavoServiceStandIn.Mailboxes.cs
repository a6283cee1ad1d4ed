// Stand-in for the Lantavo server: mailboxes. A mailbox is a folder of the server; one without a
// folder of its own gets one in the server's temporary folder. The server needs no authentication
// for its folders, so it answers connection tests, path tests and authentication steps by writing
// them to its console only.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using De.Lantavo.Common;
using De.Lantavo.Common.Model;

namespace De.Lantavo.StandIn
{
    public sealed partial class LantavoServiceStandIn
    {
        private static readonly List<LantavoMailboxInfo> Mailboxes = new List<LantavoMailboxInfo>();

        public IEnumerable<LantavoMailboxInfo> ServiceGetMailboxes() => Get(Mailboxes);

        public void ServiceAddUpdateMailboxes(IEnumerable<LantavoMailboxInfo> entries)
        {
            lock (Sync)
            {
                foreach (var entry in entries)
                {
                    Save(Mailboxes, entry, x => x.Id, (x, id) => x.Id = id);
                    entry.Path = string.IsNullOrEmpty(entry.Path) ? Path.Combine(StoreFolder, "mailboxes", entry.Id.ToString()) : entry.Path;
                    Directory.CreateDirectory(entry.Path);
                }
            }
            InformChanges(LantavoChanges.Mailboxes);
        }

        public IEnumerable<LantavoMailboxObject> ServiceGetMailboxObjects(int mailboxId, string parentPath)
        {
            var mailbox = FindMailbox(mailboxId);
            if (mailbox == null)
            {
                return null;
            }
            if (parentPath == null)
            {
                return new[] { new LantavoMailboxObject { MailboxId = mailboxId, Name = mailbox.DisplayName, Path = string.Empty, IsDirectory = true } };
            }
            var folder = new DirectoryInfo(Path.Combine(mailbox.Path, parentPath));
            if (!folder.Exists)
            {
                return null;
            }
            return folder.GetFileSystemInfos().OrderBy(x => x is FileInfo).ThenBy(x => x.Name).Select(x => new LantavoMailboxObject
            {
                MailboxId = mailboxId,
                Name = x.Name,
                Path = parentPath.Length == 0 ? x.Name : parentPath + "/" + x.Name,
                IsDirectory = x is DirectoryInfo,
                Size = (x as FileInfo)?.Length ?? 0
            }).ToList();
        }

        public void ServiceEmptyMailbox(int mailboxId)
        {
            foreach (var file in MailboxFiles(mailboxId))
            {
                File.Delete(file);
            }
        }

        public void ServiceTransferMailbox(Guid requestId, int mailboxId)
        {
            Send(MailboxFiles(mailboxId), requestId, LantavoInteractionCategory.MailboxTransfer);
        }

        public void ServiceCustomFilesToMailbox(Guid requestId, LantavoCustomUploadCategory requestedFileType, int mailboxId, string path)
        {
            var mailbox = FindMailbox(mailboxId);
            var callback = _callback;
            Task.Run(() =>
            {
                var success = mailbox != null && File.Exists(path);
                if (success)
                {
                    File.Copy(path, Path.Combine(mailbox.Path, Path.GetFileName(path)), true);
                }
                Console.WriteLine($"{requestedFileType} {path} into mailbox {mailboxId}: {success}");
                callback.ServiceCallbackServerFileUploadFinished(requestId, success);
            });
        }

        public void ServiceTestMailboxConnection(Guid mailboxHelperKey, int mailboxId) => Console.WriteLine($"Mailbox {mailboxId} is a folder of the server; nothing to test.");

        public void ServiceInvalidateLastValidState(int mailboxId) => Console.WriteLine($"Mailbox {mailboxId} keeps no valid state.");

        public void ServiceTestScanToFileDestinationPath(Guid mailboxKey, LantavoScanSetting scanSetting, string currentNamingSchema, int namingSchemaCounter)
            => Console.WriteLine($"Scan-to-file paths are not tested here ({currentNamingSchema}, {namingSchemaCounter}).");

        public void ServiceFinishMailboxAuthentication(Guid requestId, bool canceled) => Console.WriteLine($"No mailbox authentication {requestId} to finish.");

        public void ServiceDispatchAuthorizationCode(Guid requestId, string code) => Console.WriteLine($"No mailbox authentication {requestId} waits for a code.");

        public void ServiceDispatchAuthorizationCompleted(Guid requestId) => Console.WriteLine($"No mailbox authentication {requestId} to complete.");

        private static LantavoMailboxInfo FindMailbox(int mailboxId)
        {
            lock (Sync)
            {
                return Mailboxes.FirstOrDefault(x => x.Id == mailboxId);
            }
        }

        private static IEnumerable<string> MailboxFiles(int mailboxId)
        {
            var mailbox = FindMailbox(mailboxId);
            return mailbox == null ? Enumerable.Empty<string>() : Directory.GetFiles(mailbox.Path);
        }
    }
}
