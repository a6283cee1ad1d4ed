/*
 * Describes media and printers as a client sees them. LantavoMediaIdentifier names a medium by its
 * id within a media group; LantavoMediaInfoSubset and LantavoMediaPreset carry what lists show of
 * it; the printer classes tie a printer model to its media group. The provider interfaces are how
 * other model code looks up media, as job areas do through ILantavoMediaInfoSubsetProvider.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;

namespace De.Lantavo.Common.Model
{
    public enum LantavoMediaCreator
    {
        System,
        User
    }

    /// <summary>
    /// Names a medium: its id within its media group.
    /// </summary>
    public class LantavoMediaIdentifier
    {
        public long MediaId { get; set; }

        public long MediaGroupId { get; set; }

        public void UpdateFrom(LantavoMediaIdentifier other)
        {
            // A null other resets both ids to 0 instead of throwing.
            MediaId = other?.MediaId ?? 0;
            MediaGroupId = other?.MediaGroupId ?? 0;
        }

        public bool IsSameMedia(LantavoMediaIdentifier other)
        {
            // Both ids must match, so the same MediaId in another media group is a different
            // medium; a null other is never the same medium.
            return other != null && other.MediaId == MediaId && other.MediaGroupId == MediaGroupId;
        }

        public string GetMediaIdAsString()
        {
            // Formats with the invariant culture, so the text does not depend on the thread's
            // culture.
            return MediaId.ToString(CultureInfo.InvariantCulture);
        }
    }

    public class LantavoMediaType
    {
        public string MediaTypeParameter { get; set; }

        public string MediaSubTypeParameter { get; set; }
    }

    /// <summary>
    /// What a client lists of a medium.
    /// </summary>
    public class LantavoMediaInfoSubset
    {
        public LantavoMediaIdentifier Identifier { get; set; }

        public string DisplayName { get; set; }

        public string LocalizationKey { get; set; }

        public bool IsFavorite { get; set; }

        public int Order { get; set; }

        public LantavoMediaCreator Creator { get; set; }

        public string DisplayExtension { get; set; }

        public LantavoMediaType MediaType { get; set; }
    }

    /// <summary>
    /// A medium in full.
    /// </summary>
    public class LantavoMediaInfo : LantavoMediaInfoSubset
    {
    }

    public class LantavoMediaPrintModeIdentifier
    {
        public LantavoMediaIdentifier MediaIdentifier { get; set; }

        public int PrintModeId { get; set; }

        public void UpdateFrom(LantavoMediaPrintModeIdentifier other)
        {
            // Takes the other's identifier object itself rather than a copy. Both print mode
            // identifiers then share it, so a later UpdateFrom on that identifier shows in both. A
            // null other gives null and 0.
            MediaIdentifier = other?.MediaIdentifier;
            PrintModeId = other?.PrintModeId ?? 0;
        }
    }

    /// <summary>
    /// Where the server keeps the version of a medium's print mode.
    /// </summary>
    public class LantavoMediaPrintModeVersionPath
    {
        public string Path { get; set; }
    }

    /// <summary>
    /// A medium of one printer as a list entry.
    /// </summary>
    public class LantavoMediaPreset : LantavoListEntry
    {
        public LantavoMediaInfoSubset MediaInfoSubset { get; set; }

        public string MediaTypeParameter { get; set; }

        public string MediaSubTypeParameter { get; set; }

        public string Trace()
        {
            // The null-conditional chain leaves the media value null instead of throwing when the
            // preset has no info subset or no identifier.
            return LantavoNewToolsPortable.InvariantFormat("{0} '{1}' (media {2}, active {3}, visible {4}, order {5})",
                Id, DisplayName, MediaInfoSubset?.Identifier?.MediaId, IsActive, IsVisible, Order);
        }
    }

    public class LantavoPrinterTemplate
    {
        public long Id { get; set; }

        /// <summary>
        /// The media group this printer model uses, the same kind of id as
        /// LantavoMediaIdentifier.MediaGroupId.
        /// </summary>
        public long MediaGroupId { get; set; }
    }

    public class LantavoPrinterDescription
    {
        public string DisplayName { get; set; }

        public bool SupportsColor { get; set; }
    }

    /// <summary>
    /// A printer model the server knows, with the media group it uses.
    /// </summary>
    public class LantavoPrinterInfo
    {
        public LantavoPrinterTemplate Template { get; set; }

        public LantavoPrinterDescription PrinterDescription { get; set; }
    }

    public class LantavoTag : LantavoListEntry
    {
    }

    public class LantavoPrintModeTag : LantavoTag
    {
        public string GraphicsMode { get; set; }

        public string QualityMode { get; set; }
    }

    public interface ILantavoListEntryProvider<T> where T : ILantavoListEntry
    {
        ObservableCollection<T> ActiveListEntries { get; }

        T FindActiveListEntryById(int id);

        T FindAllListEntryById(int id);
    }

    public interface ILantavoMediaInfoSubsetProvider
    {
        /// <summary>
        /// Resolves the medium that an identifier names for one target; LantavoJobAreaSubset calls
        /// it with its TargetId when refreshing its unitary medium.
        /// </summary>
        LantavoMediaInfoSubset GetMediaInfoSubsetForTargetByIdentifier(long targetId, LantavoMediaIdentifier mediaIdentifier);
    }

    public interface ILantavoMediaTagProvider
    {
    }

    public interface ILantavoPageSizeProvider
    {
    }
}
