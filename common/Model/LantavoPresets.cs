using System;
using System.Linq;
using System.Runtime.Serialization;
using De.Lantavo.Printer;

namespace De.Lantavo.Common.Model
{
    /// <summary>
    /// A scan-quality preset: it fits a scan setting of its resolution.
    /// </summary>
    public class LantavoScanQualityPreset : LantavoListEntry
    {
        public int Resolution { get; set; }

        public bool IsFitting(LantavoScanSetting setting)
        {
            return setting != null && setting.Resolution == Resolution;
        }
    }

    /// <summary>
    /// A font of the controller. Its display name is its font string: the font name, then,
    /// after a comma, its properties (e.g. "Arial,Bold").
    /// </summary>
    public class LantavoFontEntry : LantavoListEntry
    {
        public LantavoFontSource FontSource { get; set; }

        /// <summary>
        /// Splits a font string into its name and its properties; false when it names no font.
        /// </summary>
        public static bool ParseFontString(string fontString, out string fontName, out string fontProperties)
        {
            var parts = (fontString ?? string.Empty).Split(new[] { ',' }, 2);
            fontName = parts[0].Trim();
            fontProperties = parts.Length > 1 ? parts[1].Trim() : string.Empty;
            return fontName.Length > 0;
        }

        public static bool IsFontIdentical(LantavoFontEntry entry, string fontName, string fontProperties)
        {
            return ParseFontString(entry.DisplayName, out var name, out var properties)
                && string.Equals(name, fontName, StringComparison.OrdinalIgnoreCase) && string.Equals(properties, fontProperties, StringComparison.OrdinalIgnoreCase);
        }
    }

    public class LantavoImageEntry : LantavoListEntry
    {
    }

    /// <summary>
    /// A stamp preset; its image is stored as a subpath that the client resolves.
    /// </summary>
    public class LantavoStampPreset : LantavoListEntry
    {
        public string ImageSubpathName { get; set; }
    }

    public class LantavoFileFormatOutputPreset : LantavoListEntry
    {
        public LantavoFileFormatOutputSetting Setting { get; set; }
    }

    public class LantavoFileFormatOutputSetting : LantavoModelBase
    {
        public LantavoImageDataOutputFormat ImageDataOutputFormat { get; set; }

        public LantavoColorDepths FileImageColor { get; set; }

        public LantavoFileCompressionMethod FileCompressionMethod { get; set; }

        /// <summary>
        /// The given format, without colour and without compression.
        /// </summary>
        public void ResetToDefault(LantavoImageDataOutputFormat imageDataOutputFormat)
        {
            ImageDataOutputFormat = imageDataOutputFormat;
            FileImageColor = LantavoColorDepths.ColorLess;
            FileCompressionMethod = LantavoFileCompressionMethod.None;
        }
    }

    public class LantavoColorProfile : LantavoListEntry
    {
    }

    public class LantavoEmailPrintPreset : LantavoListEntry
    {
    }

    public class LantavoHotFolderPreset : LantavoListEntry
    {
    }

    public class LantavoFoldingPreset : LantavoListEntry
    {
    }

    public class LantavoHpglPreset : LantavoListEntry
    {
        public LantavoHpglSetting Setting { get; set; }
    }

    public class LantavoPsPreset : LantavoListEntry
    {
        public LantavoPsSetting Setting { get; set; }
    }

    public class LantavoScalingPlacementPreset : LantavoListEntry
    {
        public LantavoScalingPlacementSetting Setting { get; set; }
    }

    /// <summary>
    /// A print-quality preset: its setting, for the print modes of one print-mode tag.
    /// </summary>
    public class LantavoPrintQualityPreset : LantavoListEntry
    {
        public LantavoPrintQualitySetting Setting { get; set; }

        public int PrintModeTag { get; set; }

        [IgnoreDataMember]
        public ILantavoProviders Providers { get; set; }

        public bool IsFitting(LantavoPrintQualitySetting setting, LantavoPrintModeSubset printModeSubset)
        {
            return printModeSubset != null && IsFitting(setting, printModeSubset.PrintModeTag);
        }

        public bool IsFitting(LantavoPrintQualitySetting setting, int printModeTag)
        {
            return PrintModeTag == printModeTag && Setting != null && Setting.ValueEquals(setting, true);
        }

        public bool IsFitting(LantavoUnitaryPrintQualitySetting setting, LantavoPrintModeSubset printModeSubset)
        {
            return printModeSubset != null && IsFitting(setting, printModeSubset.PrintModeTag);
        }

        public bool IsFitting(LantavoUnitaryPrintQualitySetting setting, int printModeTag)
        {
            return PrintModeTag == printModeTag && setting != null && setting.HasSameContent(Setting);
        }
    }

    /// <summary>
    /// A print mode of a medium, with the print-mode tag it is given.
    /// </summary>
    public class LantavoPrintModeSubset
    {
        public int PrintModeTag { get; set; }
    }

    /// <summary>
    /// Base of the preset settings. A member that is null is not set.
    /// </summary>
    public abstract class LantavoSettingBase : LantavoModelBase
    {
        /// <summary>
        /// Whether other holds this setting's values; without compareUnset the members that this
        /// setting does not set are left out.
        /// </summary>
        public bool ValueEquals(LantavoSettingBase other, bool compareUnset)
        {
            return MembersEqual(other, compareUnset ? new string[0] : UnsetMembers());
        }

        internal string[] UnsetMembers()
        {
            return DataMembers(GetType()).Where(p => p.GetValue(this) == null).Select(p => p.Name).ToArray();
        }
    }

    /// <summary>
    /// The setting that several jobs or files share: a member that they do not all have alike is
    /// not set.
    /// </summary>
    public abstract class LantavoUnitarySetting<TSetting> : LantavoModelBase where TSetting : LantavoSettingBase
    {
        public TSetting Setting { get; set; }

        public bool AnythingNonUnitary()
        {
            return Setting == null || Setting.UnsetMembers().Length > 0;
        }

        /// <summary>
        /// Whether setting has the value of each member that is unitary here.
        /// </summary>
        public bool HasSameContent(TSetting setting)
        {
            return Setting != null && Setting.ValueEquals(setting, false);
        }
    }

    public class LantavoHpglSetting : LantavoSettingBase
    {
        public int? LineWidth { get; set; }

        public bool? MergeLines { get; set; }
    }

    public class LantavoUnitaryHpglSetting : LantavoUnitarySetting<LantavoHpglSetting>
    {
    }

    public class LantavoPsSetting : LantavoSettingBase
    {
    }

    public class LantavoUnitaryPsSetting : LantavoUnitarySetting<LantavoPsSetting>
    {
    }

    public class LantavoPrintQualitySetting : LantavoSettingBase
    {
        public int? Resolution { get; set; }

        public int? Passes { get; set; }

        /// <summary>
        /// The setting holds no values calculated for a medium; all of its values are chosen.
        /// </summary>
        public void ClearCalculatedAdaptiveValues()
        {
        }
    }

    public class LantavoUnitaryPrintQualitySetting : LantavoUnitarySetting<LantavoPrintQualitySetting>
    {
    }

    public class LantavoScalingPlacementSetting : LantavoSettingBase
    {
        public LantavoScalingSetting ScalingSetting { get; set; }

        public LantavoPlacementSetting PlacementSetting { get; set; }
    }

    public class LantavoScalingSetting : LantavoSettingBase
    {
        public int? ScalingPercent { get; set; }
    }

    public class LantavoUnitaryScalingSetting : LantavoUnitarySetting<LantavoScalingSetting>
    {
    }

    public class LantavoPlacementSetting : LantavoSettingBase
    {
        public LantavoAnchorRoll? AnchorRoll { get; set; }
    }

    public class LantavoUnitaryPlacementSetting : LantavoUnitarySetting<LantavoPlacementSetting>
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

    public interface ILantavoColorProfileProvider : ILantavoListEntryProvider<LantavoColorProfile>
    {
    }

    public interface ILantavoEmailPrintPresetProvider : ILantavoListEntryProvider<LantavoEmailPrintPreset>
    {
    }

    public interface ILantavoHotFolderPresetProvider : ILantavoListEntryProvider<LantavoHotFolderPreset>
    {
    }

    public interface ILantavoFoldingPresetProvider : ILantavoListEntryProvider<LantavoFoldingPreset>
    {
    }

    public interface ILantavoFontPresetProvider : ILantavoListEntryProvider<LantavoFontEntry>
    {
    }

    public interface ILantavoHpglPresetProvider : ILantavoListEntryProvider<LantavoHpglPreset>
    {
    }

    public interface ILantavoPrintQualityPresetProvider : ILantavoListEntryProvider<LantavoPrintQualityPreset>
    {
    }

    public interface ILantavoPsPresetProvider : ILantavoListEntryProvider<LantavoPsPreset>
    {
    }

    public interface ILantavoScalingPlacementPresetProvider : ILantavoListEntryProvider<LantavoScalingPlacementPreset>
    {
    }

    public interface ILantavoScanQualityPresetProvider : ILantavoListEntryProvider<LantavoScanQualityPreset>
    {
    }
}

namespace De.Lantavo.Common.ListEntriesAdministration
{
    using De.Lantavo.Common.Model;

    public interface ILantavoStampPresetProvider : ILantavoListEntryProvider<LantavoStampPreset>
    {
        /// <summary>
        /// Turns an image subpath stored in a stamp preset into a full path on the client.
        /// </summary>
        string ResolveImagePath(string imageSubpathName);
    }
}
