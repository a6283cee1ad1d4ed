/*
 * Declares the service operations on job queues: reading a queue's jobs and status, pausing the
 * pending queue or limiting it to urgent jobs, moving pending jobs, changing their status and
 * releasing held jobs.
 */
using System;
using System.Collections.Generic;
using System.ServiceModel;
using De.Lantavo.Common.Model;

namespace De.Lantavo.Common
{
    /// <summary>
    /// The job queues: pending, finished and stored jobs.
    /// </summary>
    public partial interface ILantavoService
    {
        [OperationContract]
        IEnumerable<LantavoJobItemSubset> ServiceGetJobsInQueue(LantavoJobQueue queue);

        [OperationContract]
        LantavoJobItemSubset ServiceGetJobItemSubset(long id);

        [OperationContract]
        LantavoPendingJobsQueueStatus ServiceGetPendingJobsQueueStatus();

        [OperationContract]
        LantavoJobQueueStatus ServiceGetJobQueueStatus(LantavoJobQueue queue);

        [OperationContract]
        void ServiceSetPendingJobsQueueStatusPaused(bool paused);

        [OperationContract]
        void ServiceSetPendingJobsQueueStatusUrgentOnly(bool urgentJobsOnly);

        /// <summary>
        /// Moves the jobs to the position value, or by value places when moveRelative is set.
        /// </summary>
        [OperationContract]
        void ServiceMovePendingJobs(IEnumerable<long> jobItemIds, int value, bool moveRelative);

        /// <summary>
        /// Unlike the other operations, a status change carries an authentication token along with
        /// the job ids.
        /// </summary>
        [OperationContract]
        void ServiceModifyJobStatus(IEnumerable<long> jobItemIds, LantavoJobItemModification modification, Guid authenticationToken);

        /// <summary>
        /// Releases pending jobs by a security token string rather than by job ids.
        /// </summary>
        [OperationContract]
        void ServiceReleasePendingJobsWithSecurityToken(string securityToken);

        [OperationContract]
        void ServiceReleaseJobHoldWithWastage(IEnumerable<long> jobItemIds);
    }
}
