/*
 * Tests file transfer and mailboxes against the fixture's server, writing its files into a
 * temporary folder owned by each test instance. Helpers write random files and create a
 * folder-type mailbox with a unique name, then wait until the server lists it. Another helper
 * uploads a file to a mailbox and awaits the upload-finished event carrying the same request id.
 * The tests cover packaged uploads and fingerprint lookup, and copying or downloading mailbox
 * content depending on the local file transmission mode. They also cover browsing a mailbox's
 * directories and naming schema, and a transfer wired in process between two assistants that is
 * canceled when the source vanishes.
 */
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using De.Lantavo.Client.Common;
using De.Lantavo.Client.Common.Controllers;
using De.Lantavo.Client.Example;
using De.Lantavo.Common;
using De.Lantavo.Common.FileSystem;
using De.Lantavo.Common.Model;
using Xunit;

namespace De.Lantavo.Client.Tests
{
    /// <summary>
    /// Jobs 11 and 12: file transfer and mailboxes.
    /// </summary>
    public sealed class FileMailboxTests : IClassFixture<LantavoServerFixture>, IDisposable
    {
        private readonly LantavoServerFixture _server;
        /// <summary>
        /// xUnit creates a new instance for each test, so each test gets its own folder. The
        /// constructor creates it and Dispose deletes it with its contents.
        /// </summary>
        private readonly string _folder = Path.Combine(Path.GetTempPath(), "lantavo-tests-" + Guid.NewGuid().ToString("N"));

        public FileMailboxTests(LantavoServerFixture server)
        {
            _server = server;
            Directory.CreateDirectory(_folder);
        }

        public void Dispose()
        {
            Directory.Delete(_folder, true);
        }

        private string NewFile(string name, int size)
        {
            var path = Path.Combine(_folder, name);
            var bytes = new byte[size];
            // Fills the file with random bytes of the requested size; a size of 0 gives an empty
            // file.
            new Random().NextBytes(bytes);
            File.WriteAllBytes(path, bytes);
            return path;
        }

        private static async Task<LantavoMailboxInfo> NewMailboxAsync(LantavoMailboxController mailboxes)
        {
            // The mailbox is only built locally here, and AddOrUpdateListEntry sends it to the
            // server. The helper waits until the server lists it by its unique display name, then
            // returns that listed entry, whose Id the callers use.
            var mailbox = mailboxes.CreateNewMailbox(LantavoMailboxType.Folder);
            mailbox.DisplayName = "mailbox-" + Guid.NewGuid().ToString("N");
            mailboxes.AddOrUpdateListEntry(mailbox);
            Assert.True(await LantavoExampleClient.WaitForAsync(() => mailboxes.AvailableMailboxes.Any(x => x.DisplayName == mailbox.DisplayName)));
            return mailboxes.AllMailboxes.Single(x => x.DisplayName == mailbox.DisplayName);
        }

        private static async Task<bool> PutAsync(LantavoMailboxController mailboxes, int mailboxId, string path)
        {
            // RunContinuationsAsynchronously keeps the awaiting test from resuming inline on the
            // thread that raises the event.
            var result = new TaskCompletionSource<bool>(TaskCreationOptions.RunContinuationsAsynchronously);
            var requestId = Guid.NewGuid();
            // Handlers from earlier calls stay attached to the controller, so matching the request
            // id keeps them from completing this call's task.
            mailboxes.ServerFileUploadFinished += (s, e) =>
            {
                if (e.RequestId == requestId)
                {
                    result.TrySetResult(e.Success);
                }
            };
            mailboxes.CustomFilesToMailbox(requestId, LantavoCustomUploadCategory.ScanFile, mailboxId, path);
            // WaitAsync throws TimeoutException after 20 seconds, so a missing event fails the
            // test instead of hanging it. The result is the event's Success flag, which is false
            // for a file that does not exist.
            return await result.Task.WaitAsync(TimeSpan.FromSeconds(20));
        }

        [Fact]
        public async Task FileGoesUpInPackagesAndIsKnownByItsFingerprint()
        {
            using var client = await _server.LoggedOnClientAsync();
            var transfers = client.FileTransferController;
            // Three full packages plus five bytes need four packages: P, P, P and then 5 bytes.
            // That is why four progress events are expected below, the highest at 100.
            var file = client.FileSystemFactory.CreateFileInfo(NewFile("upload.bin", 3 * LantavoFileTransferAssistant.DefaultPackageSize + 5));
            var progress = new ConcurrentBag<int>();
            var ended = new TaskCompletionSource<bool>(TaskCreationOptions.RunContinuationsAsynchronously);
            transfers.FileUploadSenderEvents.FileTransferProgressChanged += (s, e) => progress.Add(e.ProgressPercentage);
            transfers.FileUploadSenderEvents.FileTransferEnded += (s, e) => ended.TrySetResult(e.Canceled);
            Guid? handedId = null;

            // The callback hands back the interaction id. The assertion right after the call shows
            // it has already run when InitiateFileInteraction returns.
            var interactionId = transfers.InitiateFileInteraction(null, LantavoInteractionCategory.AddInitialData, file, new LantavoFileDetectionOption(Guid.Empty, false), (customId, id) => handedId = id);

            Assert.Equal(interactionId, handedId);
            // The ended event carries Canceled, so false means the upload completed.
            Assert.False(await ended.Task.WaitAsync(TimeSpan.FromSeconds(30)));
            Assert.Equal(4, progress.Count);
            Assert.Equal(100, progress.Max());
            // After the upload the server knows this file's fingerprint. Asked which of the two
            // fingerprints still need an upload, it returns only the unknown one.
            Assert.Equal(new[] { "unknown" }, transfers.RequestFileUpload(null, LantavoInteractionCategory.MailboxTransfer, new[] { file.Fingerprint, "unknown" }, true, false));

            var reply = new TaskCompletionSource<bool>(TaskCreationOptions.RunContinuationsAsynchronously);
            transfers.FileInteractionReplyProcessed += (s, e) => reply.TrySetResult(e.TransferNeeded);
            // The same file is offered a second time, and the server's reply says no transfer is
            // needed.
            transfers.InitiateFileInteraction(null, LantavoInteractionCategory.AddInitialData, file, null, null);
            Assert.False(await reply.Task.WaitAsync(TimeSpan.FromSeconds(20)));

            // A file that does not exist is rejected at once with FileNotFoundException, not
            // through an event.
            Assert.Throws<FileNotFoundException>(() => transfers.InitiateFileInteraction(null, LantavoInteractionCategory.AddInitialData,
                client.FileSystemFactory.CreateFileInfo(Path.Combine(_folder, "missing.bin")), null, null));
        }

        [Fact]
        public async Task MailboxContentIsDownloadedOrCopiedIntoTheTransferFolder()
        {
            using var client = await _server.LoggedOnClientAsync();
            var mailboxes = client.MailboxController;
            var mailbox = await NewMailboxAsync(mailboxes);
            var source = NewFile("scan.bin", 100000);
            Assert.True(await PutAsync(mailboxes, mailbox.Id, source));
            var downloads = 0;
            client.FileTransferController.FileDownloadReceiverEvents.FileTransferEnded += (s, e) => downloads++;

            var copied = Path.Combine(_folder, "copied");
            // With the connection setting as the client starts, the mailbox content is copied into
            // the target folder. The download counter staying at zero shows no download took
            // place.
            mailboxes.TransferMailbox(mailbox.Id, client.FileSystemFactory.CreateFileInfo(copied));
            Assert.True(await LantavoExampleClient.WaitForAsync(() => File.Exists(Path.Combine(copied, "scan.bin")), 20));
            Assert.Equal(0, downloads);

            ((LantavoClientConnectionSetting)client.ConnectionController.ConnectionSetting).LocalFileTransmissionMode = LantavoLocalFileTransmissionMode.NoLocalFileAccess;
            // After switching to NoLocalFileAccess, the same transfer goes through a download and
            // raises exactly one FileTransferEnded on the receiver events.
            var downloaded = Path.Combine(_folder, "downloaded");
            mailboxes.TransferMailbox(mailbox.Id, client.FileSystemFactory.CreateFileInfo(downloaded));
            Assert.True(await LantavoExampleClient.WaitForAsync(() => File.Exists(Path.Combine(downloaded, "scan.bin")), 30));
            Assert.Equal(1, downloads);
            // The downloaded copy must equal the uploaded source byte for byte.
            Assert.Equal(File.ReadAllBytes(source), File.ReadAllBytes(Path.Combine(downloaded, "scan.bin")));
            // The download went to the fingerprint-named file of the folder, which a later transfer finds.
            var fingerprint = client.FileSystemFactory.CreateFileInfo(source).Fingerprint;
            // Next to scan.bin, the folder must also hold a file named by the source's fingerprint
            // with an upper-case BIN extension.
            Assert.True(File.Exists(Path.Combine(downloaded, fingerprint + ".BIN")));
        }

        [Fact]
        public async Task MailboxIsBrowsedFilledAndNamesItsFiles()
        {
            using var client = await _server.LoggedOnClientAsync();
            var mailboxes = client.MailboxController;
            var mailbox = await NewMailboxAsync(mailboxes);
            // The first upload succeeds. The second, for a file never written, reports false
            // through the event instead of throwing.
            Assert.True(await PutAsync(mailboxes, mailbox.Id, NewFile("a.txt", 10)));
            Assert.False(await PutAsync(mailboxes, mailbox.Id, Path.Combine(_folder, "missing.txt")));
            // The subdirectory is made directly in the mailbox's folder on disk, so the root
            // listing holds two children: this directory and the uploaded file.
            Directory.CreateDirectory(Path.Combine(mailbox.Path, "sub"));

            var key = Guid.NewGuid();
            mailboxes.SetCurrentDirectoryToRoot(key, mailbox);
            // The helper for this fresh key is filled asynchronously, so the test polls until both
            // children are listed.
            Assert.True(await LantavoExampleClient.WaitForAsync(() => mailboxes.GetMailboxHelper(key)?.Children.Count == 2));
            var helper = mailboxes.GetMailboxHelper(key);
            // Here the directory is listed before the file.
            Assert.Equal(new[] { "sub", "a.txt" }, helper.Children.Select(x => x.Name));
            var sub = helper.Children[0];
            // A child object maps back to the key of the helper that listed it.
            Assert.Equal(key, mailboxes.GetMailboxKeyByChildrenObject(sub));
            mailboxes.SetCurrentDirectory(key, sub);
            // ChildrenPending must also be false, so an empty list means the empty subdirectory
            // was read, not that the listing is still on its way.
            Assert.True(await LantavoExampleClient.WaitForAsync(() => helper.CurrentDirectory.Path == "sub" && !helper.ChildrenPending && helper.Children.Count == 0));
            mailboxes.SetCurrentDirectoryToParent(key, helper.CurrentDirectory);
            Assert.True(await LantavoExampleClient.WaitForAsync(() => helper.CurrentDirectory.Path == string.Empty && helper.Children.Count == 2));

            var unknown = new TaskCompletionSource<LantavoMailboxException>(TaskCreationOptions.RunContinuationsAsynchronously);
            // No mailbox has id -1, so the callback receives an exception instead of root objects.
            mailboxes.GetRootObjectForMailboxRoot(-1, (objects, exception) => unknown.TrySetResult(exception));
            Assert.NotNull(await unknown.Task.WaitAsync(TimeSpan.FromSeconds(20)));

            // With the counter at 0, the schema 'scan_###' expands to 'scan_000'. The expansion
            // then raises the mailbox's counter to 1 on the server, which the next line waits for.
            Assert.Equal("scan_000", helper.ExpandNamingSchema(mailbox, "scan_###"));
            Assert.True(await LantavoExampleClient.WaitForAsync(() => mailboxes.AllMailboxes.Single(x => x.Id == mailbox.Id).NamingSchemaCounter == 1));
            // A schema without '#' comes back unchanged.
            Assert.Equal("plain", helper.ExpandNamingSchema(mailboxes.AllMailboxes.Single(x => x.Id == mailbox.Id), "plain"));

            // The check runs right after the call, so the mailbox folder must hold no files once
            // EmptyMailbox returns; the subdirectory is not counted by GetFiles.
            mailboxes.EmptyMailbox(mailbox.Id);
            Assert.Empty(Directory.GetFiles(mailbox.Path));
        }

        [Fact]
        public async Task TransferOfAFileThatCannotBeReadIsCanceledOnBothSides()
        {
            // No server takes part here. Two assistants are wired together through receiver
            // proxies, and each delegate of the sender's proxy forwards to the matching handler of
            // the receiver.
            var fileSystem = new LantavoFileSystemFactory();
            var target = Path.Combine(_folder, "received.bin");
            var finished = new TaskCompletionSource<bool>(TaskCreationOptions.RunContinuationsAsynchronously);
            // The receiver's proxy delegates are empty, since only the sender calls out.
            var receiver = new LantavoFileTransferAssistant(new LantavoFileReceiverProxy((r, i, c, k, f, o) => { }, (r, i, c) => { }, (r, i, c) => { }, (r, i, c) => { }, (r, i, c, p) => { }), fileSystem, -1);
            var sender = new LantavoFileTransferAssistant(new LantavoFileReceiverProxy(
                (r, id, c, k, f, o) => receiver.HandleInitiateSaveFile(id, c, target, f.Size, canceled => finished.TrySetResult(canceled)),
                (r, id, c) => receiver.HandleBeginSaveFile(id),
                (r, id, c) => receiver.HandleEndSaveFile(id),
                (r, id, c) => receiver.HandleCancelSaveFile(id),
                (r, id, c, p) => receiver.HandleSaveFilePackage(id, p)), fileSystem, -1);
            var source = fileSystem.CreateFileInfo(NewFile("vanishing.bin", 1000));
            var ended = new TaskCompletionSource<bool>(TaskCreationOptions.RunContinuationsAsynchronously);
            sender.FileUploadSenderEvents.FileTransferEnded += (s, e) => ended.TrySetResult(e.Canceled);

            // The interaction starts while the file exists, and the file is deleted before the
            // reply arrives, so reading it fails once the transfer begins.
            var interactionId = sender.InitiateFileInteraction(Guid.Empty, null, LantavoInteractionCategory.JobTransfer, LantavoFileInfoBasic.CreateFrom(source), null, null);
            File.Delete(source.FullPath);
            // Plays the peer's reply that a transfer is needed; true means the interaction id was
            // known.
            Assert.True(sender.HandleProcessFileInteractionReply(interactionId, true));

            // Both sides must report cancellation: the sender's ended event and the receiver's
            // completion callback given to HandleInitiateSaveFile. No target file may remain.
            Assert.True(await ended.Task.WaitAsync(TimeSpan.FromSeconds(10)));
            Assert.True(await finished.Task.WaitAsync(TimeSpan.FromSeconds(10)));
            Assert.False(File.Exists(target));
            // A reply for an id that was never initiated returns false.
            Assert.False(sender.HandleProcessFileInteractionReply(Guid.NewGuid(), true));
        }
    }
}
