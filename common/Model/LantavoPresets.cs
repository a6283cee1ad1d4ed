namespace De.Lantavo.Common.Model
{
    /// <summary>
    /// The list-entry kinds that are written to XML files for a client that asks for them.
    /// </summary>
    public class LantavoScanQualityPreset : LantavoListEntry
    {
    }

    public class LantavoFontEntry : LantavoListEntry
    {
    }

    public class LantavoImageEntry : LantavoListEntry
    {
    }

    public class LantavoStampPreset : LantavoListEntry
    {
    }

    public class LantavoFileFormatOutputPreset : LantavoListEntry
    {
    }

    public class LantavoPageSize : LantavoListEntry
    {
    }

    public class LantavoPageSizeGroup : LantavoListEntry
    {
    }

    public class LantavoPageSizeMainGroup : LantavoListEntry
    {
    }

    /// <summary>
    /// A page size as the client lists it.
    /// </summary>
    public class LantavoPageSizeHelper : LantavoPageSize
    {
        public LantavoPageSizeGroupHelper PageSizeGroupHelper { get; set; }
    }

    /// <summary>
    /// A page size group as the client lists it.
    /// </summary>
    public class LantavoPageSizeGroupHelper : LantavoPageSizeGroup
    {
        /// <summary>
        /// Whether the group is visible and active, and of the tag type when one is given.
        /// </summary>
        public bool IsActiveVisibleGroup(LantavoTagType? tagType)
        {
            return IsVisible && IsActive && (tagType == null || TagType == tagType);
        }
    }

    /// <summary>
    /// A mailbox of the server.
    /// </summary>
    public class LantavoMailboxInfo : LantavoListEntry
    {
    }
}
