/*
 * Keeps three nested, sorted observable lists of one type of list entry: all entries, the visible
 * subset of those, and the active subset of the visible ones. A subclass supplies a delegate that
 * fetches entries, a delegate that sends entries, and the change key under which
 * FinalizeConstructor registers the refresh worker. The worker fetches entries when logged on and
 * merges them into the three lists inside a dispatcher call. It may then write them out as XML
 * files, raises one event for each list that changed, and finally raises a general update event.
 * Sending entries only calls the transmit delegate; within this class the lists are changed only
 * by the refresh worker.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using De.Lantavo.Common;
using De.Lantavo.Common.Model;

namespace De.Lantavo.Client.Common.Controllers
{
    /// <summary>
    /// T must be a reference type so that null entries can be filtered out and the Find methods can
    /// return null when no Id matches.
    /// </summary>
    public abstract class LantavoListEntryController<T> : LantavoController, ILantavoListEntryController<T>, ILantavoListEntryProvider<T>
        where T : class, ILantavoListEntry
    {
        #region Fields

        /// <summary>
        /// Extra filter: returning true keeps an otherwise visible entry out of VisibleListEntries,
        /// and therefore also out of ActiveListEntries.
        /// </summary>
        private readonly Func<T, Boolean> _excludeFromVisibleListEntries;
        /// <summary>
        /// Fetches the current entries; if this is null or returns null, the merge runs against an
        /// empty list.
        /// </summary>
        private readonly Func<ILantavoCommunicationContext, IEnumerable<T>> _retrieveListEntries;
        /// <summary>
        /// Sends added or changed entries; when it is null, AddOrUpdateListEntries does nothing.
        /// </summary>
        private readonly Action<ILantavoCommunicationContext, IEnumerable<T>> _transmitListEntries;

        /// <summary>
        /// Change key that FinalizeConstructor maps to the refresh helper.
        /// </summary>
        private readonly LantavoChanges _updateChange;

        private readonly LantavoTaskExecutionHelper _executorUpdateCollections;

        #endregion


        #region Properties

        /// <summary>
        /// Merged entries matched by Id, sorted by LantavoListEntry.SortComparer after every
        /// refresh.
        /// </summary>
        private readonly ObservableCollection<T> _allListEntries;
        public ObservableCollection<T> AllListEntries { get { return this._allListEntries; } }

        /// <summary>
        /// Entries of AllListEntries that pass IsVisible, kept in the same sort order.
        /// </summary>
        private readonly ObservableCollection<T> _visibleListEntries;
        public ObservableCollection<T> VisibleListEntries { get { return this._visibleListEntries; } }

        /// <summary>
        /// Entries of VisibleListEntries whose IsActive is set.
        /// </summary>
        private readonly ObservableCollection<T> _activeListEntries;
        public ObservableCollection<T> ActiveListEntries { get { return this._activeListEntries; } }

        #endregion


        #region Contructor + Initialization

        /// <summary>
        /// Passes a null exclusion filter, so only each entry's own IsVisible flag decides
        /// visibility.
        /// </summary>
        protected LantavoListEntryController(
            ILantavoCommunicationContext communicationContext,
            ILantavoChangesManager changesManager,
            ILantavoConnectionController connectionController,
            Func<ILantavoCommunicationContext, IEnumerable<T>> retrieveListEntries,
            Action<ILantavoCommunicationContext, IEnumerable<T>> transmitListEntries,
            LantavoChanges updateChange)
            : this(communicationContext, changesManager, connectionController, null, retrieveListEntries, transmitListEntries, updateChange)
        { }

        /// <summary>
        /// The page-size sub-controllers call FinalizeConstructor right after this constructor;
        /// that call is where the refresh helper is tied to the update change.
        /// </summary>
        protected LantavoListEntryController(
            ILantavoCommunicationContext communicationContext,
            ILantavoChangesManager changesManager,
            ILantavoConnectionController connectionController,
            Func<T, Boolean> excludeFromVisibleListEntries,
            Func<ILantavoCommunicationContext, IEnumerable<T>> retrieveListEntries,
            Action<ILantavoCommunicationContext, IEnumerable<T>> transmitListEntries,
            LantavoChanges updateChange)
            : base(communicationContext, changesManager, connectionController)
        {
            // A null filter becomes one that excludes nothing, so IsVisible can call it without a
            // null check.
            this._excludeFromVisibleListEntries = excludeFromVisibleListEntries ?? (x => false);
            this._retrieveListEntries = retrieveListEntries;
            this._transmitListEntries = transmitListEntries;
            this._updateChange = updateChange;

            this._allListEntries = new ObservableCollection<T>();
            this._visibleListEntries = new ObservableCollection<T>();
            this._activeListEntries = new ObservableCollection<T>();

            // Only the worker is bound here; its change key is attached in FinalizeConstructor.
            this._executorUpdateCollections = new LantavoTaskExecutionHelper("ListEntryController-UpdateCollections")
                .SetWorker(UpdateCollectionsViaExecutionHelperAsync);
        }

        protected override Boolean FinalizeConstructor(
            Func<Task> finallyInitializeAsync = null,
            ChangeDictionary changeDictionary = null,
            params LantavoTaskExecutionHelper[] additionalExecutionHelpers)
        {
            // The class's own update change goes in first; caller-supplied entries are appended
            // after it, and a null dictionary adds nothing.
            var realChangeDictionary = new ChangeDictionary { { this._updateChange, this._executorUpdateCollections } };
            if (changeDictionary != null)
                foreach (var changeDictionaryEntry in changeDictionary)
                    realChangeDictionary.Add(changeDictionaryEntry.Key, changeDictionaryEntry.Value);

            return base.FinalizeConstructor(finallyInitializeAsync, realChangeDictionary, additionalExecutionHelpers);
        }

        #endregion


        #region Functions (ILantavoListEntryController<T> - Public)

        /// <summary>
        /// Searches only the active list, so an entry that exists but is hidden or inactive yields
        /// null; the first Id match wins.
        /// </summary>
        public T FindActiveListEntryById(Int32 id)
        {
            return this.ActiveListEntries.FirstOrDefault(x => x.Id == id);
        }

        /// <summary>
        /// Searches the full list, including hidden and inactive entries.
        /// </summary>
        public T FindAllListEntryById(Int32 id)
        {
            return this.AllListEntries.FirstOrDefault(x => x.Id == id);
        }

        public void AddOrUpdateListEntry(T entry)
        {
            // A null entry is dropped in AddOrUpdateListEntries, so nothing is sent for it.
            this.AddOrUpdateListEntries(new[] { entry });
        }

        public void AddOrUpdateListEntries(IEnumerable<T> entries)
        {
            // Nothing is sent when the transmit delegate or the input is null, or when every entry
            // is null. For example, [a, null, b] sends [a, b]. The local lists are not touched
            // here.
            if (this._transmitListEntries == null || entries == null)
                return;

            var realEntries = entries.Where(x => x != null).ToList();
            if (realEntries.Any())
                this._transmitListEntries(this.CommunicationContext, realEntries);
        }

        #endregion


        #region Functions (Private)

        private async Task UpdateCollectionsViaExecutionHelperAsync()
        {
            // Without a logon or a fetch delegate the retrieved list is empty. The fetch runs
            // before the dispatcher call, and only the merge happens inside it.
            var canRetrieveListEntries = this.ConnectionController.IsLoggedOn && this._retrieveListEntries != null;
            var retrievedListEntries = (canRetrieveListEntries ? this._retrieveListEntries(this.CommunicationContext)?.ToList() : null) ?? new List<T>();
            var dispatcherResult = await LantavoDispatcherHelper.RunNormalPriorityAsync(() =>
            {
                var result = new LantavoListEntryControllerDispatcherHelperResult();

                // Nulls are dropped for the merge only; the unfiltered list still goes to
                // WriteListEntriesIfRequired below.
                var realRetrievedListEntries = retrievedListEntries.Where(x => x != null).ToList();
                // For each pair matched by Id, the delegate copies content from the retrieved
                // entry into the existing one.
                result.AllListEntriesUpdated = this._allListEntries.UpdateFrom(realRetrievedListEntries, LantavoListEntry.IdComparer, (entry, other) => entry.CopyContentFrom(other, false));
                this._allListEntries.ReorderCollection(LantavoListEntry.SortComparer);

                // Visible entries come from the freshly merged and sorted full list, and active
                // entries come from visible ones below. This order keeps every active entry
                // visible and every visible entry in the full list.
                var visibleListEntries = this._allListEntries.Where(this.IsVisible).ToList();
                result.VisibleListEntriesUpdated = this._visibleListEntries.UpdateCollectionFrom(visibleListEntries, LantavoListEntry.IdComparer);
                this._visibleListEntries.ReorderCollection(LantavoListEntry.SortComparer);

                var activeListEntries = this._visibleListEntries.Where(x => x.IsActive).ToList();
                result.ActiveListEntriesUpdated = this._activeListEntries.UpdateCollectionFrom(activeListEntries, LantavoListEntry.IdComparer);
                this._activeListEntries.ReorderCollection(LantavoListEntry.SortComparer);

                return result;
            });

            // XML output follows only an actual fetch attempt, never the empty fallback list.
            if (canRetrieveListEntries)
                this.WriteListEntriesIfRequired(retrievedListEntries);
            // Events fire after the dispatcher call returns, one for each list whose update
            // reported a change.
            if (dispatcherResult.AllListEntriesUpdated)
                this.OnAllListEntriesUpdatedSuccessfully();
            if (dispatcherResult.VisibleListEntriesUpdated)
                this.OnVisibleListEntriesUpdatedSuccessfully();
            if (dispatcherResult.ActiveListEntriesUpdated)
                this.OnActiveListEntriesUpdatedSuccessfully();
            // Raised on every run, even when no list changed.
            this.OnListEntriesUpdated();
        }

        private Boolean IsVisible(T x)
        {
            // Visible only if the entry's own flag is set and the exclusion filter does not reject
            // it.
            return x.IsVisible && !this._excludeFromVisibleListEntries(x);
        }

        private void WriteListEntriesIfRequired(IEnumerable<T> entries)
        {
            // Requires the WriteXmlFiles client flag and a server type that is not offline; a null
            // connection setting counts as no flag. The output type is chosen by the simple name
            // of T.
            if (this.ConnectionController.ConnectionSetting?.ClientType.HasFlag(LantavoClientTypes.WriteXmlFiles) == true && !LantavoNewToolsPortable.IsOffline(this.CommunicationContext.ServerType))
                switch (typeof(T).Name)
                {
                    case nameof(LantavoScanQualityPreset):
                        this.WriteXmlFiles<LantavoScanQualityPreset>(entries); break;
                    case nameof(LantavoFontEntry):
                        this.WriteXmlFiles<LantavoFontEntry>(entries); break;
                    case nameof(LantavoImageEntry):
                        this.WriteXmlFiles<LantavoImageEntry>(entries); break;
                    case nameof(LantavoStampPreset):
                        this.WriteXmlFiles<LantavoStampPreset>(entries); break;
                    // Page size helpers are written as LantavoPageSize items, and group helpers in
                    // the next case as LantavoPageSizeGroup items.
                    case nameof(LantavoPageSizeHelper):
                        this.WriteXmlFiles<LantavoPageSize>(entries); break;
                    case nameof(LantavoPageSizeGroupHelper):
                        this.WriteXmlFiles<LantavoPageSizeGroup>(entries); break;
                    case nameof(LantavoPageSizeMainGroup):
                        this.WriteXmlFiles<LantavoPageSizeMainGroup>(entries); break;
                    case nameof(LantavoFileFormatOutputPreset):
                        this.WriteXmlFiles<LantavoFileFormatOutputPreset>(entries); break;
                    default:
                        // Entry types not listed only produce a debug trace.
                        LantavoTracer.TraceDebug("{0}: writing XML files not required.", typeof(T).Name); break;
                }
        }

        private void WriteXmlFiles<TItem>(IEnumerable<T> entries)
            where TItem : class, ILantavoListEntry, new()
        {
            // Each entry is copied into a fresh TItem; a null entry becomes a null item, and a
            // null sequence becomes a null list.
            var transformedItems = entries?.Select(entry =>
            {
                TItem transformedItem = null;
                if (entry != null)
                {
                    transformedItem = new TItem();
                    transformedItem.CopyContentFrom(entry, false);
                }
                return transformedItem;
            }).ToList();

            // A null result is only traced. The name in parentheses appears only when TItem
            // differs from T, for example LantavoPageSizeHelper written as LantavoPageSize.
            if (this.CommunicationContext.WriteXmlFiles(transformedItems) == null)
                LantavoTracer.TraceDebug("{0}: writing XML files not possible.{1}", typeof(T).Name, typeof(T) == typeof(TItem) ? String.Empty : LantavoTracer.Format(" ({0})", typeof(TItem).Name));
        }

        #endregion


        #region Events

        public event EventHandler<EventArgs> AllListEntriesUpdatedSuccessfully;
        private void OnAllListEntriesUpdatedSuccessfully()
        {
            this.AllListEntriesUpdatedSuccessfully.Raise(this, EventArgs.Empty);
        }

        public event EventHandler<EventArgs> VisibleListEntriesUpdatedSuccessfully;
        private void OnVisibleListEntriesUpdatedSuccessfully()
        {
            this.VisibleListEntriesUpdatedSuccessfully.Raise(this, EventArgs.Empty);
        }

        public event EventHandler<EventArgs> ActiveListEntriesUpdatedSuccessfully;
        private void OnActiveListEntriesUpdatedSuccessfully()
        {
            this.ActiveListEntriesUpdatedSuccessfully.Raise(this, EventArgs.Empty);
        }

        /// <summary>
        /// Raised after every refresh, after any of the three list-specific events.
        /// </summary>
        public event EventHandler<EventArgs> ListEntriesUpdated;
        private void OnListEntriesUpdated()
        {
            this.ListEntriesUpdated.Raise(this, EventArgs.Empty);
        }

        #endregion
    }
}
