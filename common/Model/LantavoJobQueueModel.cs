/*
 * Models the server's job queues and the tree a queued job is listed as: an item holds files,
 * files hold pages, pages hold areas, areas hold panels and panels hold objects. Each level is a
 * LantavoJobSubsetBase whose Children step one level down. After a tree arrives,
 * SetProvidersRecursively hands every node the same providers, and InitializeManuallyRecursively
 * replaces lists left null with empty ones. RefreshUnitaryProperties reads only the children's
 * current media, so a correct result needs the tree refreshed from the bottom up, with providers
 * set before the areas refresh.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;

namespace De.Lantavo.Common.Model
{
    /// <summary>
    /// Running is the zero value, so a status with neither flag set reads as Running; Paused and
    /// UrgentOnly are separate bits that can be set together (value 3).
    /// </summary>
    [Flags]
    public enum LantavoPendingJobsQueueStatus
    {
        Running = 0,
        Paused = 1,
        UrgentOnly = 2
    }

    public enum LantavoJobQueue
    {
        PendingJobs,
        FinishedJobs,
        StoredJobs
    }

    public enum LantavoJobItemModification
    {
        Undefined,
        Hold,
        Release,
        Delete
    }

    public class LantavoJobQueueStatus : LantavoModelBase
    {
        public int NumberOfJobs { get; set; }

        /// <summary>
        /// Copies each data member of other that differs and raises PropertyChanged for it; a null
        /// other, or this same object, leaves the status unchanged.
        /// </summary>
        public void Merge(LantavoJobQueueStatus other)
        {
            CopyMembersFrom(other);
        }
    }

    /// <summary>
    /// A level of a job as the queues list it. Its unitary media is the medium that all of its
    /// parts share (null when they differ); job areas take theirs from the media info subset
    /// provider.
    /// </summary>
    public abstract class LantavoJobSubsetBase : LantavoModelBase
    {
        /// <summary>
        /// Serializers and the member copying and comparing of LantavoModelBase skip this property;
        /// providers come only through SetProvidersRecursively.
        /// </summary>
        [IgnoreDataMember]
        public ILantavoProviders Providers { get; set; }

        [IgnoreDataMember]
        public LantavoMediaInfoSubset UnitaryMediaInfoSubset { get; protected set; }

        /// <summary>
        /// Each level yields its list of parts, or nothing while that list is null, so the
        /// recursive walks work even before InitializeManually has run.
        /// </summary>
        protected abstract IEnumerable<LantavoJobSubsetBase> Children { get; }

        public void SetProvidersRecursively(ILantavoProviders providers)
        {
            Providers = providers;
            foreach (var child in Children)
            {
                child.SetProvidersRecursively(providers);
            }
        }

        /// <summary>
        /// Completes a subset the server sent: lists it left out become empty.
        /// </summary>
        public void InitializeManuallyRecursively()
        {
            InitializeManually();
            foreach (var child in Children)
            {
                child.InitializeManuallyRecursively();
            }
        }

        protected abstract void InitializeManually();

        public void InitializeUnitaryProperties()
        {
            // Clears only this node's medium, not its children's.
            UnitaryMediaInfoSubset = null;
        }

        public virtual void RefreshUnitaryProperties()
        {
            // Distinct compares the subsets by reference, so two equal-looking but separate
            // instances count as different media. A null child medium counts as a value: pages
            // with media A, A and A give [A] and so A, while A, A and null give [A, null] and so
            // null. No children give an empty list, which also yields null.
            var media = Children.Select(x => x.UnitaryMediaInfoSubset).Distinct().ToList();
            UnitaryMediaInfoSubset = media.Count == 1 ? media[0] : null;
        }
    }

    public class LantavoJobItemSubset : LantavoJobSubsetBase
    {
        /// <summary>
        /// Items are compared by their Id alone, so an item whose other values changed still
        /// matches its older copy.
        /// </summary>
        public static IEqualityComparer<LantavoJobItemSubset> IdComparer { get; } = LantavoTransformationComparer.Create<LantavoJobItemSubset, long>(x => x.Id);

        /// <summary>
        /// Takes the other subset's values where they differ; returns whether any did.
        /// </summary>
        public static Func<LantavoJobItemSubset, LantavoJobItemSubset, bool> UpdaterIfNecessary { get; } = (target, source) => target.CopyMembersFrom(source);

        public long Id { get; set; }

        public bool IsOnHold { get; set; }

        public List<LantavoJobFileSubset> JobFileSubsets { get; set; }

        protected override IEnumerable<LantavoJobSubsetBase> Children => JobFileSubsets ?? Enumerable.Empty<LantavoJobSubsetBase>();

        protected override void InitializeManually()
        {
            JobFileSubsets = JobFileSubsets ?? new List<LantavoJobFileSubset>();
        }
    }

    public class LantavoJobFileSubset : LantavoJobSubsetBase
    {
        public List<LantavoJobPageSubset> JobPageSubsets { get; set; }

        protected override IEnumerable<LantavoJobSubsetBase> Children => JobPageSubsets ?? Enumerable.Empty<LantavoJobSubsetBase>();

        protected override void InitializeManually()
        {
            JobPageSubsets = JobPageSubsets ?? new List<LantavoJobPageSubset>();
        }
    }

    public class LantavoJobPageSubset : LantavoJobSubsetBase
    {
        public List<LantavoJobAreaSubset> JobAreaSubsets { get; set; }

        protected override IEnumerable<LantavoJobSubsetBase> Children => JobAreaSubsets ?? Enumerable.Empty<LantavoJobSubsetBase>();

        protected override void InitializeManually()
        {
            JobAreaSubsets = JobAreaSubsets ?? new List<LantavoJobAreaSubset>();
        }
    }

    public class LantavoJobAreaSubset : LantavoJobSubsetBase
    {
        public long TargetId { get; set; }

        public LantavoMediaIdentifier MediaIdentifier { get; set; }

        public List<LantavoJobPanelSubset> JobPanelSubsets { get; set; }

        protected override IEnumerable<LantavoJobSubsetBase> Children => JobPanelSubsets ?? Enumerable.Empty<LantavoJobSubsetBase>();

        protected override void InitializeManually()
        {
            JobPanelSubsets = JobPanelSubsets ?? new List<LantavoJobPanelSubset>();
        }

        public override void RefreshUnitaryProperties()
        {
            // Areas ignore their panels and ask the media info subset provider for the medium that
            // MediaIdentifier names on TargetId. The result is null when there is no identifier,
            // no Providers or no provider.
            UnitaryMediaInfoSubset = MediaIdentifier == null ? null : Providers?.MediaInfoSubsetProvider?.GetMediaInfoSubsetForTargetByIdentifier(TargetId, MediaIdentifier);
        }
    }

    public class LantavoJobPanelSubset : LantavoJobSubsetBase
    {
        public List<LantavoJobObjectSubset> JobObjectSubsets { get; set; }

        protected override IEnumerable<LantavoJobSubsetBase> Children => JobObjectSubsets ?? Enumerable.Empty<LantavoJobSubsetBase>();

        protected override void InitializeManually()
        {
            JobObjectSubsets = JobObjectSubsets ?? new List<LantavoJobObjectSubset>();
        }
    }

    /// <summary>
    /// The smallest level of a job; it has no parts of its own, so nothing makes it unitary.
    /// </summary>
    public class LantavoJobObjectSubset : LantavoJobSubsetBase
    {
        /// <summary>
        /// With no children, the base RefreshUnitaryProperties finds no media and sets null.
        /// </summary>
        protected override IEnumerable<LantavoJobSubsetBase> Children => Enumerable.Empty<LantavoJobSubsetBase>();

        protected override void InitializeManually()
        {
        }
    }
}
