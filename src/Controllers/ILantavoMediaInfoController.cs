using System;
using System.Collections.Generic;
using System.ComponentModel;
using De.Lantavo.Common.Model;
using System.Collections.ObjectModel;

namespace  De.Lantavo.Client.Common.Controllers
{
    /// <summary>
    /// Contract for media information per target. Lookups by target id may return an empty list
    /// while the media lists are being refreshed, so callers should expect this and not treat it as
    /// a final answer.
    /// </summary>
    public interface ILantavoMediaInfoController : ILantavoController, ILantavoDownloadAcceptor, INotifyPropertyChanged
    {
        /// <summary>
        /// Raised when the media subsets of a target change; callers should query again after this
        /// event.
        /// </summary>
        event EventHandler<EventArgs> MediaInfoSubsetsForTargetChanged;
        /// <summary>
        /// Gets all media subsets by target id and media identifier.
        /// Until the change of all media lists an empty list will be returned in case of a required update.
        /// This method is thread safe.
        /// </summary>
        /// <param name="mediaIdentifier">The media identifier.</param>
        /// <returns>
        /// The matching instance or null
        /// </returns>
        LantavoMediaInfoSubset GetMediaInfoSubsetForTargetByIdentifier(long targetId, LantavoMediaIdentifier mediaIdentifier);

        /// <summary>
        /// Gets the media info subsets of the specified target.
        /// </summary>
        /// <param name="targetId">The target id.</param>
        /// <returns>The collection of <see cref="LantavoMediaInfoSubset"/> instances.</returns>
        ObservableCollection<LantavoMediaInfoSubset> GetMediaInfoSubsetsForTarget(long targetId);

        /// <summary>
        /// Gets all media info subsets by target id.
        /// Until the change of all media lists an empty list will be returned in case of a required update.
        /// This method is thread safe.
        /// </summary>
        /// <param name="targetId">The target id.</param>
        /// <returns>
        /// The collection of <see cref="LantavoMediaInfoSubset"/> instances.
        /// </returns>
        ObservableCollection<LantavoMediaInfoSubset> GetAllMediaInfoSubsetsForTarget(long targetId);

        /// <summary>
        /// Gets the media info subsets for a specified media group.
        /// </summary>
        /// <param name="mediaGroupId">The media group id.</param>
        /// <returns>A list of media info subsets or Null.</returns>
        IEnumerable<LantavoMediaInfoSubset> GetMediaInfoSubsetsByMediaGroupId(long mediaGroupId);

        /// <summary>
        /// Returns the version path for the given media print mode.
        /// </summary>
        LantavoMediaPrintModeVersionPath GetMediaPrintModeVersionPath(LantavoMediaPrintModeIdentifier mediaPrintModeIdentifier);

        /// <summary>
        /// Gets the media templates for a specified target 
        /// </summary>
        /// <param name="targetId">The target id.</param>
        /// <returns>A list of media template settings or Null.</returns>
        IEnumerable<LantavoMediaInfoSubset> GetMediaTemplateSubsetsByTargetId(long targetId);

        /// <summary>
        /// Returns the full media information for the given identifier, whereas the other lookups
        /// return subsets.
        /// </summary>
        LantavoMediaInfo GetMediaInfo(LantavoMediaIdentifier identifier);

        /// <summary>
        /// Returns a media id that is unique for the given target.
        /// </summary>
        long GetUniqueMediaIdForTarget(long targetId);

        /// <summary>
        /// Changes the name, favorite flag and sort order of a media; the media is identified by
        /// its id together with its group id.
        /// </summary>
        void ChangeMedia(long mediaId, long mediaGroupId, string newName, bool isFavorite, int order);
        /// <summary>
        /// Changes only the name, keeping the favorite flag and order.
        /// </summary>
        void RenameMedia(long mediaId, long mediaGroupId, string newName);
        /// <summary>
        /// Deletes the media identified by its id and group id.
        /// </summary>
        void DeleteMedia(long mediaId, long mediaGroupId);
        /// <summary>
        /// Creates a copy of an existing media with a new name and type, and returns the id of the
        /// new media.
        /// </summary>
        long CreateMediaByCloningMedia(long mediaId, long mediaGroupId, string newMediaName, string newMediaTypeBidi, bool isFavorite, int order);
        /// <summary>
        /// Creates a media for a printer from a template given by type and subtype, and returns the
        /// id of the new media.
        /// </summary>
        long CreateMediaByCloningTemplate(long printerId, string mediaTypeParameter, string mediaSubTypeParameter, string newMediaName, bool isFavorite);

    }
}
