using System;
using System.Collections.Generic;
using System.Linq;
using De.Lantavo.Common;
using De.Lantavo.Common.Model;
using De.Lantavo.Common.FileSystem;

namespace De.Lantavo.Client.Common.Controllers
{
    /// <summary>
    /// Interface for an service which is responsible for synchronizing transfers between itself and the client-side
    /// controller for files.
    /// </summary>
    public interface ILantavoJobTransferManager : ILantavoDownloadAcceptor
    {
        /// <summary>
        /// Gets a value indicating whether there is currently a download pending.
        /// </summary>
        /// <value><c>true</c> if there is currently a download in progress; otherwise, <c>false</c>.</value>
        bool DownloadPending
        {
            // Lets a caller wait or hold back new work while a job download is still running.
            get;
        }

        /// <summary>
        /// Adds the job for transfer.
        /// </summary>
        /// <param name="jobKey">The job key.</param>
        /// <param name="jobItem">The job.</param>
        void AddJobForTransfer(Guid jobKey, LantavoJobItem jobItem);

        /// <summary>
        /// Tries to get the job for backup.
        /// </summary>
        /// <param name="jobKey">The job key.</param>
        /// <param name="jobItem">The job item.</param>
        /// <returns><c>true</c> if the requested job exists in the local backup, <c>false</c> otherwise.</returns>
        bool TryGetJobForBackup(Guid jobKey, out LantavoJobItem jobItem);

        /// <summary>
        /// Tries to remove the job from backup.
        /// </summary>
        /// <param name="jobKey">The job key.</param>
        /// <returns><c>true</c> if the requested job could be removed from the backup, <c>false</c> otherwise.</returns>
        bool TryRemoveJobFromBackup(Guid jobKey);

        /// <summary>
        /// Gets all backup jobs with their keys.
        /// </summary>
        /// <returns>A collection of all backup jobs with their corresponding keys.</returns>
        IEnumerable<KeyValuePair<Guid, LantavoJobItem>> GetAllBackupJobs();

        /// <summary>
        /// Clears the backup storage.
        /// </summary>
        void ClearBackupStorage();

        /// <summary>
        /// Gets the files required for uploading the job with the specified identifier.
        /// </summary>
        /// <param name="jobKey">The key of the job.</param>
        /// <returns>
        /// A list of required files.
        /// </returns>
        IEnumerable<string> GetFilesForUpload(Guid jobKey);

        /// <summary>
        /// Registers the file transfer controller.
        /// </summary>
        /// <param name="fileTransferController">The file transfer controller.</param>
        void RegisterFileTransferController(ILantavoFileTransferController fileTransferController);
    }
}
