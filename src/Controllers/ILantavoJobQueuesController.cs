using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Collections.ObjectModel;
using De.Lantavo.Common.Model;
using De.Lantavo.Common;
using De.Lantavo.Common.FileSystem;

namespace De.Lantavo.Client.Common.Controllers
{
    /// <summary>
    /// Contract for the server job queues as seen by the client: pending, finished and stored jobs,
    /// each held as job subsets rather than full job items.
    /// </summary>
    public interface ILantavoJobQueuesController : ILantavoController, ILantavoDownloadAcceptor, INotifyPropertyChanged
    {
        /// <summary>
        /// Current state of the pending queue, which SetPendingJobsQueueStatusPaused and
        /// SetPendingJobsQueueStatusUrgentOnly change on the server.
        /// </summary>
        LantavoPendingJobsQueueStatus PendingJobsQueueStatus
        {
            get;
        }

        /// <summary>
        /// Jobs waiting for output, in queue order; MovePendingJobs and ReversePendingJobsOrder
        /// change this order.
        /// </summary>
        ObservableCollection<LantavoJobItemSubset> PendingJobs
        {
            get;
        }

        /// <summary>
        /// Jobs whose output has finished.
        /// </summary>
        ObservableCollection<LantavoJobItemSubset> FinishedJobs
        {
            get;
        }

        /// <summary>
        /// Jobs kept in the queue for dedicated storage; its state is given by
        /// StoredJobQueueStatus.
        /// </summary>
        ObservableCollection<LantavoJobItemSubset> StoredJobs
        {
            get;
        }

        /// <summary>
        /// Gets the status of the queue storing dedicated jobs.
        /// </summary>
        LantavoJobQueueStatus StoredJobQueueStatus
        {
            get;
        }

        /// <summary>
        /// Sets the pending jobs queue status paused.
        /// </summary>
        /// <param name="paused">if set to <c>true</c> [paused].</param>
        void SetPendingJobsQueueStatusPaused(bool paused);

        /// <summary>
        /// Sets the pending jobs queue status urgent only mode.
        /// </summary>
        /// <param name="urgentJobsOnly">if set to <c>true</c> [urgent jobs only].</param>
        void SetPendingJobsQueueStatusUrgentOnly(bool urgentJobsOnly);



        /// <summary>
        /// Moves the pending job.
        /// </summary>
        /// <param name="jobItemIds">The job item ids.</param>
        /// <param name="value">The value to be provided as the new sort index or relative offset.</param>
        /// <param name="moveRelative">if set to <c>true</c> [move relative] otherwise the specified value will be set as the job's SortIndex.</param>
        void MovePendingJobs(IEnumerable<long> jobItemIds, int value, bool moveRelative);

        /// <summary>
        /// Reverses the order of pending jobs.
        /// </summary>
        void ReversePendingJobsOrder();

        /// <summary>
        /// Modifies multiple job items with the specified modification.
        /// </summary>
        /// <param name="modification">The modification to be performed.</param>
        /// <param name="jobItemIds">The single or multiple job item ids to be modified.</param>
        /// <remarks>The multiple modify operation will be sent to the server as a single operation.</remarks>
        void ModifyJobs(IEnumerable<long> jobItemIds, LantavoJobItemModification modification, Guid authenticationToken);

        /// <summary>
        /// Gets the subset of a job item.
        /// </summary>
        /// <param name="id">The identifier of the job item.</param>
        /// <returns>The subset instance</returns>
        /// <remarks>If no subset could be found with the specified identifier, an empty, invalid item will be returned.</remarks>
        LantavoJobItemSubset GetJobItemSubset(long id);

        /// <summary>
        /// Releases the pending jobs with provided security token, which had not been sent to a device before.
        /// </summary>
        /// <param name="securityToken">The security token.</param>
        void ReleasePendingJobsWithSecurityToken(string securityToken);

        /// <summary>
        /// Releases jobs with are on hold, are not yet output and assigned to the current de-boarding target.
        /// </summary>
        /// <param name="jobItemIds">The job item ids.</param>
        void ReleaseJobHoldWithWastage(IEnumerable<long> jobItemIds);
    }
}
