using System;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using De.Lantavo.Common;
using De.Lantavo.Common.Model;

namespace De.Lantavo.Client.Common
{
    /// <summary>
    /// Provides the filtered list of job template subsets of a
    /// ILantavoJobItemsController.
    /// </summary>
    public class LantavoJobTemplateSubsetProvider : ILantavoJobTemplateSubsetProvider
    {
        /// <summary>
        /// Keeps a filtered copy of the controller's templates: public ones plus the private ones
        /// of the logged-in user.
        /// </summary>
        private Controllers.ILantavoJobItemsController _controller;
        private ILantavoAuthenticationProvider _authenticationProvider;
        private readonly ObservableCollection<LantavoJobTemplateSubset> _jobTemplates;
        /// <summary>
        /// The filtered list of templates.
        /// </summary>
        public ObservableCollection<LantavoJobTemplateSubset> JobTemplateSubsets
        {
            get { return _jobTemplates; }
        }

        /// <summary>
        /// Creates a new provider that filters and sorts the templates of the given
        /// job item controller. Filtering happens with regard to the logged in user.
        /// </summary>
        /// <param name="controller">The controller that contains the templates.</param>
        /// <param name="authenticationProvider">The provider with the logged in user.</param>
        public LantavoJobTemplateSubsetProvider(Controllers.ILantavoJobItemsController controller, ILantavoAuthenticationProvider authenticationProvider)
        {
            // Both arguments are checked before any field is set or any handler attached.
            if (controller == null) { throw new ArgumentNullException("controller"); }
            if (authenticationProvider == null) { throw new ArgumentNullException("authenticationProvider"); }

            _jobTemplates = new ObservableCollection<LantavoJobTemplateSubset>();
            _controller = controller;
            _authenticationProvider = authenticationProvider;

            // The first fill runs before the handlers are attached and goes through the same path
            // as later updates.
            UpdateActiveList();

            _authenticationProvider.PropertyChanged += AuthenticationProvider_PropertyChanged;
            _controller.JobTemplateSubsets.CollectionChanged += JobTemplateSubsets_CollectionChanged;
        }

        /// <summary>
        /// Exceptions are traced, not rethrown, so a failing refilter does not escape into the
        /// collection that raised the event.
        /// </summary>
        private void JobTemplateSubsets_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            try
            {
                UpdateActiveList();
            }
            catch (Exception exception)
            {
                LantavoTracer.TraceException(exception);
            }
        }

        private void AuthenticationProvider_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            try
            {
                // Only a change of the authentication property triggers a refilter; other
                // properties are ignored.
                if (e.PropertyName == Controllers.LantavoUserAccountingController.AuthenticationPropertyName)
                {
                    UpdateActiveList();
                }
            }
            catch (Exception exception)
            {
                LantavoTracer.TraceException(exception);
            }
        }

        /// <summary>
        /// Event will be triggered when the JobTemplateSubsets Collection changed.
        /// </summary>
        public event EventHandler<EventArgs> JobTemplateSubsetsChanged;
        private void OnJobTemplateSubsetsChanged()
        {
            LantavoNewToolsPortable.Raise(JobTemplateSubsetsChanged, this, new EventArgs());
        }

        private void UpdateActiveList()
        {
            // With no logged-in user the id stays -1, so only public templates pass, plus any
            // private one whose UserId is -1.
            int currentUserId = -1;
            if (_authenticationProvider.Authentication != null && _authenticationProvider.Authentication.User != null)
            {
                currentUserId = _authenticationProvider.Authentication.User.Id;
            }

            // ToList takes the snapshot before dispatching, so the later update uses the list as
            // filtered at this moment.
            var filteredList = _controller.JobTemplateSubsets.Where(x => !x.IsPrivate || x.UserId == currentUserId).ToList();
            LantavoDispatcherHelper.RunNormalPriorityAsync(() =>
                {
                    // The collection is updated in place by id rather than replaced, so bound
                    // views keep the same instance. The event is raised after the update.
                    LantavoNewToolsPortable.UpdateCollectionFrom(_jobTemplates, filteredList, LantavoJobTemplateSubset.IdComparer);
                    OnJobTemplateSubsetsChanged();
                });
        }
    }
}
