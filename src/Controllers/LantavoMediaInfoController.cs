using De.Lantavo.Common;
using De.Lantavo.Common.Model;
using De.Lantavo.Printer;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;
using System.Threading.Tasks;

namespace De.Lantavo.Client.Common.Controllers
{
    /// <summary>
    /// Implements functionality concerning handling media info.
    /// </summary>
    public class LantavoMediaInfoController
        : LantavoController, ILantavoMediaInfoController, ILantavoMediaInfoSubsetProvider
    {
        /// <summary>
        /// The controller keeps one cache entry per installed printer id and
        /// refreshes all of them together; it never refreshes a single printer on its own.
        /// </summary>
        private ILantavoTargetController _targetController;

        private ILantavoCache<long, LantavoMediaInfoSubset> _mediaInfoSubsetCache;
        private readonly LantavoTaskExecutionHelper _executorUpdateMediaInfoSubsetCache;

        /// <summary>
        /// Constructor of class LantavoMediaInfoController.
        /// </summary>
        /// <param name="communicationContext"></param>
        /// <param name="changesManager"></param>
        /// <param name="connectionController"></param>
        /// <param name="targetController"> </param>
        /// <param name="mediaInfoSubsetCache"></param>
        /// <param name="providers"></param>
        public LantavoMediaInfoController(
            ILantavoCommunicationContext communicationContext,
            ILantavoChangesManager changesManager,
            ILantavoConnectionController connectionController,
            ILantavoTargetController targetController,
            ILantavoCache<long, LantavoMediaInfoSubset> mediaInfoSubsetCache,
            ILantavoProviders providers) :
                base(communicationContext, changesManager, connectionController)
        {
            if (targetController == null)
            {
                throw new ArgumentNullException(
                    LantavoNewToolsPortable.GetMemberName(() => targetController));
            }

            if (mediaInfoSubsetCache == null)
            {
                throw new ArgumentNullException(
                    LantavoNewToolsPortable.GetMemberName(() => mediaInfoSubsetCache));
            }

            if (providers == null)
            {
                throw new ArgumentNullException(nameof(providers));
            }

            _targetController = targetController;

            _mediaInfoSubsetCache = mediaInfoSubsetCache;

            // This registers the controller as the process-wide media info subset provider. It
            // happens before the change handlers are wired.
            providers.MediaInfoSubsetProvider = this;

            // Every refresh goes through this one helper. It is triggered both by
            // installed-printer changes and by MediaInfo change notifications from the server.
            _executorUpdateMediaInfoSubsetCache = new LantavoTaskExecutionHelper("MediaInfoController-UpdateMediaInfoSubsetCache")
                .SetWorker(UpdateMediaInfoSubsetCacheViaExecutionHelperAsync);

            // handle the InstalledPrinters.CollectionChanged event
            // change to targets handling will trigger an update of the media info cache
            _targetController.InstalledPrinters.CollectionChanged +=
                TargetController_InstalledPrinters_CollectionChanged;

            // This registers the refresh helper to run whenever the changes manager reports
            // LantavoChanges.MediaInfo, so media edits on the server reach the cache.
            FinalizeConstructor(
                null,
                new ChangeDictionary {{LantavoChanges.MediaInfo, _executorUpdateMediaInfoSubsetCache}});
        }

        /// <summary>
        /// Implements the 'MediaInfoSubsetsForTargetChanged'-event.
        /// </summary>
        public event EventHandler<EventArgs> MediaInfoSubsetsForTargetChanged;
        /// <summary>
        /// Raises the 'MediaInfoSubsetsForTargetChanged'-event.
        /// </summary>
        private void OnMediaInfoSubsetsForTargetChanged()
        {
            LantavoNewToolsPortable.Raise(MediaInfoSubsetsForTargetChanged, this, new EventArgs());
        }

        /// <summary>
        /// Retrieves a specific <see cref="LantavoMediaInfo"/> entry for a specific Target.
        /// </summary>
        /// <param name="targetId">Id of the target.</param>
        /// <param name="mediaIdentifier">LantavoMediaIdentifier of the queried LantavoMedia.</param>
        /// <returns>LantavoMediaInfoSubset or null</returns>
        public LantavoMediaInfoSubset GetMediaInfoSubsetForTargetByIdentifier(long targetId, LantavoMediaIdentifier mediaIdentifier)
        {
            // Favorite or not, every cached medium of the target is matched. An unknown targetId
            // returns null.
            return _mediaInfoSubsetCache.Take(targetId, (current) => current.Identifier.IsSameMedia(mediaIdentifier));
        }

        /// <summary>
        /// Retrieves all <see cref="LantavoMediaInfo"/> entries for a specific target that are flagged as 'favorite'.
        /// </summary>
        /// <param name="targetId">Id of the target.</param>
        /// <returns>Collection of <see cref="LantavoMediaInfoSubset"/>.</returns>
        public ObservableCollection<LantavoMediaInfoSubset> GetMediaInfoSubsetsForTarget(long targetId)
        {
            // TakeMany throws KeyNotFoundException for a printer that has no cache entry yet. That
            // case is turned into an empty collection instead of an error.
            try
            {
                // The result holds only favorites, sorted by Order. The returned collection is a
                // new copy, so changes to it do not reach the cache.
                var result = _mediaInfoSubsetCache.TakeMany(targetId)
                    .Where(x => x.IsFavorite).OrderBy(x => x.Order);
                return new ObservableCollection<LantavoMediaInfoSubset>(result);
            }
            catch (KeyNotFoundException)
            {
                return new ObservableCollection<LantavoMediaInfoSubset>();
            }
        }

        /// <summary>
        /// Retrieves all <see cref="LantavoMediaInfo"/> entries for a specific target regardless of the flag 'isFavorite'.
        /// </summary>
        /// <param name="targetId">Id of the target.</param>
        /// <returns>Collection of <see cref="LantavoMediaInfoSubset"/>.</returns>
        public ObservableCollection<LantavoMediaInfoSubset> GetAllMediaInfoSubsetsForTarget(long targetId)
        {
            try
            {
                // The returned collection is a copy and includes non-favorites. It does not follow
                // later refreshes of the cache.
                var result = _mediaInfoSubsetCache.TakeMany(targetId);
                return new ObservableCollection<LantavoMediaInfoSubset>(result);
            }
            catch (KeyNotFoundException)
            {
                return new ObservableCollection<LantavoMediaInfoSubset>();
            }
        }

        /// <summary>
        /// Retrieves all talons at which this media is defined to be printed on.
        /// </summary>
        /// <param name="mediaGroupId">identifier of the current medium.</param>
        /// <returns></returns>
        public IEnumerable<LantavoMediaInfoSubset> GetMediaInfoSubsetsByMediaGroupId(long mediaGroupId)
        {
            // The next calls go straight to the server on each call and do not read or update the
            // local cache.
            return CommunicationContext.Execute(
                service => service.ServiceGetMediaInfoSubsetsByMediaGroupId(mediaGroupId),
                "service.ServiceGetMediaInfoSubsetsByMediaGroupId(mediaGroupId)");
        }

        /// <summary>
        /// Retrieves the file path of the specified media print mode configuration on the currently connected server.
        /// </summary>
        /// <param name="mediaPrintModeIdentifier"> </param>
        /// <returns>A lantavo media print mode version path</returns>
        public LantavoMediaPrintModeVersionPath GetMediaPrintModeVersionPath(LantavoMediaPrintModeIdentifier mediaPrintModeIdentifier)
        {
            return CommunicationContext.Execute(
                service => service.ServiceGetMediaPrintModeVersionPath(mediaPrintModeIdentifier),
                "service.ServiceGetMediaPrintModeVersionPath(mediaPrintModeIdentifier)");
        }

        /// <summary>
        /// Retrieves all media templates for a specified target.
        /// </summary>
        /// <param name="targetId">Identifier of the target.</param>
        /// <returns>A collection of LantavoMediaInfoSubsets.</returns>
        public IEnumerable<LantavoMediaInfoSubset> GetMediaTemplateSubsetsByTargetId(long targetId)
        {
            return CommunicationContext.Execute(
                service => service.ServiceGetMediaTemplateSubsetsByTargetId(targetId),
                "service.ServiceGetMediaInfoTemplatesForTarget(targetId)");
        }

        /// <summary>
        /// Retrieves the media info identified by the specified identifier.
        /// </summary>
        /// <param name="identifier">identifies the LantavoMediaInfo to retrieve.</param>
        /// <returns>A LantavoMediaInfo object.</returns>
        public LantavoMediaInfo GetMediaInfo(LantavoMediaIdentifier identifier)
        {
            return CommunicationContext.Execute(
                service => service.ServiceGetMediaInfo(identifier), "service.ServiceGetMediaInfo(identifier)");
        }

        /// <summary>
        /// Retrieves a unique identifier for new media for a specified target.
        /// </summary>
        /// <param name="targetId">Identifier of the target.</param>
        /// <returns>Identifier for new media.</returns>
        public long GetUniqueMediaIdForTarget(long targetId)
        {
            return CommunicationContext.Execute(
                service => service.ServiceGetUniqueMediaIdForTarget(targetId),
                "service.ServiceGetUniqueMediaIdForTarget(targetId)");
        }

        /// <summary>
        /// Changes the metadata of a specified medium.
        /// </summary>
        /// <param name="mediaId">Identifier of the medium.</param>
        /// <param name="mediaGroupId">media group identifier.</param>
        /// <param name="newName">New name the medium shall bear</param>
        /// <param name="isFavorite">Determines whether the media is presented/invoked as favorite or not.</param>
        /// <param name="order">Determines the order the media is presented/accessed as.</param>
        public void ChangeMedia(long mediaId, long mediaGroupId, string newName, bool isFavorite, int order)
        {
            CommunicationContext.Execute(
                service => service.ServiceChangeMedia(mediaId, mediaGroupId, newName, isFavorite, order),
                "service.ServiceRenameMedia(mediaId, mediaGroupId, newName, newMediaTypeBidi, isFavorite, order)");
        }

        /// <summary>
        /// Renames a specified medium.
        /// </summary>
        /// <param name="mediaId">Identifier of the medium.</param>
        /// <param name="mediaGroupId">media group identifier.</param>
        /// <param name="newName">New name the medium shall bear</param>
        public void RenameMedia(long mediaId, long mediaGroupId, string newName)
        {
            CommunicationContext.Execute(
                service => service.ServiceRenameMedia(mediaId, mediaGroupId, newName),
                "service.ServiceRenameMedia(mediaId, mediaGroupId, newName)");
        }

        /// <summary>
        /// Deletes a specified medium and his related subsets.
        /// </summary>
        /// <param name="mediaId">Identifier of the medium.</param>
        /// <param name="mediaGroupId">media group identifier.</param>
        public void DeleteMedia(long mediaId, long mediaGroupId)
        {
            CommunicationContext.Execute(
                service => service.ServiceDeleteMedium(mediaId, mediaGroupId),
                "service.ServiceDeleteMedum(mediaId, mediaGroupId)");
        }

        /// <summary>
        /// Creates a new medium by cloning a specified original medium.
        /// </summary>
        /// <param name="mediaId">Identifier of the medium.</param>
        /// <param name="mediaGroupId">media group identifier.</param>
        /// <param name="newMediaName">Name the new medium shall have configured.</param>
        /// <param name="newMediaTypeBidi">New medium type a media shall have.</param>
        /// <param name="isFavorite">Determines whether the media is presented/invoked as favorite or not.</param>
        /// <param name="order">Determines the order the media is presented/accessed as.</param>
        public long CreateMediaByCloningMedia(
            long mediaId,
            long mediaGroupId,
            string newMediaName,
            string newMediaTypeBidi,
            bool isFavorite,
            int order)
        {
            return CommunicationContext.Execute(
                service => service.ServiceCreateMediaByCloningMedia(mediaId, mediaGroupId, newMediaName, newMediaTypeBidi, isFavorite, order),
                "service.ServiceCloneMedium(mediaId, mediaGroupId, newMediaName, newMediaTypeBidi, isFavorite, order)");
        }

        /// <summary>
        /// Creates a new medium by cloning a specified template.
        /// </summary>
        /// <param name="printerId">Identifier of the printer</param>
        /// <param name="mediaTypeParameter">Medium type of the medium to clone.</param>
        /// <param name="mediaSubTypeParameter">Medium sub type of the medium to clone.</param>
        /// <param name="newMediaName">Name the new medium shall have configured.</param>
        /// <param name="isFavorite">Determines wheter the media is presented/invoked as favorite or not.</param>
        public long CreateMediaByCloningTemplate(
            long printerId,
            string mediaTypeParameter,
            string mediaSubTypeParameter,
            string newMediaName,
            bool isFavorite)
        {
            return CommunicationContext.Execute(
                service => service.ServiceCreateMediaByCloningTemplate(printerId, mediaTypeParameter, mediaSubTypeParameter, newMediaName, isFavorite),
                "service.ServiceCreateMediaByCloningTemplate(printerId, mediaTypeParameter, mediaSubTypeParameter, newMediaName, isFavorite)");
        }

        /// <summary>
        /// Task that updates the cache of MediaInfoSubsets via <see cref="_executorUpdateMediaInfoSubsetCache"/>.
        /// </summary>
        private async Task UpdateMediaInfoSubsetCacheViaExecutionHelperAsync()
        {
            // Notes: ToList(): avoid 'Collection was modified exception' and
            // add InvalidOperationException handling to access this property 'asynchronously'
            IEnumerable<LantavoInstalledPrinter> installedPrintersSnapshot = null;
            do
            {
                try
                {
                    // ToList runs while the collection may be changing on another thread, which
                    // throws InvalidOperationException. The loop retries until it gets a complete
                    // snapshot, with no delay or retry limit.
                    installedPrintersSnapshot = _targetController.InstalledPrinters.ToList();
                }
                catch (InvalidOperationException e)
                {
                    LantavoTracer.TraceDebug("exception occurred on '_targetController.InstalledPrinters.ToList()': {0}. Exception was handled, retry...",
                                         LantavoNewToolsPortable.MessageAndType(e));
                }
            } while (installedPrintersSnapshot == null);

            foreach (var currentInstalledPrinter in installedPrintersSnapshot)
            {
                // Null entries in the snapshot are skipped, so they never get a cache key.
                if (currentInstalledPrinter == null)
                {
                    continue;
                }

                // When logged off, no server call is made and the printer's entry is stored as
                // empty. The cache then shows "no media" rather than keeping stale data.
                var mediaInfoSubsetsForTarget = ConnectionController.IsLoggedOn
                                            ? await CommunicationContext.ExecuteAsync(
                                                service => service.ServiceGetMediaInfoSubsetsByTargetId(currentInstalledPrinter.Id),
                                                "service.ServiceGetMediaInfoSubsetsByTargetId(installedPrinter.Id)")
                                            : null;
                // Each printer in the snapshot is overwritten. Printers that were removed keep
                // their old entries, because nothing here calls Remove.
                _mediaInfoSubsetCache.Store(currentInstalledPrinter.Id,
                                            mediaInfoSubsetsForTarget ?? new LantavoMediaInfoSubset[0]);
            }

            // The event is raised once per refresh, after all printers are stored, and also when
            // the snapshot is empty.
            OnMediaInfoSubsetsForTargetChanged();
        }

        /// <summary>
        /// Is called when the InstalledPrinters collection object has changed
        /// -> new printer is added or removed
        /// </summary>
        private async void TargetController_InstalledPrinters_CollectionChanged(object sender,
                                                                                NotifyCollectionChangedEventArgs e)
        {
            // NOTE: do not call sub methods that access the 'InstalledPrinters' collection or use 'Task'
            // => they need to retrieve the collection element-wise, that way an InvalidOperationException
            // is likely to occur
            try
            {
                // indicate all printers to be updated
                await _executorUpdateMediaInfoSubsetCache.RunAsync();
            }
            catch (Exception ex)
            {
                // A failed refresh is only traced. The cache keeps whatever was stored before the
                // failure.
                LantavoTracer.TraceException(ex);
            }
        }
    }
}
