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
    }

    /// <summary>
    /// A page size group as the client lists it.
    /// </summary>
    public class LantavoPageSizeGroupHelper : LantavoPageSizeGroup
    {
    }

    /// <summary>
    /// A mailbox of the server.
    /// </summary>
    public class LantavoMailboxInfo : LantavoListEntry
    {
    }
}
