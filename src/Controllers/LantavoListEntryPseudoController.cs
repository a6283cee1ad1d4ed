namespace De.Lantavo.Client.Common.Controllers
{
    #region Using Directives

    using System;
    using System.Collections.Concurrent;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Linq;
    using System.Threading.Tasks;
    using De.Lantavo.Common;
    using De.Lantavo.Common.Model;

    #endregion

    /// <summary>
    ///     Implements a a list entry controller adapted to its content need.
    /// </summary>
    /// <typeparam name="T">An <see cref="ILantavoListEntry" />.</typeparam>
    public abstract class LantavoListEntryPseudoController<T> : LantavoControllerBase, ILantavoListEntryController<T>, ILantavoControllerBase, ILantavoDownloadAcceptor where T : class, ILantavoListEntry
    {
        #region Private Fields

        private readonly Func<T, bool> _excludeFromVisibleListEntries;

        private readonly LantavoTaskExecutionHelper _executorUpdateCollections;

        #endregion

        #region Collection Fields

        private readonly ObservableCollection<T> _allListEntries;

        private readonly ObservableCollection<T> _visibleListEntries;

        private readonly ObservableCollection<T> _activeListEntries;

        #endregion

        #region Protected Constructors

        /// <summary>
        ///     Initializes a new instance of the <see cref="LantavoListEntryPseudoController{T}" /> class.
        /// </summary>
        protected LantavoListEntryPseudoController()
            : this(null)
        {
        }

        /// <summary>
        ///     Initializes a new instance of the <see cref="LantavoListEntryPseudoController{T}" /> class.
        /// </summary>
        /// <param name="excludeFromVisibleListEntries">Optional.A function to decide which entries are not contained in <see cref="VisibleListEntries" />. Name: excludeFromVisibleListEntries.</param>
        protected LantavoListEntryPseudoController(Func<T, bool> excludeFromVisibleListEntries)
            : base(true)
        {
            // With no filter given, nothing is excluded, so the visible list holds every entry
            // whose IsVisible is true.
            _excludeFromVisibleListEntries = excludeFromVisibleListEntries ?? (x => false);
            _allListEntries = new ObservableCollection<T>();
            _visibleListEntries = new ObservableCollection<T>();
            _activeListEntries = new ObservableCollection<T>();

            // The helper runs UpdateCollectionsViaExecutionHelperAsync one run at a time; a
            // request made during a run leads to one more run afterwards, not to one run per
            // request.
            _executorUpdateCollections = new LantavoTaskExecutionHelper("ListEntryPseudoController-UpdateCollections")
                .SetWorker(UpdateCollectionsViaExecutionHelperAsync);
        }

        #endregion

        #region ILantavoListEntryController<T> - Properties

        /// <summary>
        ///     Gets a collection that represents all list entries of known to the controller.
        /// </summary>
        public ObservableCollection<T> AllListEntries
        {
            get
            {
                return _allListEntries;
            }
        }

        /// <summary>
        ///     Gets a collection that represents all list entries of the list entry provider that are visible (<see cref="ILantavoListEntry.IsVisible" /> is <code>true</code>) without those that are on the black list (<see cref="_excludeFromVisibleListEntries" />).
        /// </summary>
        public ObservableCollection<T> VisibleListEntries
        {
            get
            {
                return _visibleListEntries;
            }
        }

        /// <summary>
        ///     Gets a collection that represents all active list entries of the list entry provider.
        /// </summary>
        public ObservableCollection<T> ActiveListEntries
        {
            get
            {
                return _activeListEntries;
            }
        }

        #endregion

        #region ILantavoListEntryController<T> - Methods

        /// <summary>
        ///     Resets this list entry controller.
        /// </summary>
        /// <remarks>
        ///     Clears <see cref="AllListEntries" />, <see cref="VisibleListEntries" />, <see cref="ActiveListEntries" />.
        /// </remarks>
        public void Reset()
        {
            // Clears the collections directly, on the calling thread, and raises none of the
            // update events.
            AllListEntries.Clear();
            VisibleListEntries.Clear();
            ActiveListEntries.Clear();
        }

        /// <summary>
        ///     Finds the list entry in the <see cref="ActiveListEntries" /> with the given id.
        /// </summary>
        /// <param name="id">An <see cref="ILantavoIdAndTagType.Id" />.</param>
        /// <returns>
        ///     A T.
        /// </returns>
        public T FindActiveListEntryById(int id)
        {
            // Returns null when no active entry has that id; the first match wins if ids repeat.
            return ActiveListEntries.FirstOrDefault(x => x.Id == id);
        }

        /// <summary>
        ///     Finds the list entry in the <see cref="AllListEntries" /> with the given id.
        /// </summary>
        /// <param name="id">An <see cref="ILantavoIdAndTagType.Id" />.</param>
        /// <returns>
        ///     A T.
        /// </returns>
        public T FindAllListEntryById(int id)
        {
            return AllListEntries.FirstOrDefault(x => x.Id == id);
        }

        /// <summary>
        ///     Adds or updates the given list entry to/in the list entry provider.
        /// </summary>
        /// <param name="entry">The list entry.</param>
        public void AddOrUpdateListEntry(T entry)
        {
            // Wraps the single entry so that derived classes implement only the batch form.
            AddOrUpdateListEntries(new[] { entry });
        }

        #endregion

        #region Methods

        /// <summary>
        ///     Adds or updates the given list of entries to/in the list entry provider.
        /// </summary>
        /// <param name="entries">An enumeration of list entries.</param>
        public abstract void AddOrUpdateListEntries(IEnumerable<T> entries);

        /// <summary>
        ///     Retrieves the list entries from this list entry controller.
        /// </summary>
        /// <returns>
        ///     An enumeration of <see cref="ILantavoListEntry" />.
        /// </returns>
        public abstract IEnumerable<T> RetrieveListEntries();

        /// <summary>
        ///     Update <see cref="AllListEntries" /> and <see cref="VisibleListEntries" /> by calling <see cref="RetrieveListEntries" />.
        /// </summary>
        /// <returns>
        ///     A Task.
        /// </returns>
        /// <remarks>
        ///     <para>
        ///         This function is thread enabled, but guarantees that only one single execution of the workload can run at a time.
        ///         If new request is made and another request is running, then only updates collection once again after the current is done.
        ///     </para>It is the responsibility of the caller to schedule the task returned by this function on the correct thread.
        /// </remarks>
        protected Task UpdateCollectionsAsync()
        {
            return _executorUpdateCollections.RunAsync();
        }

        private async Task UpdateCollectionsViaExecutionHelperAsync()
        {
            // RetrieveListEntries may return null; it is treated as an empty list, so every entry
            // is then removed from all three collections rather than the update failing.
            var retrievedListEntries = RetrieveListEntries() ?? new T[0];
            // Retrieval runs on the calling thread, while every change to the observable
            // collections runs through the dispatcher, so bound views only see changes on the
            // thread that owns them.
            var result = await LantavoDispatcherHelper.RunNormalPriorityAsync(
                () =>
                {
                    var res = new LantavoListEntryControllerDispatcherHelperResult();
                    // Null entries are dropped before the merge, so the IdComparer and
                    // CopyContentFrom are never handed a null.
                    var entries = retrievedListEntries.Where(x => x != null).ToList();
                    // Entries are matched by Id only: a match keeps the existing instance and
                    // copies the new content into it, so outside references stay valid. The result
                    // tells whether anything changed.
                    res.AllListEntriesUpdated = _allListEntries.UpdateFrom(
                        entries,
                        LantavoListEntry.IdComparer,
                        (entry, other) => entry.CopyContentFrom(other, false));

                    // Visible entries are taken from the merged _allListEntries rather than from
                    // the raw result, so they are the same instances as in AllListEntries. This
                    // step must run after the merge above.
                    var visibleEntries = _allListEntries.Where(IsIncludedInVisibleListEntries).ToList();
                    res.VisibleListEntriesUpdated = _visibleListEntries.UpdateCollectionFrom(visibleEntries, LantavoListEntry.IdComparer);

                    // Active entries are a subset of the visible ones, so an entry that is active
                    // but hidden or excluded never appears in ActiveListEntries. The order all,
                    // then visible, then active is required.
                    var activeEntries = _visibleListEntries.Where(x => x.IsActive).ToList();
                    res.ActiveListEntriesUpdated = _activeListEntries.UpdateCollectionFrom(activeEntries, LantavoListEntry.IdComparer);
                    return res;
                });
            // The events are raised after the dispatcher work has finished and only for
            // collections that actually changed, so handlers see the final state of all three
            // lists.
            if (result.AllListEntriesUpdated)
            {
                OnAllListEntriesUpdatedSuccessfully();
            }

            if (result.VisibleListEntriesUpdated)
            {
                OnVisibleListEntriesUpdatedSuccessfully();
            }

            if (result.ActiveListEntriesUpdated)
            {
                OnActiveListEntriesUpdatedSuccessfully();
            }

            // ListEntriesUpdated is raised on every run, even when nothing changed, and after the
            // specific events.
            OnListEntriesUpdated();
        }

        #endregion

        #region Event Handling

        /// <summary>
        ///     Occurs when all was updated successfully.
        /// </summary>
        public event EventHandler<EventArgs> AllListEntriesUpdatedSuccessfully;

        private void OnAllListEntriesUpdatedSuccessfully()
        {
            AllListEntriesUpdatedSuccessfully.Raise(this, EventArgs.Empty);
        }

        #endregion

        #region ILantavoListEntryController<T> - Event Handling

        /// <summary>
        ///     Occurs when visible entries in <see cref="VisibleListEntries" /> updated successfully.
        /// </summary>
        public event EventHandler<EventArgs> VisibleListEntriesUpdatedSuccessfully;

        private void OnVisibleListEntriesUpdatedSuccessfully()
        {
            VisibleListEntriesUpdatedSuccessfully.Raise(this, EventArgs.Empty);
        }

        #endregion

        #region ILantavoListEntryController<T> - Event Handling

        /// <summary>
        ///     Occurs when all (<see cref="AllListEntries" />), visible <see cref="VisibleListEntries" />) and active (<see cref="ActiveListEntries" />) entries
        ///     have been updated successfully.
        /// </summary>
        public event EventHandler<EventArgs> ListEntriesUpdated;

        private void OnListEntriesUpdated()
        {
            ListEntriesUpdated.Raise(this, EventArgs.Empty);
        }

        /// <summary>
        ///     Occurs when active entries in <see cref="ActiveListEntries" /> updated successfully.
        /// </summary>
        public event EventHandler<EventArgs> ActiveListEntriesUpdatedSuccessfully;

        private void OnActiveListEntriesUpdatedSuccessfully()
        {
            ActiveListEntriesUpdatedSuccessfully.Raise(this, EventArgs.Empty);
        }

        #endregion

        #region Private Methods

        /// <summary>
        ///     Determined whether the given entry is visible.
        /// </summary>
        /// <param name="x">An <see cref="ILantavoListEntry" />.</param>
        /// <returns>
        ///     <code>true</code>if <see cref="ILantavoListEntry.IsVisible" /> is <code>true</code> and and the function in <see cref="_excludeFromVisibleListEntries" /> is <code>false</code>.
        /// </returns>
        private bool IsIncludedInVisibleListEntries(T x)
        {
            // Both conditions must hold: IsVisible must be true and the exclusion function must
            // return false.
            return x.IsVisible && !_excludeFromVisibleListEntries(x);
        }

#endregion
    }
}
