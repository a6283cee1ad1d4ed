/*
 * Declares the media, tag and page-size operations of the service contract. None is one-way, so
 * each caller waits for the server's answer. A medium is addressed by the pair mediaId and
 * mediaGroupId in the change, rename, delete, clone and user-tag calls, and by
 * LantavoMediaIdentifier in the lookup and print-mode tag calls. The tag and page-size lists each
 * pair a Get that returns the whole list with an AddUpdate that takes a batch of entries.
 */
using System.Collections.Generic;
using System.ServiceModel;
using De.Lantavo.Common.Model;

namespace De.Lantavo.Common
{
    /// <summary>
    /// Media of the printers, media and print-mode tags, page sizes.
    /// </summary>
    public partial interface ILantavoService
    {
        /// <summary>
        /// Media subsets for one target; the next call gives them for a media group instead.
        /// </summary>
        [OperationContract]
        IEnumerable<LantavoMediaInfoSubset> ServiceGetMediaInfoSubsetsByTargetId(long targetId);

        [OperationContract]
        IEnumerable<LantavoMediaInfoSubset> ServiceGetMediaInfoSubsetsByMediaGroupId(long mediaGroupId);

        /// <summary>
        /// Gives template subsets rather than media subsets for the target, the kind of source
        /// ServiceCreateMediaByCloningTemplate works from.
        /// </summary>
        [OperationContract]
        IEnumerable<LantavoMediaInfoSubset> ServiceGetMediaTemplateSubsetsByTargetId(long targetId);

        [OperationContract]
        LantavoMediaPrintModeVersionPath ServiceGetMediaPrintModeVersionPath(LantavoMediaPrintModeIdentifier mediaPrintModeIdentifier);

        [OperationContract]
        LantavoMediaInfo ServiceGetMediaInfo(LantavoMediaIdentifier identifier);

        /// <summary>
        /// Returns a long, the type that every media call here uses for mediaId.
        /// </summary>
        [OperationContract]
        long ServiceGetUniqueMediaIdForTarget(long targetId);

        [OperationContract]
        void ServiceChangeMedia(long mediaId, long mediaGroupId, string newName, bool isFavorite, int order);

        [OperationContract]
        void ServiceRenameMedia(long mediaId, long mediaGroupId, string newName);

        [OperationContract]
        void ServiceDeleteMedium(long mediaId, long mediaGroupId);

        /// <summary>
        /// Copies an existing medium, given by mediaId and mediaGroupId, and returns the new
        /// medium's long id.
        /// </summary>
        [OperationContract]
        long ServiceCreateMediaByCloningMedia(long mediaId, long mediaGroupId, string newMediaName, string newMediaTypeBidi, bool isFavorite, int order);

        /// <summary>
        /// Copies from a printer and two media parameters instead of from a medium; it also returns
        /// the new id, but it takes no order argument.
        /// </summary>
        [OperationContract]
        long ServiceCreateMediaByCloningTemplate(long printerId, string mediaTypeParameter, string mediaSubTypeParameter, string newMediaName, bool isFavorite);

        [OperationContract]
        IEnumerable<LantavoTag> ServiceGetMediaTags();

        [OperationContract]
        void ServiceAddUpdateMediaTags(IEnumerable<LantavoTag> entries);

        [OperationContract]
        IEnumerable<LantavoPrintModeTag> ServiceGetPrintModeTags();

        [OperationContract]
        void ServiceAddUpdatePrintModeTags(IEnumerable<LantavoPrintModeTag> entries);

        [OperationContract]
        void ServiceSetUserMediaTags(long mediaId, long mediaGroupId, IEnumerable<int> tags);

        /// <summary>
        /// Takes an int-to-int dictionary for one medium, whereas ServiceSetUserMediaTags takes a
        /// flat sequence of ints.
        /// </summary>
        [OperationContract]
        void ServiceSetUserPrintModeTags(LantavoMediaIdentifier mediaIdentifier, IDictionary<int, int> printModeForTag);

        [OperationContract]
        IEnumerable<LantavoPageSizeHelper> ServiceGetPageSizeHelpers();

        [OperationContract]
        void ServiceAddUpdatePageSizeHelper(IEnumerable<LantavoPageSizeHelper> entries);

        [OperationContract]
        IEnumerable<LantavoPageSizeGroupHelper> ServiceGetPageSizeGroupHelpers();

        [OperationContract]
        void ServiceAddUpdatePageSizeGroupHelper(IEnumerable<LantavoPageSizeGroupHelper> entries);

        [OperationContract]
        IEnumerable<LantavoPageSizeMainGroup> ServiceGetPageSizeMainGroups();

        [OperationContract]
        void ServiceAddUpdatePageSizeMainGroup(IEnumerable<LantavoPageSizeMainGroup> entries);
    }
}
