// Stand-in for the Lantavo server: the job queues, kept in memory.
using System;
using System.Collections.Generic;
using System.Linq;
using De.Lantavo.Common;
using De.Lantavo.Common.Model;

namespace De.Lantavo.StandIn
{
    public sealed partial class LantavoServiceStandIn
    {
        private static readonly Dictionary<LantavoJobQueue, List<LantavoJobItemSubset>> Queues = new Dictionary<LantavoJobQueue, List<LantavoJobItemSubset>>
        {
            { LantavoJobQueue.PendingJobs, new List<LantavoJobItemSubset>() },
            { LantavoJobQueue.FinishedJobs, new List<LantavoJobItemSubset>() },
            { LantavoJobQueue.StoredJobs, new List<LantavoJobItemSubset>() }
        };
        private static readonly Dictionary<long, string> JobSecurityTokens = new Dictionary<long, string>();
        private static LantavoPendingJobsQueueStatus _pendingJobsQueueStatus;

        public IEnumerable<LantavoJobItemSubset> ServiceGetJobsInQueue(LantavoJobQueue queue) => Get(Queues[queue]);

        public LantavoJobItemSubset ServiceGetJobItemSubset(long id)
        {
            lock (Sync)
            {
                return Queues.Values.SelectMany(x => x).FirstOrDefault(x => x.Id == id) ?? new LantavoJobItemSubset();
            }
        }

        public LantavoPendingJobsQueueStatus ServiceGetPendingJobsQueueStatus()
        {
            return _pendingJobsQueueStatus;
        }

        public LantavoJobQueueStatus ServiceGetJobQueueStatus(LantavoJobQueue queue)
        {
            lock (Sync)
            {
                return new LantavoJobQueueStatus { NumberOfJobs = Queues[queue].Count };
            }
        }

        public void ServiceSetPendingJobsQueueStatusPaused(bool paused)
        {
            SetPendingJobsQueueStatus(LantavoPendingJobsQueueStatus.Paused, paused);
        }

        public void ServiceSetPendingJobsQueueStatusUrgentOnly(bool urgentJobsOnly)
        {
            SetPendingJobsQueueStatus(LantavoPendingJobsQueueStatus.UrgentOnly, urgentJobsOnly);
        }

        private static void SetPendingJobsQueueStatus(LantavoPendingJobsQueueStatus flag, bool set)
        {
            _pendingJobsQueueStatus = set ? _pendingJobsQueueStatus | flag : _pendingJobsQueueStatus & ~flag;
            InformChanges(LantavoChanges.JobQueueStatusOfPendingJobsQueue);
            PrintPendingJobsLater();
        }

        public void ServiceMovePendingJobs(IEnumerable<long> jobItemIds, int value, bool moveRelative)
        {
            lock (Sync)
            {
                var pending = Queues[LantavoJobQueue.PendingJobs];
                foreach (var id in jobItemIds)
                {
                    var index = pending.FindIndex(x => x.Id == id);
                    if (index < 0)
                    {
                        continue;
                    }
                    var job = pending[index];
                    pending.RemoveAt(index);
                    pending.Insert(Math.Max(0, Math.Min(pending.Count, moveRelative ? index + value : value)), job);
                }
            }
            InformChanges(LantavoChanges.JobsOnPendingJobsQueue);
        }

        public void ServiceModifyJobStatus(IEnumerable<long> jobItemIds, LantavoJobItemModification modification, Guid authenticationToken)
        {
            lock (Sync)
            {
                var pending = Queues[LantavoJobQueue.PendingJobs];
                foreach (var job in pending.Where(x => jobItemIds.Contains(x.Id)).ToList())
                {
                    switch (modification)
                    {
                        case LantavoJobItemModification.Hold:
                            job.IsOnHold = true;
                            break;
                        case LantavoJobItemModification.Release:
                            job.IsOnHold = false;
                            break;
                        case LantavoJobItemModification.Delete:
                            pending.Remove(job);
                            break;
                    }
                }
            }
            InformChanges(LantavoChanges.JobsOnPendingJobsQueue);
            PrintPendingJobsLater();
        }

        public void ServiceReleasePendingJobsWithSecurityToken(string securityToken)
        {
            lock (Sync)
            {
                foreach (var job in Queues[LantavoJobQueue.PendingJobs].Where(x => JobSecurityTokens.TryGetValue(x.Id, out var token) && token == securityToken))
                {
                    job.IsOnHold = false;
                }
            }
            InformChanges(LantavoChanges.JobsOnPendingJobsQueue);
        }

        public void ServiceReleaseJobHoldWithWastage(IEnumerable<long> jobItemIds)
        {
            ServiceModifyJobStatus(jobItemIds, LantavoJobItemModification.Release, Guid.Empty);
        }
    }
}
