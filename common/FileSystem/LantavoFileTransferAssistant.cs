/*
 * Moves files between two sides in packages. As sender, InitiateFileInteraction records a transfer
 * in _sending and offers the file through the receiver proxy. When
 * HandleProcessFileInteractionReply hears that the file is needed, Send runs on a pool thread and
 * streams the begin, the packages and the end through the proxy. As receiver,
 * HandleInitiateSaveFile records a transfer in _receiving, and the begin, package, end and cancel
 * handlers work on it under a lock on the Transfer. Whichever call first sees all bytes and the
 * end finishes the transfer, and each direction reports its course through its own Events object.
 */
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Linq;
using System.Threading.Tasks;

namespace De.Lantavo.Common.FileSystem
{
    /// <summary>
    /// The receiving side of a file transfer as the sender reaches it: client and server each
    /// reach the other through one.
    /// </summary>
    public interface ILantavoFileReceiverProxy
    {
        /// <summary>
        /// Returns nothing; the receiver's answer comes back separately and is handled in
        /// HandleProcessFileInteractionReply.
        /// </summary>
        void InitiateFileInteraction(Guid receiverId, Guid interactionId, Guid? customId, LantavoInteractionCategory interactionCategory, ILantavoFileInfoBasic fileInfoBasic, LantavoFileDetectionOption fileDetectionOption);

        void BeginSaveFile(Guid receiverId, Guid interactionId, Guid? customId);

        void EndSaveFile(Guid receiverId, Guid interactionId, Guid? customId);

        void CancelSaveFile(Guid receiverId, Guid interactionId, Guid? customId);

        /// <summary>
        /// package holds the 8-byte offset of its data in the file, followed by the data bytes, as
        /// Send builds it.
        /// </summary>
        void SaveFilePackage(Guid receiverId, Guid interactionId, Guid? customId, byte[] package);
    }

    /// <summary>
    /// A receiver proxy whose steps are the given actions.
    /// </summary>
    public sealed class LantavoFileReceiverProxy : ILantavoFileReceiverProxy
    {
        private readonly Action<Guid, Guid, Guid?, LantavoInteractionCategory, ILantavoFileInfoBasic, LantavoFileDetectionOption> _initiateFileInteraction;
        private readonly Action<Guid, Guid, Guid?> _beginSaveFile;
        private readonly Action<Guid, Guid, Guid?> _endSaveFile;
        private readonly Action<Guid, Guid, Guid?> _cancelSaveFile;
        private readonly Action<Guid, Guid, Guid?, byte[]> _saveFilePackage;

        /// <summary>
        /// Each method below forwards its arguments unchanged to the matching action stored here.
        /// </summary>
        public LantavoFileReceiverProxy(Action<Guid, Guid, Guid?, LantavoInteractionCategory, ILantavoFileInfoBasic, LantavoFileDetectionOption> initiateFileInteraction,
            Action<Guid, Guid, Guid?> beginSaveFile, Action<Guid, Guid, Guid?> endSaveFile, Action<Guid, Guid, Guid?> cancelSaveFile, Action<Guid, Guid, Guid?, byte[]> saveFilePackage)
        {
            _initiateFileInteraction = initiateFileInteraction;
            _beginSaveFile = beginSaveFile;
            _endSaveFile = endSaveFile;
            _cancelSaveFile = cancelSaveFile;
            _saveFilePackage = saveFilePackage;
        }

        public void InitiateFileInteraction(Guid receiverId, Guid interactionId, Guid? customId, LantavoInteractionCategory interactionCategory, ILantavoFileInfoBasic fileInfoBasic, LantavoFileDetectionOption fileDetectionOption)
            => _initiateFileInteraction(receiverId, interactionId, customId, interactionCategory, fileInfoBasic, fileDetectionOption);

        public void BeginSaveFile(Guid receiverId, Guid interactionId, Guid? customId) => _beginSaveFile(receiverId, interactionId, customId);

        public void EndSaveFile(Guid receiverId, Guid interactionId, Guid? customId) => _endSaveFile(receiverId, interactionId, customId);

        public void CancelSaveFile(Guid receiverId, Guid interactionId, Guid? customId) => _cancelSaveFile(receiverId, interactionId, customId);

        public void SaveFilePackage(Guid receiverId, Guid interactionId, Guid? customId, byte[] package) => _saveFilePackage(receiverId, interactionId, customId, package);
    }

    /// <summary>
    /// The course of the transfers in one direction. UploadId is the interaction id.
    /// </summary>
    public interface ILantavoFileTransferEvents
    {
        event EventHandler<LantavoFileTransferInitiatedEventArgs> FileTransferInitiated;

        event EventHandler<LantavoFileTransferBegunEventArgs> FileTransferBegun;

        /// <summary>
        /// Raised when a transfer is finished or canceled; a reply that the file is not needed
        /// drops the sending entry without raising it.
        /// </summary>
        event EventHandler<LantavoFileTransferEndedEventArgs> FileTransferEnded;

        /// <summary>
        /// Raised on the sender after each package it sends and on the receiver after each package
        /// it writes.
        /// </summary>
        event EventHandler<LantavoFileTransferProgressChangedEventArgs> FileTransferProgressChanged;
    }

    /// <summary>
    /// The other transfer event args derive from this one, so a handler of any of them finds the
    /// transfer by UploadId.
    /// </summary>
    public class LantavoFileTransferInitiatedEventArgs : EventArgs
    {
        public LantavoFileTransferInitiatedEventArgs(Guid uploadId)
        {
            UploadId = uploadId;
        }

        public Guid UploadId { get; }
    }

    public class LantavoFileTransferBegunEventArgs : LantavoFileTransferInitiatedEventArgs
    {
        public LantavoFileTransferBegunEventArgs(Guid uploadId)
            : base(uploadId)
        {
        }
    }

    public class LantavoFileTransferEndedEventArgs : LantavoFileTransferInitiatedEventArgs
    {
        public LantavoFileTransferEndedEventArgs(Guid uploadId, bool canceled)
            : base(uploadId)
        {
            Canceled = canceled;
        }

        /// <summary>
        /// True when Send failed, when the sender canceled, or when Dispose ended a transfer still
        /// being received.
        /// </summary>
        public bool Canceled { get; }
    }

    public class LantavoFileTransferProgressChangedEventArgs : LantavoFileTransferInitiatedEventArgs
    {
        public LantavoFileTransferProgressChangedEventArgs(Guid uploadId, int progressPercentage)
            : base(uploadId)
        {
            ProgressPercentage = progressPercentage;
        }

        /// <summary>
        /// Comes from Percentage: bytes done times 100 divided by the size, truncated, or 100 for a
        /// size of 0 or less.
        /// </summary>
        public int ProgressPercentage { get; }
    }

    /// <summary>
    /// The receiver's answer whether it needs the file of an interaction sent.
    /// </summary>
    public class LantavoFileInteractionReplyProcessedEventArgs : EventArgs
    {
        public LantavoFileInteractionReplyProcessedEventArgs(Guid uploadId, Guid? customId, bool transferNeeded)
        {
            UploadId = uploadId;
            CustomId = customId;
            TransferNeeded = transferNeeded;
        }

        public Guid UploadId { get; }

        public Guid? CustomId { get; }

        public bool TransferNeeded { get; }
    }

    public interface ILantavoFileTransferAssistant : IDisposable
    {
        ILantavoFileTransferEvents FileUploadSenderEvents { get; }

        ILantavoFileTransferEvents FileDownloadReceiverEvents { get; }

        Guid InitiateFileInteraction(Guid receiverId, Guid? customId, LantavoInteractionCategory interactionCategory, ILantavoFileInfoBasic fileInfoBasic, LantavoFileDetectionOption fileDetectionOption, Action<Guid?, Guid> handleInteractionId);

        bool HandleProcessFileInteractionReply(Guid interactionId, bool transferNeeded);

        void HandleInitiateSaveFile(Guid interactionId, Guid? customId, string filePath, long size, Action<bool> finishSaveFile);

        void HandleBeginSaveFile(Guid interactionId);

        void HandleEndSaveFile(Guid interactionId);

        void HandleCancelSaveFile(Guid interactionId);

        void HandleSaveFilePackage(Guid interactionId, byte[] package);
    }

    /// <summary>
    /// Sends files in packages to receivers through a receiver proxy, and saves the files that a
    /// sender sends to this side. A file is sent once its receiver replies that it needs it; a
    /// file that cannot be read is canceled, and a canceled file is deleted by its receiver. Each
    /// package starts with the 8 bytes of its offset in the file, so that the receiver saves it in
    /// its place even when callbacks are handled out of order; a file ends once all of its bytes
    /// and its end have arrived.
    /// </summary>
    public sealed class LantavoFileTransferAssistant : ILantavoFileTransferAssistant
    {
        /// <summary>
        /// 64 KiB of file data per package; each package sent is 8 bytes longer because of its
        /// offset.
        /// </summary>
        public const int DefaultPackageSize = 64 * 1024;

        private readonly ILantavoFileReceiverProxy _receiverProxy;
        private readonly ILantavoFileSystemFactory _fileSystemFactory;
        private readonly int _packageSize;
        /// <summary>
        /// Transfers this side offers or sends, by interaction id. An entry lives from
        /// InitiateFileInteraction until the reply says the file is not needed or Send ends.
        /// </summary>
        private readonly ConcurrentDictionary<Guid, Transfer> _sending = new ConcurrentDictionary<Guid, Transfer>();
        /// <summary>
        /// Transfers this side saves, by interaction id. An entry lives from HandleInitiateSaveFile
        /// until FinishReceiving removes it.
        /// </summary>
        private readonly ConcurrentDictionary<Guid, Transfer> _receiving = new ConcurrentDictionary<Guid, Transfer>();
        /// <summary>
        /// Sender and receiver events are kept apart, so a side that both sends and receives can
        /// tell the directions.
        /// </summary>
        private readonly Events _senderEvents = new Events();
        private readonly Events _receiverEvents = new Events();

        /// <summary>
        /// packageSize is the number of bytes of each package; -1 takes DefaultPackageSize.
        /// </summary>
        public LantavoFileTransferAssistant(ILantavoFileReceiverProxy receiverProxy, ILantavoFileSystemFactory fileSystemFactory, int packageSize)
        {
            _receiverProxy = receiverProxy ?? throw new ArgumentNullException(nameof(receiverProxy));
            _fileSystemFactory = fileSystemFactory ?? throw new ArgumentNullException(nameof(fileSystemFactory));
            // Any value of zero or less, not only -1, falls back to DefaultPackageSize.
            _packageSize = packageSize > 0 ? packageSize : DefaultPackageSize;
        }

        public ILantavoFileTransferEvents FileUploadSenderEvents => _senderEvents;

        public ILantavoFileTransferEvents FileDownloadReceiverEvents => _receiverEvents;

        /// <summary>
        /// Offers the file to the receiver; the interaction id is handed to handleInteractionId
        /// before the receiver can reply. Throws FileNotFoundException for a file that does not exist.
        /// </summary>
        public Guid InitiateFileInteraction(Guid receiverId, Guid? customId, LantavoInteractionCategory interactionCategory, ILantavoFileInfoBasic fileInfoBasic, LantavoFileDetectionOption fileDetectionOption, Action<Guid?, Guid> handleInteractionId)
        {
            // The factory may throw LantavoPathException for a bad path before the existence check
            // runs.
            var file = _fileSystemFactory.CreateFileInfo(fileInfoBasic.FullPath);
            if (!file.Exists)
            {
                throw new FileNotFoundException("The file to send does not exist.", fileInfoBasic.FullPath);
            }
            var interactionId = Guid.NewGuid();
            // The entry is stored before the offer goes out, so a reply that arrives at once, even
            // before this method returns, finds it.
            _sending[interactionId] = new Transfer { ReceiverId = receiverId, CustomId = customId, File = file };
            // The caller learns the id here, before the proxy call, because the reply may need it
            // before this method returns.
            handleInteractionId?.Invoke(customId, interactionId);
            _senderEvents.FileTransferInitiated.Raise(this, new LantavoFileTransferInitiatedEventArgs(interactionId));
            _receiverProxy.InitiateFileInteraction(receiverId, interactionId, customId, interactionCategory, fileInfoBasic, fileDetectionOption);
            return interactionId;
        }

        /// <summary>
        /// Sends the file of the interaction, in the background, if the receiver needs it. False
        /// for an interaction this side did not initiate.
        /// </summary>
        public bool HandleProcessFileInteractionReply(Guid interactionId, bool transferNeeded)
        {
            if (!_sending.TryGetValue(interactionId, out var transfer))
            {
                return false;
            }
            if (transferNeeded)
            {
                // Send runs on a pool thread so the reply handler returns at once; the entry stays
                // in _sending until Send removes it.
                Task.Run(() => Send(interactionId, transfer));
            }
            else
            {
                // No transfer follows, and no FileTransferEnded event is raised for this
                // interaction.
                _sending.TryRemove(interactionId, out _);
            }
            return true;
        }

        public void HandleInitiateSaveFile(Guid interactionId, Guid? customId, string filePath, long size, Action<bool> finishSaveFile)
        {
            // The indexer replaces any entry with the same id. No file is created yet; the stream
            // opens with the begin or with the first package, whichever comes first.
            _receiving[interactionId] = new Transfer { CustomId = customId, File = _fileSystemFactory.CreateFileInfo(filePath), Size = size, Finish = finishSaveFile };
            _receiverEvents.FileTransferInitiated.Raise(this, new LantavoFileTransferInitiatedEventArgs(interactionId));
        }

        public void HandleBeginSaveFile(Guid interactionId)
        {
            // Receiving traces an unknown id and returns null, and the pattern then skips the
            // call.
            if (Receiving(interactionId) is Transfer transfer)
            {
                lock (transfer)
                {
                    // Create makes the directory and an empty file. A package may come before the
                    // begin, so the stream is opened only if none is open already.
                    transfer.Stream = transfer.Stream ?? transfer.File.Create();
                }
                _receiverEvents.FileTransferBegun.Raise(this, new LantavoFileTransferBegunEventArgs(interactionId));
            }
        }

        public void HandleSaveFilePackage(Guid interactionId, byte[] package)
        {
            if (Receiving(interactionId) is Transfer transfer)
            {
                lock (transfer)
                {
                    transfer.Stream = transfer.Stream ?? transfer.File.Create();
                    // The first 8 bytes give the offset where the package's data belongs, so
                    // packages written out of order still land in place. Done only adds lengths,
                    // so it does not depend on the order.
                    transfer.Stream.Position = BitConverter.ToInt64(package, 0);
                    transfer.Stream.Write(package, 8, package.Length - 8);
                    // Example: a package of 65544 bytes adds 65536 to Done.
                    transfer.Done += package.Length - 8;
                }
                _receiverEvents.FileTransferProgressChanged.Raise(this, new LantavoFileTransferProgressChangedEventArgs(interactionId, Percentage(transfer.Done, transfer.Size)));
                // Checked after each package, because the end may have arrived before the last
                // package.
                EndIfComplete(interactionId, transfer);
            }
        }

        public void HandleEndSaveFile(Guid interactionId)
        {
            if (Receiving(interactionId) is Transfer transfer)
            {
                lock (transfer)
                {
                    // The end alone does not finish the file; EndIfComplete also waits until Done
                    // reaches Size.
                    transfer.Ended = true;
                }
                EndIfComplete(interactionId, transfer);
            }
        }

        public void HandleCancelSaveFile(Guid interactionId)
        {
            // The sender's cancel closes the stream, deletes the partial file and calls the Finish
            // action with true.
            FinishReceiving(interactionId, true);
        }

        public void Dispose()
        {
            // Every transfer still being received counts as canceled, so its partial file is
            // deleted and its Finish action gets true.
            foreach (var interactionId in _receiving.Keys)
            {
                FinishReceiving(interactionId, true);
            }
            // After this, replies for these interactions return false; a Send already running goes
            // on to its own end.
            _sending.Clear();
        }

        /// <summary>
        /// An error at any step, from the proxy calls to reading the file, cancels the transfer.
        /// Either way the entry is removed and FileTransferEnded is raised last.
        /// </summary>
        private void Send(Guid interactionId, Transfer transfer)
        {
            var canceled = false;
            try
            {
                _receiverProxy.BeginSaveFile(transfer.ReceiverId, interactionId, transfer.CustomId);
                _senderEvents.FileTransferBegun.Raise(this, new LantavoFileTransferBegunEventArgs(interactionId));
                using (var stream = transfer.File.OpenRead())
                {
                    var buffer = new byte[_packageSize];
                    int read;
                    while ((read = stream.Read(buffer, 0, buffer.Length)) > 0)
                    {
                        // Each package is the 8 bytes of Done, the offset of this data, followed
                        // by the bytes read. Example: with 65536-byte packages and a 100000-byte
                        // file, the first package carries offset 0 and 65536 bytes, and the second
                        // carries offset 65536 and 34464 bytes.
                        _receiverProxy.SaveFilePackage(transfer.ReceiverId, interactionId, transfer.CustomId, BitConverter.GetBytes(transfer.Done).Concat(buffer.Take(read)).ToArray());
                        // Done is advanced only after the package is sent, so each offset is the
                        // start of that package's own data.
                        transfer.Done += read;
                        _senderEvents.FileTransferProgressChanged.Raise(this, new LantavoFileTransferProgressChangedEventArgs(interactionId, Percentage(transfer.Done, stream.Length)));
                    }
                }
                _receiverProxy.EndSaveFile(transfer.ReceiverId, interactionId, transfer.CustomId);
            }
            catch (Exception ex)
            {
                ex.TraceException("Sending the file of interaction {0} failed; it is canceled.", interactionId);
                canceled = true;
                // Guard keeps a failing cancel from skipping the removal and the ended event
                // below.
                Guard(() => _receiverProxy.CancelSaveFile(transfer.ReceiverId, interactionId, transfer.CustomId));
            }
            _sending.TryRemove(interactionId, out _);
            _senderEvents.FileTransferEnded.Raise(this, new LantavoFileTransferEndedEventArgs(interactionId, canceled));
        }

        private Transfer Receiving(Guid interactionId)
        {
            if (_receiving.TryGetValue(interactionId, out var transfer))
            {
                return transfer;
            }
            // An unknown id, such as one already finished or canceled, is traced and yields null.
            LantavoTracer.TraceThisCannotHappen("A file package for interaction " + interactionId + ", which is not received.");
            return null;
        }

        private void EndIfComplete(Guid interactionId, Transfer transfer)
        {
            lock (transfer)
            {
                // Finishes only when the end has come, every byte has arrived and no other call
                // has finished the transfer. Completed is set under the same lock, so only one of
                // two racing callers gets through. Example: Size 100000 and Done 65536 when the
                // end arrives returns here; the last package raises Done to 100000 and finishes
                // the transfer.
                if (!transfer.Ended || transfer.Done < transfer.Size || transfer.Completed)
                {
                    return;
                }
                transfer.Completed = true;
                // A transfer that got no package, such as one of size 0, still creates its file
                // here, so an empty file exists at the end.
                transfer.Stream = transfer.Stream ?? transfer.File.Create();
            }
            // Called outside the lock; FinishReceiving takes the lock again itself.
            FinishReceiving(interactionId, false);
        }

        private void FinishReceiving(Guid interactionId, bool canceled)
        {
            // TryRemove lets only one caller finish a transfer; a second finish, such as a cancel
            // after completion, is traced and ignored.
            if (!_receiving.TryRemove(interactionId, out var transfer))
            {
                LantavoTracer.TraceThisCannotHappen("The end of interaction " + interactionId + ", which is not received.");
                return;
            }
            lock (transfer)
            {
                // The stream is closed under the lock so no package write overlaps it, and before
                // a canceled file is deleted.
                transfer.Stream?.Dispose();
            }
            if (canceled)
            {
                // A failing delete is traced, not thrown, so the event and the Finish action still
                // follow.
                Guard(transfer.File.Delete);
            }
            _receiverEvents.FileTransferEnded.Raise(this, new LantavoFileTransferEndedEventArgs(interactionId, canceled));
            // Finish gets true for a canceled file and false for a complete one.
            transfer.Finish?.Invoke(canceled);
        }

        private static int Percentage(long done, long size)
        {
            // The percentage is an integer and truncated: 50000 of 100000 gives 50. A size of 0 or
            // less gives 100.
            return size <= 0 ? 100 : (int)(done * 100 / size);
        }

        /// <summary>
        /// Traces and swallows any exception, unlike LantavoFileInfo.Guard, which converts some
        /// exceptions into others.
        /// </summary>
        private static void Guard(Action action)
        {
            try
            {
                action();
            }
            catch (Exception ex)
            {
                ex.TraceException();
            }
        }

        /// <summary>
        /// The state of one transfer. ReceiverId is used when sending; Size, Stream, Ended,
        /// Completed and Finish are used when receiving; Done counts the bytes sent or written. The
        /// receiving code reads and writes it under a lock on the instance.
        /// </summary>
        private sealed class Transfer
        {
            public Guid ReceiverId;
            public Guid? CustomId;
            public ILantavoFileInfo File;
            public long Size;
            public long Done;
            public Stream Stream;
            public bool Ended;
            public bool Completed;
            public Action<bool> Finish;
        }

        private sealed class Events : ILantavoFileTransferEvents
        {
            /// <summary>
            /// The events are public fields so the assistant can raise them directly, while the
            /// interface exposes only add and remove through the explicit events below.
            /// </summary>
            public EventHandler<LantavoFileTransferInitiatedEventArgs> FileTransferInitiated;
            public EventHandler<LantavoFileTransferBegunEventArgs> FileTransferBegun;
            public EventHandler<LantavoFileTransferEndedEventArgs> FileTransferEnded;
            public EventHandler<LantavoFileTransferProgressChangedEventArgs> FileTransferProgressChanged;

            event EventHandler<LantavoFileTransferInitiatedEventArgs> ILantavoFileTransferEvents.FileTransferInitiated { add => FileTransferInitiated += value; remove => FileTransferInitiated -= value; }

            event EventHandler<LantavoFileTransferBegunEventArgs> ILantavoFileTransferEvents.FileTransferBegun { add => FileTransferBegun += value; remove => FileTransferBegun -= value; }

            event EventHandler<LantavoFileTransferEndedEventArgs> ILantavoFileTransferEvents.FileTransferEnded { add => FileTransferEnded += value; remove => FileTransferEnded -= value; }

            event EventHandler<LantavoFileTransferProgressChangedEventArgs> ILantavoFileTransferEvents.FileTransferProgressChanged { add => FileTransferProgressChanged += value; remove => FileTransferProgressChanged -= value; }
        }
    }
}
