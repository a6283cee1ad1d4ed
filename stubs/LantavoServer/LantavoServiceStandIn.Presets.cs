// Stand-in for the Lantavo server: the presets of each kind, kept in memory. Colour profiles and
// fonts are the server's own and only read; it starts with two of each.
using System.Collections.Generic;
using De.Lantavo.Common;
using De.Lantavo.Common.Model;

namespace De.Lantavo.StandIn
{
    public sealed partial class LantavoServiceStandIn
    {
        private static readonly List<LantavoColorProfile> ColorProfiles = new List<LantavoColorProfile> { new LantavoColorProfile { Id = 1, DisplayName = "sRGB" }, new LantavoColorProfile { Id = 2, DisplayName = "Coated FOGRA39" } };
        private static readonly List<LantavoEmailPrintPreset> EmailPrintPresets = new List<LantavoEmailPrintPreset>();
        private static readonly List<LantavoFoldingPreset> FoldingPresets = new List<LantavoFoldingPreset>();
        private static readonly List<LantavoFontEntry> Fonts = new List<LantavoFontEntry>
        {
            new LantavoFontEntry { Id = 1, DisplayName = "Helvetica,Bold", FontSource = LantavoFontSource.GeneralStoreProduct },
            new LantavoFontEntry { Id = 2, DisplayName = "Symbol", FontSource = LantavoFontSource.Symbols }
        };
        private static readonly List<LantavoHotFolderPreset> HotFolderPresets = new List<LantavoHotFolderPreset>();
        private static readonly List<LantavoHpglPreset> HpglPresets = new List<LantavoHpglPreset>();
        private static readonly List<LantavoImageEntry> ImagePresets = new List<LantavoImageEntry>();
        private static readonly List<LantavoPrintQualityPreset> PrintQualityPresets = new List<LantavoPrintQualityPreset>();
        private static readonly List<LantavoPsPreset> PsPresets = new List<LantavoPsPreset>();
        private static readonly List<LantavoScalingPlacementPreset> ScalingPlacementPresets = new List<LantavoScalingPlacementPreset>();
        private static readonly List<LantavoStampPreset> StampPresets = new List<LantavoStampPreset>();
        private static readonly List<LantavoFileFormatOutputPreset> FileFormatOutputPresets = new List<LantavoFileFormatOutputPreset>();
        private static readonly List<LantavoScanQualityPreset> ScanQualityPresets = new List<LantavoScanQualityPreset>();

        public IEnumerable<LantavoColorProfile> ServiceGetColorProfiles() => Get(ColorProfiles);

        public IEnumerable<LantavoEmailPrintPreset> ServiceGetEmailPrintPresets() => Get(EmailPrintPresets);

        public void ServiceAddUpdateEmailPrintPresets(IEnumerable<LantavoEmailPrintPreset> entries) => AddUpdate(EmailPrintPresets, entries, LantavoChanges.EmailPrintPresets);

        public IEnumerable<LantavoFoldingPreset> ServiceGetFoldingPresets() => Get(FoldingPresets);

        public void ServiceAddUpdateFoldingPresets(IEnumerable<LantavoFoldingPreset> entries) => AddUpdate(FoldingPresets, entries, LantavoChanges.FoldingPresets);

        public IEnumerable<LantavoFontEntry> ServiceGetFontPresets() => Get(Fonts);

        public IEnumerable<LantavoHotFolderPreset> ServiceGetHotFolderPresets() => Get(HotFolderPresets);

        public void ServiceAddUpdateHotFolderPresets(IEnumerable<LantavoHotFolderPreset> entries) => AddUpdate(HotFolderPresets, entries, LantavoChanges.HotFolderPresets);

        public IEnumerable<LantavoHpglPreset> ServiceGetHpglPresets() => Get(HpglPresets);

        public void ServiceAddUpdateHpglPresets(IEnumerable<LantavoHpglPreset> entries) => AddUpdate(HpglPresets, entries, LantavoChanges.HpglPresets);

        public IEnumerable<LantavoImageEntry> ServiceGetImagePresets() => Get(ImagePresets);

        public void ServiceAddUpdateImagePresets(IEnumerable<LantavoImageEntry> entries) => AddUpdate(ImagePresets, entries, LantavoChanges.ImagePresets);

        public IEnumerable<LantavoPrintQualityPreset> ServiceGetPrintQualityPresets() => Get(PrintQualityPresets);

        public void ServiceAddUpdatePrintQualityPresets(IEnumerable<LantavoPrintQualityPreset> entries) => AddUpdate(PrintQualityPresets, entries, LantavoChanges.PrintQualityPresetChanged);

        public IEnumerable<LantavoPsPreset> ServiceGetPsPresets() => Get(PsPresets);

        public void ServiceAddUpdatePsPresets(IEnumerable<LantavoPsPreset> entries) => AddUpdate(PsPresets, entries, LantavoChanges.PsPresets);

        public IEnumerable<LantavoScalingPlacementPreset> ServiceGetScalingPlacementPresets() => Get(ScalingPlacementPresets);

        public void ServiceAddUpdateScalingPlacementPresets(IEnumerable<LantavoScalingPlacementPreset> entries) => AddUpdate(ScalingPlacementPresets, entries, LantavoChanges.ScalingPlacementPresetChanged);

        public IEnumerable<LantavoStampPreset> ServiceGetStampPresets() => Get(StampPresets);

        public void ServiceAddUpdateStampPresets(IEnumerable<LantavoStampPreset> entries) => AddUpdate(StampPresets, entries, LantavoChanges.MsLantavoStampPreset);

        public IEnumerable<LantavoFileFormatOutputPreset> ServiceGetFileFormatOutputPresets() => Get(FileFormatOutputPresets);

        public void ServiceAddUpdateFileFormatOutputPresets(IEnumerable<LantavoFileFormatOutputPreset> entries) => AddUpdate(FileFormatOutputPresets, entries, LantavoChanges.FileFormatOutputPresets);

        public IEnumerable<LantavoScanQualityPreset> ServiceGetScanQualityPresets() => Get(ScanQualityPresets);

        public void ServiceAddUpdateScanQualityPresets(IEnumerable<LantavoScanQualityPreset> entries) => AddUpdate(ScanQualityPresets, entries, LantavoChanges.ScanQualityPresetChanged);
    }
}
