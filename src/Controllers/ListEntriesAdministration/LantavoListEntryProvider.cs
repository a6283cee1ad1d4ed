/*
 * Keeps an observable list of the controller's active entries, filtered down to those the
 * signed-in user may see: every public entry plus the private entries that user owns. The list is
 * rebuilt once at construction and again whenever the controller reports a successful refresh or
 * the authentication property changes. Each rebuild filters a snapshot first and then merges it
 * into the observable collection through the dispatcher helper.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Linq.Expressions;
using De.Lantavo.Common;
using De.Lantavo.Common.Model;

namespace De.Lantavo.Client.Common.Controllers.ListEntriesAdministration
{
    public class LantavoListEntryProvider<T> : ILantavoListEntryProvider<T>
        where T : class, ILantavoListEntry
    {
        private ILantavoListEntryController<T> _controller;

        private ILantavoAuthenticationProvider _authenticationProvider;
        /// <summary>
        /// This is the same collection instance for the provider's whole lifetime. Consumers bind
        /// to it, and rebuilds merge into it rather than replacing it.
        /// </summary>
        private readonly ObservableCollection<T> _activeListEntries = new ObservableCollection<T>();

        public ObservableCollection<T> ActiveListEntries
        {
            get { return _activeListEntries; }
        }

        public LantavoListEntryProvider(ILantavoListEntryController<T> controller,
                                    ILantavoAuthenticationProvider authenticationProvider)
        {
            if (controller == null)
            {
                throw new ArgumentNullException(LantavoNewToolsPortable.GetMemberName(() => controller));
            }

            if (authenticationProvider == null)
            {
                throw new ArgumentNullException(LantavoNewToolsPortable.GetMemberName(() => authenticationProvider));
            }

            _controller = controller;
            _authenticationProvider = authenticationProvider;

            // The list is filled before the handlers are attached. Its dispatched task is not
            // awaited here.
            UpdateActiveList();

            _authenticationProvider.PropertyChanged += AuthenticationProvider_PropertyChanged;
            _controller.ActiveListEntriesUpdatedSuccessfully += Controller_ActiveListEntriesUpdatedSuccessfully;
        }

        public T FindActiveListEntryById(int id)
        {
            // Searches only the filtered list, so a private entry of another user returns null
            // even when it exists.
            return ActiveListEntries.FirstOrDefault(x => x.Id == id);
        }

        public T FindAllListEntryById(int id)
        {
            // Bypasses both the user filter and the active filter by reading the controller's full
            // list.
            return _controller.AllListEntries.FirstOrDefault(x => x.Id == id);
        }

        private void Controller_ActiveListEntriesUpdatedSuccessfully(object sender, EventArgs e)
        {
            try
            {
                UpdateActiveList();
            }
            catch (Exception ex)
            {
                LantavoTracer.TraceException(ex);
            }
        }

        private void AuthenticationProvider_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            try
            {
                // Other property changes on the authentication provider are ignored. Only a change
                // of authentication alters who may see private entries.
                if (e.PropertyName == LantavoUserAccountingController.AuthenticationPropertyName)
                {
                    UpdateActiveList();
                }
            }
            catch (Exception ex)
            {
                LantavoTracer.TraceException(ex);
            }
        }

        private void UpdateActiveList()
        {
            // With no authentication or no user, the id stays 0. In that case the only private
            // entries shown are those whose UserId is 0.
            var currentUserId = 0;
            if (_authenticationProvider.Authentication != null && _authenticationProvider.Authentication.User != null)
            {
                currentUserId = _authenticationProvider.Authentication.User.Id;
            }

            // Example: with user 7 signed in, public entries are kept, and private entries are
            // kept only when UserId is 7. ToList fixes the snapshot before it is handed to the
            // dispatcher.
            var filteredList = _controller.ActiveListEntries.Where(x => !x.IsPrivate || x.UserId == currentUserId).ToList();
            // The merge uses the id comparer and runs through the dispatcher helper. Its task is
            // not awaited, so the handlers return before the collection changes.
            LantavoDispatcherHelper.RunNormalPriorityAsync(() => _activeListEntries.UpdateCollectionFrom(filteredList, LantavoListEntry.IdComparer));
        }
    }
}
