using System;
using System.Threading.Tasks;
using De.Lantavo.Common.ListEntriesAdministration;
using De.Lantavo.Printer;

namespace De.Lantavo.Common.Model
{
    /// <summary>
    /// The providers of one client; the static part is shared by the whole process.
    /// </summary>
    public sealed class LantavoProviders : ILantavoProviders
    {
        public ILantavoAccountingValidationProvider AccountingValidationProvider { get; set; }

        public ILantavoSecurePrintingValidationProvider SecurePrintingValidationProvider { get; set; }

        public ILantavoUserAccountingProvider UserAccountingProvider { get; set; }

        public ILantavoWorkflowSettingsProvider WorkflowSettingProvider { get; set; }

        public ILantavoTargetProvider TargetProvider { get; set; }

        public ILantavoMediaSizeProvider MediaSizeProvider { get; set; }

        public ILantavoMediaInfoSubsetProvider MediaInfoSubsetProvider { get; set; }

        public ILantavoMediaTagProvider MediaTagProvider { get; set; }

        public ILantavoPageSizeProvider PageSizeProvider { get; set; }

        public ILantavoFoldingPresetProvider FoldingPresetProvider { get; set; }

        public ILantavoFontPresetProvider FontPresetProvider { get; set; }

        public ILantavoHpglPresetProvider HpglPresetProvider { get; set; }

        public ILantavoPrintQualityPresetProvider PrintQualityPresetProvider { get; set; }

        public ILantavoPsPresetProvider PsPresetProvider { get; set; }

        public ILantavoScalingPlacementPresetProvider ScalingPlacementPresetProvider { get; set; }

        public ILantavoScanQualityPresetProvider ScanQualityPresetProvider { get; set; }

        public ILantavoStampPresetProvider StampPresetProvider { get; set; }

        public ILantavoListEntryProvider<LantavoFileFormatOutputPreset> FileFormatOutputPresetProvider { get; set; }

        public ILantavoFileDetailsProvider FileDetailsProvider { get; set; }

        public ILantavoPreviewProvider PreviewProvider { get; set; }

        /// <summary>
        /// Shared by the whole process: set once the client's dispatcher is known.
        /// </summary>
        public static LantavoWorkAroundPseudoUserProvider WorkAroundPseudoUserProvider { get; set; }
    }

    /// <summary>
    /// Hands the model the client's dispatcher, so that it can run an action on the UI thread.
    /// </summary>
    public sealed class LantavoWorkAroundPseudoUserProvider
    {
        public LantavoWorkAroundPseudoUserProvider(Func<Action, Task> runOnDispatcher)
        {
            RunOnDispatcher = runOnDispatcher;
        }

        public Func<Action, Task> RunOnDispatcher { get; }
    }
}
