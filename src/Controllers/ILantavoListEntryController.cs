using System;
using System.ComponentModel;
using System.Collections.ObjectModel;
using System.Collections.Generic;
using De.Lantavo.Common.Model;

namespace De.Lantavo.Client.Common.Controllers
{
    /// <summary>
    /// Generic contract for a server-backed list of entries. The three collections are views over
    /// the same entries: all of them, those not hidden, and those not obsolete, each with its own
    /// update event.
    /// </summary>
    public interface ILantavoListEntryController<T> : ILantavoControllerBase, ILantavoDownloadAcceptor, INotifyPropertyChanged
         where T : ILantavoListEntry
    {
        /// <summary>
        /// Gets all list entries without filter.
        /// </summary>
        ObservableCollection<T> AllListEntries
        {
            get;
        }

        /// <summary>
        /// Gets all list entries matching the IsHidden property.
        /// </summary>
        ObservableCollection<T> VisibleListEntries
        {
            get;
        }

        /// <summary>
        /// Gets all list entries matching the Obsolete property.
        /// </summary>
        ObservableCollection<T> ActiveListEntries
        {
            get;
        }

        /// <summary>
        /// Adds a new list entry or updates an existing one.
        /// </summary>
        void AddOrUpdateListEntry(T entry);

        /// <summary>
        /// Adds new entries or updates the existing ones.
        /// </summary>
        /// <param name="entries">The new or updated list entries.</param>
        void AddOrUpdateListEntries(IEnumerable<T> entries);

        /// <summary>
        /// Occurs when all list entries were updated successfully.
        /// </summary>
        event EventHandler<EventArgs> AllListEntriesUpdatedSuccessfully;

        /// <summary>
        /// Occurs when all visible list entries were updated successfully.
        /// </summary>
        event EventHandler<EventArgs> VisibleListEntriesUpdatedSuccessfully;

        /// <summary>
        /// Occurs when the list entries were updated in some way.
        /// </summary>
        event EventHandler<EventArgs> ListEntriesUpdated;

        /// <summary>
        /// Occurs when all active list entries were updated successfully.
        /// </summary>
        event EventHandler<EventArgs> ActiveListEntriesUpdatedSuccessfully;
    }


    /// <summary>
    /// Same list surface as ILantavoListEntryController, but without the controller base and download
    /// handling, for lists that are not bound to a server controller of their own.
    /// </summary>
    public interface ILantavoListEntryPseudoController<T> : INotifyPropertyChanged
        where T : ILantavoListEntry
    {
        /// <summary>
        /// Gets all list entries without filter.
        /// </summary>
        ObservableCollection<T> AllListEntries
        {
            // All entries, with no filter applied.
            get;
        }

        /// <summary>
        /// Gets all list entries matching the IsHidden property.
        /// </summary>
        ObservableCollection<T> VisibleListEntries
        {
            get;
        }

        /// <summary>
        /// Gets all list entries matching the Obsolete property.
        /// </summary>
        ObservableCollection<T> ActiveListEntries
        {
            get;
        }

        /// <summary>
        /// Adds a new list entry or updates an existing one.
        /// </summary>
        void AddOrUpdateListEntry(T entry);

        /// <summary>
        /// Adds new entries or updates the existing ones.
        /// </summary>
        /// <param name="entries">The new or updated list entries.</param>
        void AddOrUpdateListEntries(IEnumerable<T> entries);

        /// <summary>
        /// Occurs when all list entries were updated successfully.
        /// </summary>
        event EventHandler<EventArgs> AllListEntriesUpdatedSuccessfully;

        /// <summary>
        /// Occurs when all visible list entries were updated successfully.
        /// </summary>
        event EventHandler<EventArgs> VisibleListEntriesUpdatedSuccessfully;

        /// <summary>
        /// Occurs when the list entries were updated in some way.
        /// </summary>
        event EventHandler<EventArgs> ListEntriesUpdated;

        /// <summary>
        /// Occurs when all active list entries were updated successfully.
        /// </summary>
        event EventHandler<EventArgs> ActiveListEntriesUpdatedSuccessfully;
    }
}
