/*
 * Carries out the example program's file-transfer and mailbox commands. Each case sends a request
 * through the client's file transfer or mailbox controller, then polls until the result shows up
 * in an event or in the controller's lists, and prints it. Replies arrive asynchronously, so most
 * cases subscribe to an event or take a snapshot of the state before sending the request. A
 * command not handled here yields null; otherwise the returned number is the command's exit code.
 */
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using De.Lantavo.Client.Common;
using De.Lantavo.Client.Common.Controllers;
using De.Lantavo.Common;
using De.Lantavo.Common.FileSystem;
using De.Lantavo.Common.Model;

namespace De.Lantavo.Client.Example
{
    /// <summary>
    /// Jobs 11 and 12: file transfer and mailboxes.
    /// </summary>
    public static partial class Program
    {
        private static async Task<int?> RunFileCommandAsync(LantavoExampleClient client, string command, string[] arguments)
        {
            var transfers = client.FileTransferController;
            var mailboxes = client.MailboxController;
            switch (command)
            {
                case "upload":
                    var file = client.FileSystemFactory.CreateFileInfo(arguments[0]);
                    // RunContinuationsAsynchronously keeps code waiting on this task from running
                    // inline inside the controller's event handler that sets the result.
                    var ended = new TaskCompletionSource<string>(TaskCreationOptions.RunContinuationsAsynchronously);
                    // Subscribed before the interaction starts, so a quick reply is not missed.
                    // When no transfer is needed, this reply alone ends the wait.
                    transfers.FileInteractionReplyProcessed += (s, e) =>
                    {
                        if (!e.TransferNeeded)
                        {
                            ended.TrySetResult("The server has the file already.");
                        }
                    };
                    // Whichever handler fires first sets the message. TrySetResult ignores any
                    // later attempt.
                    transfers.FileUploadSenderEvents.FileTransferEnded += (s, e) => ended.TrySetResult(e.Canceled ? "Upload canceled." : $"Uploaded {file.FullPath}: {file.Size} bytes, fingerprint {file.Fingerprint}");
                    try
                    {
                        // A missing file surfaces from this call as FileNotFoundException, which
                        // is reported and gives exit code 1.
                        transfers.InitiateFileInteraction(null, LantavoInteractionCategory.AddInitialData, file, new LantavoFileDetectionOption(Guid.Empty, false), null);
                    }
                    catch (FileNotFoundException exception)
                    {
                        Console.WriteLine(exception.Message + " " + exception.FileName);
                        return 1;
                    }
                    // Polls the task's completion rather than awaiting it, so this wait runs
                    // through WaitAndSayAsync like the other commands.
                    return await WaitAndSayAsync(() => ended.Task.IsCompleted, () => ended.Task.Result);
                case "request":
                    // The call's result is taken as the names the server does not know, and the
                    // remaining arguments as the names it has. ToList fixes the result once,
                    // because it is read twice below.
                    var unknown = transfers.RequestFileUpload(null, LantavoInteractionCategory.MailboxTransfer, arguments, true, false).ToList();
                    Console.WriteLine("The server has: " + string.Join(", ", arguments.Except(unknown)));
                    Console.WriteLine("Unknown to the server: " + string.Join(", ", unknown));
                    return 0;
                case "mailboxes":
                    Console.WriteLine("Types: " + string.Join(", ", mailboxes.AvailableMailboxModules));
                    foreach (var mailbox in mailboxes.AllMailboxes)
                    {
                        // A mailbox listed in AllMailboxes but missing from AvailableMailboxes is
                        // marked "not available".
                        Console.WriteLine($"Mailbox {mailbox.Id}: {mailbox.DisplayName} ({mailbox.MailboxType}, counter {mailbox.NamingSchemaCounter}){(mailboxes.AvailableMailboxes.Contains(mailbox) ? "" : " (not available)")}: {mailbox.Path}");
                    }
                    return 0;
                case "mailbox-add":
                    // The new folder mailbox goes to the server through AddOrUpdateListEntry. The
                    // wait ends once an entry with the given name appears, and the message prints
                    // every mailbox of that name with its id and path.
                    var added = mailboxes.CreateNewMailbox(LantavoMailboxType.Folder);
                    added.DisplayName = arguments[0];
                    mailboxes.AddOrUpdateListEntry(added);
                    return await WaitAndSayAsync(() => mailboxes.AllMailboxes.Any(x => x.DisplayName == arguments[0]),
                        () => "Mailbox added: " + string.Join(", ", mailboxes.AllMailboxes.Where(x => x.DisplayName == arguments[0]).Select(x => $"{x.Id} {x.Path}")));
                case "mailbox-browse":
                    // A fresh key gives this browse its own mailbox helper, with its own current
                    // directory.
                    var key = Guid.NewGuid();
                    var browsed = mailboxes.AllMailboxes.FirstOrDefault(x => x.Id == int.Parse(arguments[0]));
                    if (browsed == null)
                    {
                        // For an id not in the list, the root request is still sent so its
                        // callback prints the error. The one-second delay gives that reply time to
                        // arrive before the method returns.
                        mailboxes.GetRootObjectForMailboxRoot(int.Parse(arguments[0]), (root, exception) => Console.WriteLine(exception.Message));
                        await Task.Delay(1000);
                        return 1;
                    }
                    if (arguments.Length > 1)
                    {
                        // A subfolder is given by its path inside the mailbox, and that argument
                        // is used as both its name and its path.
                        mailboxes.SetCurrentDirectory(key, new LantavoMailboxObject { MailboxId = browsed.Id, Name = arguments[1], Path = arguments[1], IsDirectory = true });
                    }
                    else
                    {
                        mailboxes.SetCurrentDirectoryToRoot(key, browsed);
                    }
                    // The path the helper is expected to report. The root's path is the empty
                    // string.
                    var path = arguments.ElementAtOrDefault(1) ?? string.Empty;
                    await ShowDirectoryAsync(mailboxes, key, path);
                    // Moves the same helper one level up from the folder just shown.
                    mailboxes.SetCurrentDirectoryToParent(key, mailboxes.GetMailboxHelper(key).CurrentDirectory);
                    Console.Write("Parent: ");
                    // The expected parent path drops the last '/'-separated part: for "a/b" it is
                    // "a", and for "a" or the root it is empty.
                    return await ShowDirectoryAsync(mailboxes, key, path.Contains('/') ? path.Substring(0, path.LastIndexOf('/')) : string.Empty);
                case "mailbox-put":
                    var results = new ConcurrentDictionary<Guid, bool>();
                    // The handler records each upload's outcome under its request id.
                    mailboxes.ServerFileUploadFinished += (s, e) => results[e.RequestId] = e.Success;
                    // Each file path after the mailbox id gets its own request id, so each outcome
                    // can be matched to its file.
                    var requests = arguments.Skip(1).ToDictionary(x => Guid.NewGuid());
                    foreach (var request in requests)
                    {
                        mailboxes.CustomFilesToMailbox(request.Key, LantavoCustomUploadCategory.ScanFile, int.Parse(arguments[0]), request.Value);
                    }
                    // Done only when every request id has an outcome. The message marks each file
                    // as put into the mailbox or failed.
                    return await WaitAndSayAsync(() => requests.Keys.All(results.ContainsKey),
                        () => string.Join(Environment.NewLine, requests.Select(x => $"{x.Value}: {(results[x.Key] ? "put into the mailbox" : "failed")}")));
                case "mailbox-transfer":
                    var source = mailboxes.AllMailboxes.SingleOrDefault(x => x.Id == int.Parse(arguments[0]));
                    if (source == null)
                    {
                        return Unknown("mailbox", arguments[0]);
                    }
                    // Counts the files in the source mailbox's folder on this machine, which gives
                    // the number of upload-finished events to expect.
                    var count = Directory.GetFiles(source.Path).Length;
                    // With "download", the connection setting is switched to no local file access.
                    // The download count below then shows how many files came over the connection.
                    if (arguments.Contains("download"))
                    {
                        ((LantavoClientConnectionSetting)client.ConnectionController.ConnectionSetting).LocalFileTransmissionMode = LantavoLocalFileTransmissionMode.NoLocalFileAccess;
                    }
                    var received = new ConcurrentBag<bool>();
                    var downloads = 0;
                    // Each finished upload adds its success flag. The count, not the flags, ends
                    // the wait, so failed uploads count too.
                    mailboxes.ServerFileUploadFinished += (s, e) => received.Add(e.Success);
                    transfers.FileDownloadReceiverEvents.FileTransferEnded += (s, e) => downloads++;
                    mailboxes.TransferMailbox(source.Id, client.FileSystemFactory.CreateFileInfo(arguments[1]));
                    // The stand-in's Mono sends a file to the client at about 80 KB a second.
                    await LantavoExampleClient.WaitForAsync(() => received.Count == count, 120);
                    // Checks the same count again after the long wait. The message counts the
                    // successes and lists the target folder's file names in order.
                    return await WaitAndSayAsync(() => received.Count == count,
                        () => $"Transferred {received.Count(x => x)} of {count} files to {arguments[1]}, {downloads} of them downloaded: " + string.Join(", ", Directory.GetFiles(arguments[1]).Select(Path.GetFileName).OrderBy(x => x)));
                case "mailbox-empty":
                    // The confirmation is printed right after the request is sent, without waiting
                    // for the server.
                    mailboxes.EmptyMailbox(int.Parse(arguments[0]));
                    Console.WriteLine("Mailbox emptied: " + arguments[0]);
                    return 0;
                case "naming-schema":
                    var named = mailboxes.AllMailboxes.SingleOrDefault(x => x.Id == int.Parse(arguments[0]));
                    if (named == null)
                    {
                        return Unknown("mailbox", arguments[0]);
                    }
                    // Read before expansion, so the message can show the counter value that was
                    // used and whether the mailbox's stored counter moved on.
                    var counter = named.NamingSchemaCounter;
                    var expanded = new LantavoMailboxHelper(mailboxes, Guid.NewGuid()).ExpandNamingSchema(named, arguments[1]);
                    // Done when the stored counter has risen by exactly one, or at once when the
                    // expansion equals the schema text as given.
                    return await WaitAndSayAsync(() => mailboxes.AllMailboxes.Single(x => x.Id == named.Id).NamingSchemaCounter == counter + 1 || expanded == arguments[1],
                        () => $"{arguments[1]} with counter {counter}: {expanded}; the mailbox's counter is {mailboxes.AllMailboxes.Single(x => x.Id == named.Id).NamingSchemaCounter}");
                default:
                    return null;
            }
        }

        private static async Task<int> ShowDirectoryAsync(ILantavoMailboxController mailboxes, Guid key, string path)
        {
            // Waits until the helper for this key reports the expected path and no pending child
            // listing, so Children is complete when printed.
            await LantavoExampleClient.WaitForAsync(() => mailboxes.GetMailboxHelper(key) is LantavoMailboxHelper helper && helper.CurrentDirectory?.Path == path && !helper.ChildrenPending);
            var current = mailboxes.GetMailboxHelper(key);
            // Folders are shown with a trailing '/', and files with their size in bytes.
            Console.WriteLine($"Folder '{current.CurrentDirectory.Path}' ({current.CurrentDirectory.Name}): " + string.Join(", ", current.Children.Select(x => x.IsDirectory ? x.Name + "/" : $"{x.Name} ({x.Size} bytes)")));
            return 0;
        }
    }
}
