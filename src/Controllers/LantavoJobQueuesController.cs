/*
 * Keeps client-side copies of the server's pending, finished and stored job queues, the pending
 * queue's status and the stored queue's status, and passes queue commands on to the service. The
 * constructor ties each change kind to one of four execution helpers. Each helper fetches through
 * CommunicationContext.ExecuteAsync, attaches providers, refreshes unitary properties along the
 * job tree and merges the result into an observable collection on the dispatcher. When the server
 * type counts as offline, list refreshes first block until the target controller reports a target,
 * which TestForTargets signals through _waitForTargets. Command methods only call the service; the
 * local collections change only when an update runs.
 */
using System;
using System.Threading.Tasks;
using De.Lantavo.Common.Model;
using System.Collections.ObjectModel;
using De.Lantavo.Common;
using System.Threading;
using System.Collections.Generic;
using System.Linq;

namespace De.Lantavo.Client.Common.Controllers
{
    public sealed class LantavoJobQueuesController : LantavoController, ILantavoJobQueuesController
    {
        public const string PendingJobsQueueStatusPropertyName = "PendingJobsQueueStatus";
        public const string PendingJobsPropertyName = "PendingJobs";
        public const string FinishedJobsPropertyName = "FinishedJobs";
        public const string StoredJobsPropertyName = "StoredJobs";
        public const string StoredJobQueueStatusPropertyName = "StoredJobQueueStatus";

        /// <summary>
        /// Its MediaInfoSubsetsForTargetChanged event triggers a unitary-property refresh of all
        /// three job collections.
        /// </summary>
        private readonly ILantavoMediaInfoController _mediaInfoController;
        private readonly LantavoTaskExecutionHelper _executorUpdatePendingJobsQueueStatus;
        private readonly LantavoTaskExecutionHelper _executorUpdatePendingJobs;
        private readonly LantavoTaskExecutionHelper _executorUpdateFinishedJobs;
        private readonly LantavoTaskExecutionHelper _executorUpdateStoredJobs;
        /// <summary>
        /// Set once, when TestForTargets first sees a target or a throwing target list. Nothing in
        /// this class resets it, so after that, offline refreshes pass the wait straight away.
        /// </summary>
        private readonly ManualResetEventSlim _waitForTargets;
        private readonly ILantavoTargetController _targetController;

        /// <summary>
        /// Set only in the constructor, which rejects null. The fetch lambdas still check it and
        /// trace a warning instead of attaching providers.
        /// </summary>
        private ILantavoProviders _providers;

        private LantavoPendingJobsQueueStatus _pendingJobsQueueStatus;
        private readonly ObservableCollection<LantavoJobItemSubset> _pendingJobs;
        private readonly ObservableCollection<LantavoJobItemSubset> _finishedJobs;
        private readonly ObservableCollection<LantavoJobItemSubset> _storedJobs;
        /// <summary>
        /// Created once and never replaced; each stored-queue refresh merges the latest server
        /// status into this instance, so bindings to it stay valid.
        /// </summary>
        private readonly LantavoJobQueueStatus _storedJobQueueStatus;

        /// <summary>
        /// Written only on the dispatcher by the pending-status updater. PropertyChanged is raised
        /// only when the value differs, so polling the same status adds no notification noise.
        /// </summary>
        public LantavoPendingJobsQueueStatus PendingJobsQueueStatus
        {
            get
            {
                return _pendingJobsQueueStatus;
            }
            private set
            {
                if (value != _pendingJobsQueueStatus)
                {
                    _pendingJobsQueueStatus = value;
                    OnPropertyChanged(PendingJobsQueueStatusPropertyName);
                }
            }
        }

        public ObservableCollection<LantavoJobItemSubset> PendingJobs
        {
            get
            {
                return _pendingJobs;
            }
        }

        public ObservableCollection<LantavoJobItemSubset> FinishedJobs
        {
            get
            {
                return _finishedJobs;
            }
        }

        public ObservableCollection<LantavoJobItemSubset> StoredJobs
        {
            get
            {
                return _storedJobs;
            }
        }

        public LantavoJobQueueStatus StoredJobQueueStatus
        {
            get
            {
                return _storedJobQueueStatus;
            }
        }

        /// <summary>
        /// Validates the extra dependencies, builds the empty collections and executors, wires
        /// target watching, then registers the change-to-executor map. The target handlers are
        /// hooked before TestForTargets runs, so a target list that is already filled unhooks them
        /// at once, while an empty one leaves them in place to catch later arrivals.
        /// </summary>
        public LantavoJobQueuesController(ILantavoCommunicationContext communicationContext, ILantavoChangesManager changesManager, ILantavoConnectionController connectionController, ILantavoMediaInfoController mediaInfoController, ILantavoTargetController targetController, ILantavoProviders providers)
            : base(communicationContext, changesManager, connectionController)
        {
            if (mediaInfoController == null)
            {
                throw new ArgumentNullException("mediaInfoController");
            }
            if (targetController == null)
            {
                throw new ArgumentNullException("targetController");
            }
            if (providers == null)
            {
                throw new ArgumentNullException("providers");
            }

            _mediaInfoController = mediaInfoController;
            _mediaInfoController.MediaInfoSubsetsForTargetChanged += MediaInfoController_MediaInfoSubsetsForTargetChanged;

            _targetController = targetController;

            _providers = providers;

            // Starts as Running until the first status refresh replaces it.
            _pendingJobsQueueStatus = LantavoPendingJobsQueueStatus.Running;
            _pendingJobs = new ObservableCollection<LantavoJobItemSubset>();
            _finishedJobs = new ObservableCollection<LantavoJobItemSubset>();
            _storedJobs = new ObservableCollection<LantavoJobItemSubset>();
            _waitForTargets = new ManualResetEventSlim();
            _storedJobQueueStatus = new LantavoJobQueueStatus();
            _executorUpdatePendingJobsQueueStatus = new LantavoTaskExecutionHelper("JobQueuesController-UpdatePendingJobsQueueStatus").SetWorker(UpdatePendingJobsQueueStatusViaExecutionHelperAsync);
            _executorUpdatePendingJobs = new LantavoTaskExecutionHelper("JobQueuesController-UpdatePendingJobs").SetWorker(UpdatePendingJobsViaExecutionHelperAsync);
            _executorUpdateFinishedJobs = new LantavoTaskExecutionHelper("JobQueuesController-UpdateFinishedJobs").SetWorker(UpdateFinishedJobsViaExecutionHelperAsync);
            _executorUpdateStoredJobs = new LantavoTaskExecutionHelper("JobQueuesController-UpdateUpdateStoredJobs").SetWorker(UpdateStoredJobsViaExecutionHelperAsync);

            _targetController.TargetsCollectionChanged += TargetController_TargetsCollectionChanged;
            _targetController.Targets.CollectionChanged += TargetController_Targets_CollectionChanged;
            TraceTargetsTest("within constructor / IsSet: {0} /", _waitForTargets.IsSet);
            TestForTargets();

            // Pairs each change kind with the executor that refreshes it. The stored-queue status
            // change drives the stored executor, which reloads the stored jobs and the stored
            // queue status together.
            FinalizeConstructor(
                null,
                new ChangeDictionary()
                {
                    {
                        LantavoChanges.JobQueueStatusOfPendingJobsQueue,
                        _executorUpdatePendingJobsQueueStatus
                    },
                    {
                        LantavoChanges.JobsOnPendingJobsQueue,
                        _executorUpdatePendingJobs
                    },
                    {
                        LantavoChanges.JobQueueStatusOfStoredJobsQueue,
                        _executorUpdateStoredJobs
                    },
                    {
                        LantavoChanges.JobsOnFinishedJobsQueue,
                        _executorUpdateFinishedJobs
                    }
                }
                );
        }

        /// <summary>
        /// Sends the pause flag to the service. PendingJobsQueueStatus follows only when the
        /// pending-status executor next runs.
        /// </summary>
        public void SetPendingJobsQueueStatusPaused(bool paused)
        {
            CommunicationContext.Execute(
                service => service.ServiceSetPendingJobsQueueStatusPaused(paused),
                "service.ServiceSetPendingJobsQueueStatusPaused(paused)",
                "SetPendingJobsQueueStatusPaused"
                );
        }

        public void SetPendingJobsQueueStatusUrgentOnly(bool urgentJobsOnly)
        {
            CommunicationContext.Execute(
                service => service.ServiceSetPendingJobsQueueStatusUrgentOnly(urgentJobsOnly),
                "service.ServiceSetPendingJobsQueueStatusUrgentOnly(urgentJobsOnly)",
                "SetPendingJobsQueueStatusUrgentOnly"
                );
        }

        /// <summary>
        /// Passes ids, value and the relative flag unchanged to the service; how value is read
        /// depends on moveRelative on the server side.
        /// </summary>
        public void MovePendingJobs(IEnumerable<long> jobItemIds, int value, bool moveRelative)
        {
            CommunicationContext.Execute(
                service => service.ServiceMovePendingJobs(jobItemIds, value, moveRelative),
                "service.ServiceMovePendingJobs(jobItemIds, value, moveRelative)",
                "MovePendingJobs"
                );
        }

        /// <summary>
        /// Builds a reversal from single moves. Each job after the first is sent in turn with value
        /// 0 and moveRelative false. If that puts it at the head, A,B,C,D becomes B,A,C,D, then
        /// C,B,A,D, then D,C,B,A.
        /// </summary>
        public void ReversePendingJobsOrder()
        {
            // The order is taken once into an array from the local copy, so a dispatcher merge
            // into PendingJobs during the service calls cannot change what is iterated.
            var jobsInReverseOrder = PendingJobs.Skip(1).ToArray();

            foreach (var job in jobsInReverseOrder)
            {
                CommunicationContext.Execute(
                    service => service.ServiceMovePendingJobs(new[] { job.Id }, 0, false),
                    "service.ServiceMovePendingJobs(new Int64[] { job.Id }, 0, false)",
                    "ReversePendingJobsOrder"
                    );
            }
        }

        /// <summary>
        /// A null id list returns without a service call, unlike the other commands, which pass
        /// null through.
        /// </summary>
        public void ModifyJobs(IEnumerable<long> jobItemIds, LantavoJobItemModification modification, Guid authenticationToken)
        {
            if (jobItemIds == null)
            {
                return;
            }

            CommunicationContext.Execute(
                service => service.ServiceModifyJobStatus(jobItemIds, modification, authenticationToken),
                "service.ServiceModifyJobStatus(jobItemIds, modification, authenticationToken)",
                "ModifyJobs"
                );
        }

        /// <summary>
        /// Prefers the pending-job instance that is already loaded and initialised; only ids not
        /// found there cost a service round trip.
        /// </summary>
        public LantavoJobItemSubset GetJobItemSubset(long id)
        {
            var subset = PendingJobs.FirstOrDefault(x => x.Id == id);
            if (subset == null)
            {
                subset = CommunicationContext.Execute(
                    service =>
                    {
                        var jobItemSubset = service.ServiceGetJobItemSubset(id);

                        if (_providers != null)
                        {
                            // The server copy arrives without providers, so they are attached and
                            // the tree is initialised before the caller sees it, the same as in
                            // GetLatestJobsAsync.
                            jobItemSubset.SetProvidersRecursively(_providers);
                            jobItemSubset.InitializeManuallyRecursively();
                        }
                        else
                        {
                            Lantavo.Common.LantavoTracer.TraceWarning("Providers are not set!");
                        }

                        return jobItemSubset;
                    },
                    "service.ServiceGetJobItemSubset(id)",
                    "GetJobItemSubset"
                    );
            }

            return subset;
        }

        public void ReleasePendingJobsWithSecurityToken(string securityToken)
        {
            CommunicationContext.Execute(
                service => service.ServiceReleasePendingJobsWithSecurityToken(securityToken),
                "service.ServiceReleasePendingJobsWithSecurityToken(securityToken)",
                "ReleasePendingJobsWithSecurityToken"
                );
        }

        public void ReleaseJobHoldWithWastage(IEnumerable<long> jobItemIds)
        {
            CommunicationContext.Execute(
                service => service.ServiceReleaseJobHoldWithWastage(jobItemIds),
                "service.ServiceReleaseJobHoldWithWastage(jobItemIds)",
                "ReleaseJobHoldWithWastage"
                );
        }

        /// <summary>
        /// Does nothing while logged off, so the last known status stays. Otherwise it fetches the
        /// status off the UI thread and assigns it on the dispatcher, where the setter's
        /// PropertyChanged is raised.
        /// </summary>
        async private Task UpdatePendingJobsQueueStatusViaExecutionHelperAsync()
        {
            if (ConnectionController.IsLoggedOn)
            {
                LantavoPendingJobsQueueStatus latestPendingJobsQueueStatus;

                latestPendingJobsQueueStatus = await GetLatestPendingJobsQueueStatusAsync();

                await LantavoDispatcherHelper.RunNormalPriorityAsync(
                    () => PendingJobsQueueStatus = latestPendingJobsQueueStatus
                    );
            }
        }

        private Task UpdatePendingJobsViaExecutionHelperAsync()
        {
            return UpdateJobsViaExecutionHelperAsync(
                PendingJobs,
                GetLatestPendingJobsAsync
                );
        }

        private Task UpdateFinishedJobsViaExecutionHelperAsync()
        {
            return UpdateJobsViaExecutionHelperAsync(
                FinishedJobs,
                GetLatestFinishedJobsAsync
                );
        }

        private Task UpdateStoredJobsViaExecutionHelperAsync()
        {
            return UpdateJobsViaExecutionHelperAsync(
                StoredJobs,
                GetLatestStoredJobsAsync,
                StoredJobQueueStatus,
                GetStoredJobQueueStatusAsync
                );
        }

        /// <summary>
        /// Shared refresh for all three job lists; only the stored queue also passes a status
        /// object and a getter. The steps are: the optional offline wait for targets, the fetch
        /// (skipped when logged off), provider setup, a refresh on the fetched items, the merge
        /// into currentJobs on the dispatcher, a second refresh on the merged collection on the
        /// dispatcher, and then the optional status merge.
        /// </summary>
        async private Task UpdateJobsViaExecutionHelperAsync(ObservableCollection<LantavoJobItemSubset> currentJobs, Func<Task<IEnumerable<LantavoJobItemSubset>>> getLatestJobsAsync, LantavoJobQueueStatus queueStatus = null, Func<Task<LantavoJobQueueStatus>> getLatestQueueStatusAsync = null)
        {
            if (LantavoNewToolsPortable.IsOffline(ServerType))
            {
                #region wait for targets

                TraceTargetsTest("before await Task / IsSet: {0} /", _waitForTargets.IsSet);
                // The blocking wait runs on a pool thread, so the executor's own continuation is
                // not blocked while targets are missing.
                await Task.Run(
                    () =>
                    {
                        int timeoutMilliseconds = -1;
                        DateTime start = DateTime.Now;
                        TraceTargetsTest("before wait / IsSet: {0} / seconds: {1} /", _waitForTargets.IsSet, 0.0);
                        // A first short wait means an event that is already set costs about 100 ms
                        // at most before the loop is skipped.
                        bool success = _waitForTargets.Wait(100);
                        double elapsedMilliseconds = (DateTime.Now - start).TotalMilliseconds;
                        TraceTargetsTest("after  wait / IsSet: {0} / seconds: {1} /", _waitForTargets.IsSet, elapsedMilliseconds / 1000.0);

                        // With timeoutMilliseconds at -1 there is no time limit, so the loop only ends once
                        // _waitForTargets is set. It waits 100 ms first and then in 1 s steps, and
                        // those waits only set the pace of the tracing.
                        while (success == false && (timeoutMilliseconds == -1 || elapsedMilliseconds < timeoutMilliseconds))
                        {
                            TraceTargetsTest("before wait / IsSet: {0} / seconds: {1} /", _waitForTargets.IsSet, elapsedMilliseconds / 1000.0);
                            success = _waitForTargets.Wait(1000);
                            elapsedMilliseconds = (DateTime.Now - start).TotalMilliseconds;
                            TraceTargetsTest("after  wait / IsSet: {0} / seconds: {1} /", _waitForTargets.IsSet, elapsedMilliseconds / 1000.0);
                        }
                        if (!success)
                        {
                            Lantavo.Common.LantavoTracer.TraceError("unsuccessfully waiting for targets: {0} seconds   =>   shutting down application", elapsedMilliseconds / 1000.0);
                            LantavoDispatcherHelper.RunNormalPriorityAsync(() => Lantavo.Common.LantavoTracer.ShutdownApplication()).WaitSync();
                        }
                        else
                        {
                            TraceTargetsTest("successfully waiting for targets: {0} seconds", elapsedMilliseconds / 1000.0);
                        }
                    }
                    );
                TraceTargetsTest("after  await Task / IsSet: {0} /", _waitForTargets.IsSet);

                #endregion
            }

            // Read once, so the job fetch and the status fetch below agree on the logged-on state
            // even if it changes in between.
            var isLoggedOn = ConnectionController.IsLoggedOn;
            var latestJobs = isLoggedOn ? await getLatestJobsAsync() : null;

            // Logged off or a null fetch result becomes an empty array, so UpdateFrom and the
            // loops below never see null.
            latestJobs = latestJobs ?? new LantavoJobItemSubset[0];

            foreach (var job in latestJobs)
            {
                // Providers are attached here as well as inside GetLatestJobsAsync, so items get
                // them even on a path that skipped that step.
                job.SetProvidersRecursively(_providers);
                job.InitializeManuallyRecursively();
            }

            // This first refresh runs on the fetched objects before they reach the UI-bound
            // collection. The second one, after UpdateFrom, covers currentJobs, where existing
            // items may have been updated in place instead of replaced.
            RefreshUnitaryProperties(latestJobs);
            await LantavoDispatcherHelper.RunNormalPriorityAsync(() =>
                LantavoNewToolsPortable.UpdateFrom(currentJobs, latestJobs, LantavoJobItemSubset.IdComparer, LantavoJobItemSubset.UpdaterIfNecessary)
                );
            await LantavoDispatcherHelper.RunNormalPriorityAsync(() =>
                RefreshUnitaryProperties(currentJobs)
                );

            // Only the stored queue passes a status and a getter. A missing status, including the
            // logged-off case, is merged as a fresh empty LantavoJobQueueStatus.
            if (getLatestQueueStatusAsync != null && queueStatus != null)
            {
                var latestQueueStatus = isLoggedOn ? await getLatestQueueStatusAsync() : null;

                // A null status, from logging off or from a caught fetch failure, is merged as a
                // new empty status, so the shared StoredJobQueueStatus is still updated.
                latestQueueStatus = latestQueueStatus ?? new LantavoJobQueueStatus();

                await LantavoDispatcherHelper.RunNormalPriorityAsync(() =>
                    queueStatus.Merge(latestQueueStatus)
                    );
            }
        }

        /// <summary>
        /// Walks each job tree depth first through files, pages, areas, panels and objects, and
        /// initialises and refreshes every node after its children, so a parent's refresh sees
        /// children that are already up to date. Passing null does nothing.
        /// </summary>
        public static void RefreshUnitaryProperties(IEnumerable<LantavoJobItemSubset> currentJobs)
        {
            if (currentJobs != null)
            {
                // Holds the type name of the level being visited, for the warnings and for the
                // exception trace. If the first job throws before any level is entered, this
                // class's name is reported.
                var jobItemSubsetType = typeof(LantavoJobQueuesController);
                try
                {
                    foreach (var jobItemSubset in currentJobs)
                    {
                        // Each inner loop overwrites the tracker as it goes deeper. A warning at
                        // some level names the type whose children are missing; for example, a
                        // file with a null page list is reported as LantavoJobFileSubset.
                        jobItemSubsetType = typeof(LantavoJobItemSubset);
                        if (jobItemSubset != null && jobItemSubset.JobFileSubsets != null)
                        {
                            foreach (var jobFileSubset in jobItemSubset.JobFileSubsets)
                            {
                                jobItemSubsetType = typeof(LantavoJobFileSubset);
                                if (jobFileSubset != null && jobFileSubset.JobPageSubsets != null)
                                {
                                    foreach (var jobPageSubset in jobFileSubset.JobPageSubsets)
                                    {
                                        jobItemSubsetType = typeof(LantavoJobPageSubset);
                                        if (jobPageSubset != null && jobPageSubset.JobAreaSubsets != null)
                                        {
                                            foreach (var jobAreaSubset in jobPageSubset.JobAreaSubsets)
                                            {
                                                jobItemSubsetType = typeof(LantavoJobAreaSubset);
                                                if (jobAreaSubset != null && jobAreaSubset.JobPanelSubsets != null)
                                                {
                                                    foreach (var panelSubset in jobAreaSubset.JobPanelSubsets)
                                                    {
                                                        jobItemSubsetType = typeof(LantavoJobPanelSubset);
                                                        if (panelSubset != null && panelSubset.JobObjectSubsets != null)
                                                        {
                                                            foreach (var objectSubset in panelSubset.JobObjectSubsets)
                                                            {
                                                                jobItemSubsetType = typeof(LantavoJobObjectSubset);
                                                                objectSubset.InitializeUnitaryProperties();
                                                                objectSubset.RefreshUnitaryProperties();
                                                            }
                                                        }
                                                        else
                                                        {
                                                            Lantavo.Common.LantavoTracer.TraceWarning("{0} is null or has no valid children to refresh unitary properties on.", jobItemSubsetType.Name);
                                                        }
                                                        panelSubset.InitializeUnitaryProperties();
                                                        panelSubset.RefreshUnitaryProperties();
                                                    }
                                                }
                                                else
                                                {
                                                    Lantavo.Common.LantavoTracer.TraceWarning("{0} is null or has no valid children to refresh unitary properties on.", jobItemSubsetType.Name);
                                                }
                                                jobAreaSubset.InitializeUnitaryProperties();
                                                jobAreaSubset.RefreshUnitaryProperties();
                                            }
                                        }
                                        else
                                        {
                                            Lantavo.Common.LantavoTracer.TraceWarning("{0} is null or has no valid children to refresh unitary properties on.", jobItemSubsetType.Name);
                                        }
                                        jobPageSubset.InitializeUnitaryProperties();
                                        jobPageSubset.RefreshUnitaryProperties();
                                    }
                                }
                                else
                                {
                                    Lantavo.Common.LantavoTracer.TraceWarning("{0} is null or has no valid children to refresh unitary properties on.", jobItemSubsetType.Name);
                                }
                                jobFileSubset.InitializeUnitaryProperties();
                                jobFileSubset.RefreshUnitaryProperties();
                            }
                        }
                        else
                        {
                            Lantavo.Common.LantavoTracer.TraceWarning("{0} is null or has no valid children to refresh unitary properties on.", jobItemSubsetType.Name);
                        }
                        jobItemSubset.InitializeUnitaryProperties();
                        jobItemSubset.RefreshUnitaryProperties();
                    }
                }
                catch (Exception e)
                {
                    Lantavo.Common.LantavoTracer.TraceException(e, jobItemSubsetType.Name);
                }
            }
        }

        /// <summary>
        /// If ExecuteAsync throws while it is being called, the fallback is a completed Paused
        /// status. An exception captured inside the returned task is not caught here, because the
        /// task is not awaited in this method.
        /// </summary>
        private Task<LantavoPendingJobsQueueStatus> GetLatestPendingJobsQueueStatusAsync()
        {
            try
            {
                return CommunicationContext.ExecuteAsync(
                    service => service.ServiceGetPendingJobsQueueStatus(),
                    "service.ServiceGetPendingJobsQueueStatus()",
                    "GetLatestPendingJobsQueueStatusAsync"
                    );
            }
            catch (Exception)
            {
                return LantavoTaskExtensions.CreateCompletedTask(LantavoPendingJobsQueueStatus.Paused);
            }
        }

        private Task<IEnumerable<LantavoJobItemSubset>> GetLatestPendingJobsAsync()
        {
            return GetLatestJobsAsync(LantavoJobQueue.PendingJobs);
        }

        private Task<IEnumerable<LantavoJobItemSubset>> GetLatestFinishedJobsAsync()
        {
            return GetLatestJobsAsync(LantavoJobQueue.FinishedJobs);
        }

        private Task<IEnumerable<LantavoJobItemSubset>> GetLatestStoredJobsAsync()
        {
            return GetLatestJobsAsync(LantavoJobQueue.StoredJobs);
        }

        /// <summary>
        /// The fallback here is a null status, which UpdateJobsViaExecutionHelperAsync turns into
        /// an empty one before merging.
        /// </summary>
        private Task<LantavoJobQueueStatus> GetStoredJobQueueStatusAsync()
        {
            try
            {
                return CommunicationContext.ExecuteAsync(
                    service => service.ServiceGetJobQueueStatus(LantavoJobQueue.StoredJobs),
                    "service.ServiceGetJobQueueStatus(LantavoJobQueue.StoredJobs)",
                    "GetStoredJobQueueStatusAsync"
                    );
            }
            catch (Exception)
            {
                return LantavoTaskExtensions.CreateCompletedTask<LantavoJobQueueStatus>(null);
            }
        }

        /// <summary>
        /// Fetches one queue by its enum value and prepares each item inside the service lambda,
        /// before the task completes. As in the status getters, only a synchronous throw from
        /// ExecuteAsync falls back to a completed null result, which the caller turns into an empty
        /// list.
        /// </summary>
        private Task<IEnumerable<LantavoJobItemSubset>> GetLatestJobsAsync(LantavoJobQueue queue)
        {
            try
            {
                return CommunicationContext.ExecuteAsync(
                    service =>
                    {
                        var jobItemSubsets = service.ServiceGetJobsInQueue(queue);

                        if (_providers != null)
                        {
                            foreach (var jobItemSubset in jobItemSubsets)
                            {
                                jobItemSubset.SetProvidersRecursively(_providers);
                                jobItemSubset.InitializeManuallyRecursively();
                            }
                        }
                        else
                        {
                            Lantavo.Common.LantavoTracer.TraceWarning("Providers are not set!");
                        }

                        return jobItemSubsets;
                    },
                    "service.ServiceGetJobsInQueue(queue)",
                    "GetLatestJobsAsync"
                    );
            }
            catch (Exception)
            {
                return LantavoTaskExtensions.CreateCompletedTask<IEnumerable<LantavoJobItemSubset>>(null);
            }
        }


        /// <summary>
        /// Decides whether targets exist and, if so, releases the offline wait for good and unhooks
        /// both target handlers, since no further checks are needed.
        /// </summary>
        private void TestForTargets()
        {
            TraceTargetsTest("TestForTargets entry / IsSet: {0} /", _waitForTargets.IsSet);
            bool hasTargets = false;

            try
            {
                hasTargets = _targetController.Targets.Any();
            }
            catch (InvalidOperationException ioex)
            {
                Lantavo.Common.LantavoTracer.TraceDebug("exception occurred on '_targetController.Targets.Any()': {0}",
                    LantavoNewToolsPortable.MessageAndType(ioex));
                // An InvalidOperationException from reading Targets counts as having targets, so
                // the event is set and any waiting refreshes go on instead of blocking.
                hasTargets = true;
            }
            catch (Exception ex)
            {
                TraceTargetsTest("TestForTargets exception / IsSet: {0} / exception: {1} /", _waitForTargets.IsSet,
                    LantavoNewToolsPortable.MessageAndType(ex));
                Lantavo.Common.LantavoTracer.TraceExceptionMessageAndType(ex, "exception occurred on '_targetController.Targets.Any()'");
            }

            if (hasTargets)
            {
                TraceTargetsTest("before signal / IsSet: {0} /", _waitForTargets.IsSet);
                _waitForTargets.Set();
                TraceTargetsTest("after  signal / IsSet: {0} /", _waitForTargets.IsSet);
                _targetController.TargetsCollectionChanged -= TargetController_TargetsCollectionChanged;
                _targetController.Targets.CollectionChanged -= TargetController_Targets_CollectionChanged;
            }
            TraceTargetsTest("TestForTargets exit  / IsSet: {0} / hasTargets: {1} /", _waitForTargets.IsSet, hasTargets);
        }

        /// <summary>
        /// Runs on whichever thread raises the event and does not go through the dispatcher,
        /// refreshing pending, finished and stored jobs in that order.
        /// </summary>
        private void MediaInfoController_MediaInfoSubsetsForTargetChanged(
            object sender,
            EventArgs e
            )
        {
            RefreshUnitaryProperties(PendingJobs);
            RefreshUnitaryProperties(FinishedJobs);
            RefreshUnitaryProperties(StoredJobs);
        }

        /// <summary>
        /// Reacts to changes in the Targets collection itself only with tracing; a new test for
        /// targets is triggered only by TargetsCollectionChanged below.
        /// </summary>
        private void TargetController_Targets_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            TraceTargetsTest("TargetController.Targets.CollectionChanged was raised / IsSet: {0} /", _waitForTargets.IsSet);
            TraceTargetsTest("no TestForTargets here");
        }

        /// <summary>
        /// Checks the targets again each time the controller reports a change, until TestForTargets
        /// finds one and unhooks this handler.
        /// </summary>
        private void TargetController_TargetsCollectionChanged(object sender, EventArgs e)
        {
            TraceTargetsTest("TargetController.TargetsCollectionChanged was raised / IsSet: {0} /", _waitForTargets.IsSet);

            TestForTargets();
        }

        public static void TraceTargetsTest(String format, params object[] parameters)
        {
        }
    }
}
