/*
 * Decides for each file the service offers whether the client can use a copy already reachable on
 * disk or must download it, and passes download-path requests and completion notices to a
 * controller chosen by interaction category. DownloadCommitFileInfo tries three candidates in
 * turn: the file pool path, the original path and a fingerprint-named path in the pool directory.
 * A candidate is used only if it exists and complies with the local file transmission mode read
 * from the connection controller's current setting. When one fits, its acceptor is told at once.
 * Otherwise an existing file is copied in the background, or the method asks the caller to
 * download.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using De.Lantavo.Client.Common.Controllers;
using De.Lantavo.Common;
using De.Lantavo.Common.FileSystem;
using De.Lantavo.Common.Model;
using De.Lantavo.Exceptions;

namespace De.Lantavo.Client.Common
{ 
  /// <summary>
  /// Keeps no state beyond the three read-only fields set in the constructor.
  /// </summary>
  public class LantavoClientDownloadManager
    {
        #region Attributes & Constructors


        /// <summary>
        /// Maps each interaction category to the controller that chooses download paths and
        /// receives completion notices for it.
        /// </summary>
        private readonly Dictionary<LantavoInteractionCategory, ILantavoDownloadAcceptor> _downloadAcceptors;

       /// <summary>
       /// Read on every mode check, so a change to its connection setting takes effect on the next
       /// call.
       /// </summary>
       private readonly ILantavoConnectionController _connectionController;

        private readonly ILantavoFileSystemFactory _fileSystemFactory;

       /// <summary>
       /// Only the connection controller and the file system factory are checked for null. A null
       /// acceptor is stored as is, and lookups then find its key but no acceptor.
       /// </summary>
       public LantavoClientDownloadManager(ILantavoConnectionController connectionController,
                                       ILantavoPreviewController previewController,
                                       ILantavoPrintSetController printSetController,
                                       ILantavoFileSystemFactory fileSystemFactory,
                                       ILantavoMailboxController mailboxController,
                                       ILantavoGraphicsEngineController graphicsEngineController,
                                       ILantavoJobTransferManager jobTransferManager,
                                       ILantavoListEntryController<LantavoImageEntry> stampImageController)
        {
            if (connectionController == null)
                throw new ArgumentNullException(LantavoNewToolsPortable.GetMemberName(() => connectionController));

            if (fileSystemFactory == null)
                throw new ArgumentNullException(LantavoNewToolsPortable.GetMemberName(() => fileSystemFactory));

            _connectionController = connectionController;
            _fileSystemFactory = fileSystemFactory;

            // Each key may appear only once, since a collection initializer calls Add. The job
            // transfer manager serves both job transfer and scan job transfer.
            _downloadAcceptors = new Dictionary<LantavoInteractionCategory, ILantavoDownloadAcceptor> { { LantavoInteractionCategory.Preview, previewController },
                                                                                                { LantavoInteractionCategory.JobPrinting, printSetController },
                                                                                                { LantavoInteractionCategory.MailboxTransfer, mailboxController },
                                                                                                { LantavoInteractionCategory.GraphicsEngineManagement, graphicsEngineController },
                                                                                                { LantavoInteractionCategory.JobTransfer, jobTransferManager },
                                                                                                { LantavoInteractionCategory.ScanJobTransfer, jobTransferManager },
                                                                                                { LantavoInteractionCategory.StampPreview , stampImageController}
                                                                                              };
        }

        #endregion

        #region Interface

        /// <summary>
        /// Returns the acceptor's result, or null when the category has no acceptor.
        /// </summary>
        public Tuple<string,bool> AcceptorGetDownloadPath(Guid interactionId, Guid? customId, LantavoInteractionCategory interactionCategory, ILantavoFileInfoBasic fileInfoBasic)
        {
            ILantavoDownloadAcceptor acceptor;

            if (!_downloadAcceptors.TryGetValue(interactionCategory, out acceptor))
            {
                // Warns only when the category is missing from the map, not when it maps to null.
                LantavoTracer.TraceWarning("No acceptor for {0} '{1}'.", typeof(LantavoInteractionCategory).Name, interactionCategory);
            }

            // TryGetValue leaves acceptor null on a miss, so this one test covers both a missing
            // key and a null entry.
            return (acceptor == null) ? null : acceptor.GetDownloadPath(interactionId, customId, interactionCategory, fileInfoBasic);
        }

        /// <summary>
        /// Returns false when there is no acceptor, otherwise whatever the acceptor returns.
        /// </summary>
        public bool AcceptorInformDownloadFinished(Guid interactionId, Guid? customId, LantavoInteractionCategory interactionCategory, bool canceled, string finalFilePath)
        {
            ILantavoDownloadAcceptor acceptor;

            if (!_downloadAcceptors.TryGetValue(interactionCategory, out acceptor))
            {
                LantavoTracer.TraceWarning("No acceptor for {0} '{1}'.", typeof(LantavoInteractionCategory).Name, interactionCategory);
            }

            return (acceptor != null) && acceptor.InformDownloadFinished(interactionId, customId, interactionCategory, canceled, finalFilePath);
        }


        /// <summary>
        /// Returns true only when the caller must download into pathForAcceptor. On false with a
        /// non-null path, the acceptor has already been informed or will be once the background
        /// copy ends. A null pool path returns false with a null path and informs no one.
        /// </summary>
        public bool DownloadCommitFileInfo(Guid interactionId, Guid? customId, LantavoInteractionCategory interactionCategory, LantavoFileInfoBasic fileInfoBasic, string filePoolFilePath, bool forceFileUpload, out string pathForAcceptor)
        {
            if (fileInfoBasic == null)
                throw new ArgumentNullException(LantavoNewToolsPortable.GetMemberName(() => fileInfoBasic));

            pathForAcceptor = null;
            if (filePoolFilePath != null)
            {
                bool downloadFile;

                // The pool directory decides which paths count as pool files and where the
                // fingerprint path is built.
                var filePoolPath = Path.GetDirectoryName(filePoolFilePath);
                bool localFileExists = IsLocallyAccessible(filePoolFilePath);
                bool localFileIsTransmissionModeCompatible = IsComplyingWithLocalFileTransmissionMode(filePoolFilePath, filePoolPath);
                // forceFileUpload rules out only this first candidate; the original file and the
                // fingerprint file are still tried.
                if (localFileExists && localFileIsTransmissionModeCompatible && !forceFileUpload)
                {
                    pathForAcceptor = filePoolFilePath;
                    AcceptorInformDownloadFinished(interactionId, customId, interactionCategory, false, pathForAcceptor);
                    downloadFile = false;
                }
                else
                {
                    bool originalFileExists;
                    // In NoLocalFileAccess mode the original file is treated as missing without
                    // touching the disk.
                    if (LocalFileTransmissionMode() == LantavoLocalFileTransmissionMode.NoLocalFileAccess)
                    {
                        originalFileExists = false;
                    }
                    else
                    {
                        originalFileExists = IsLocallyAccessible(fileInfoBasic.FullPath);
                    }
                    var originalFileIsTransmissionModeCompatible = IsComplyingWithLocalFileTransmissionMode(fileInfoBasic.FullPath, filePoolPath);
                    if (originalFileExists && originalFileIsTransmissionModeCompatible)
                    {
                        pathForAcceptor = fileInfoBasic.FullPath;
                        AcceptorInformDownloadFinished(interactionId, customId, interactionCategory, false, pathForAcceptor);
                        downloadFile = false;
                    }
                    else
                    {
                        var finalFilePoolFilePath = FinalFilePoolFilePath(fileInfoBasic.FullPath, fileInfoBasic.Fingerprint, filePoolPath);
                        // Path.Combine puts the fingerprint path inside the pool directory, so it
                        // always passes the compliance check and only its existence matters here.
                        bool finalFileExists = IsLocallyAccessible(finalFilePoolFilePath);
                        var finalFileIsTransmissionModeCompatible = IsComplyingWithLocalFileTransmissionMode(finalFilePoolFilePath, filePoolPath);
                        if (finalFileExists && finalFileIsTransmissionModeCompatible)
                        {
                            pathForAcceptor = finalFilePoolFilePath;
                            AcceptorInformDownloadFinished(interactionId, customId, interactionCategory, false, pathForAcceptor);
                            downloadFile = false;
                        }
                        else
                        {
                            // The fingerprint path is cleared before it can become the copy or
                            // download target.
                            _fileSystemFactory.CreateFileInfo(finalFilePoolFilePath).Delete();

                            // A file that exists but may not be used in place is copied into the
                            // pool in the background, a bypassed pool file to the fingerprint path.
                            // The acceptor is informed only when the copy task ends.
                            if (localFileExists || originalFileExists)
                            {
                                // pathForAcceptor names the existing file, but the continuation
                                // later informs the acceptor with the copy target instead.
                                var accessibleFilePath = localFileExists ? filePoolFilePath : fileInfoBasic.FullPath;
                                pathForAcceptor = accessibleFilePath;
                                downloadFile = false;
                                InitializeFileCopy(localFileExists ? finalFilePoolFilePath : filePoolFilePath, accessibleFilePath, interactionId, customId, interactionCategory);
                            }
                            else
                            {
                                // Nothing reachable exists, so the caller downloads to the
                                // fingerprint path.
                                pathForAcceptor = finalFilePoolFilePath;
                                downloadFile = true;
                            }
                        }
                    }
                }

                return downloadFile;
            }
            return false;
        }

        #endregion

        #region Internal Logic

       /// <summary>
       /// Unspecified is replaced by UploadRemovable, with a warning on each call, so this method
       /// never returns Unspecified.
       /// </summary>
       private LantavoLocalFileTransmissionMode LocalFileTransmissionMode()
       {
            var transmissionMode = _connectionController.ConnectionSetting.LocalFileTransmissionMode;
            if (transmissionMode == LantavoLocalFileTransmissionMode.Unspecified)
            {
                transmissionMode = LantavoLocalFileTransmissionMode.UploadRemovable;
                LantavoTracer.TraceWarning("{0} of the connection settings is {1}. Using {2} instead.", LantavoNewToolsPortable.GetMemberName(() => _connectionController.ConnectionSetting.LocalFileTransmissionMode), LantavoLocalFileTransmissionMode.Unspecified, LantavoLocalFileTransmissionMode.UploadRemovable);
            }

         return transmissionMode;
       }


        /// <summary>
        /// A null path and the file system's access and path exceptions all give false; other
        /// exceptions propagate.
        /// </summary>
        private bool IsLocallyAccessible(string filePath)
        {
            try
            {
                return _fileSystemFactory.CreateFileInfo(filePath).Exists;
            }
            catch (ArgumentNullException)
            {
            }
            catch (LantavoAccessException)
            {
            }
            catch (LantavoPathException)
            {
            }
            return false;
        }

        /// <summary>
        /// Pool files always comply. Outside the pool, UploadAll and NoLocalFileAccess reject every
        /// path, UploadRemovable rejects only paths on removable devices, and any other mode value
        /// throws.
        /// </summary>
        private bool IsComplyingWithLocalFileTransmissionMode(string filePath, string filePoolPath)
        {
            if (filePath == null) return false;
            if (IsInFilePoolDirectory(filePath, filePoolPath)) return true;

            switch (LocalFileTransmissionMode())
            {
                case LantavoLocalFileTransmissionMode.UploadAll:
                case LantavoLocalFileTransmissionMode.NoLocalFileAccess:
                    return false;
                case LantavoLocalFileTransmissionMode.UploadRemovable:
                    return !_fileSystemFactory.IsOnRemovableDevice(filePath);
                case LantavoLocalFileTransmissionMode.Unspecified:
                default:
                    throw new InvalidOperationException(LantavoNewToolsPortable.ExceptionFormat("{0} of the connection settings is unknown.", LantavoNewToolsPortable.GetMemberName(() => _connectionController.ConnectionSetting.LocalFileTransmissionMode)));
            }
        }

        /// <summary>
        /// An ordinal prefix test, so case and separators must match exactly: "D:\Pool\a.pdf" is
        /// not inside the pool "D:\pool".
        /// </summary>
        private static bool IsInFilePoolDirectory(string filePath, string filePoolPath)
        {
            if (filePath == null) return false;
            return filePath.StartsWith(filePoolPath,StringComparison.Ordinal);
        }

        /// <summary>
        /// For original "C:\docs\scan.pdf", fingerprint "abc" and pool "D:\pool" this gives
        /// "D:\pool\abc.PDF". A file without an extension gives "D:\pool\abc.NONE", because the
        /// substitute extension is also upper-cased.
        /// </summary>
        private static string FinalFilePoolFilePath(string originalFilePath, string fileFingerprint, string filePoolPath)
        {
            var fileExtension = Path.GetExtension(originalFilePath);
            if (string.IsNullOrEmpty(fileExtension))
            {
                fileExtension = ".none";
            }
            var filename = fileFingerprint + fileExtension.ToUpperInvariant();
            return Path.Combine(filePoolPath, filename);
        }
        #endregion

        #region File Path Mapping

        #region Initial File Copying

        /// <summary>
        /// Returns true only when CopyTo returns normally. Exceptions other than those caught
        /// escape and fault the copy task.
        /// </summary>
        private bool StartCopy(string accessibleFilePath, string filePoolFilePath)
        {
            try
            {
                // The copy never overwrites. The listed failures, including IOException when the
                // target already exists, are swallowed and give false.
                _fileSystemFactory.CreateFileInfo(accessibleFilePath).CopyTo(filePoolFilePath, false);
                return true;
            }
            catch (ArgumentNullException)
            {
            }
            catch (LantavoAccessException)
            {
            }
            catch (LantavoPathException)
            {
            }
            catch (IOException)
            {
            }
            return false;
        }

        private void InitializeFileCopy(string filePoolFilePath, string accessibleFilePath, Guid interactionId, Guid? customId, LantavoInteractionCategory interactionCategory)
        {
            // The task is created unstarted and started only after its continuation is attached,
            // and the method returns without waiting. The continuation tests IsFaulted first, so
            // it never reads Result, which would throw, on a faulted task.
            var task = new Task<bool>(() => StartCopy(accessibleFilePath, filePoolFilePath));

            // With TaskContinuationOptions.None the acceptor is informed on every outcome, with
            // the pool path, and with canceled set when the copy failed or threw.
            task.ContinueWith(x => AcceptorInformDownloadFinished(interactionId, customId, interactionCategory, x.IsFaulted || !x.Result, filePoolFilePath), TaskContinuationOptions.None);

            task.Start();
        }

        #endregion

        #endregion
    }
}
