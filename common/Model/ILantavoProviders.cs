/*
 * Declares the provider slots that model objects read from, along with the small provider
 * interfaces behind some of them. In the job model, areas ask the print-quality, media-info-subset
 * and scaling-placement providers for fitting entries, and accounting settings ask the validation
 * provider about each value. Every such read is null-checked, so an empty slot leaves the derived
 * value null, or leaves the setting valid.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using De.Lantavo.Common.ListEntriesAdministration;
using De.Lantavo.Printer;

namespace De.Lantavo.Common.Model
{
    /// <summary>
    /// The providers through which model objects reach what the client's controllers know. The
    /// controllers fill the slots when they are built.
    /// </summary>
    public interface ILantavoProviders
    {
        ILantavoAccountingValidationProvider AccountingValidationProvider { get; set; }

        ILantavoSecurePrintingValidationProvider SecurePrintingValidationProvider { get; set; }

        ILantavoUserAccountingProvider UserAccountingProvider { get; set; }

        ILantavoWorkflowSettingsProvider WorkflowSettingProvider { get; set; }

        ILantavoTargetProvider TargetProvider { get; set; }

        ILantavoMediaSizeProvider MediaSizeProvider { get; set; }

        /// <summary>
        /// Areas pass it their TargetId and MediaIdentifier to set UnitaryMediaInfoSubset.
        /// </summary>
        ILantavoMediaInfoSubsetProvider MediaInfoSubsetProvider { get; set; }

        ILantavoMediaTagProvider MediaTagProvider { get; set; }

        ILantavoPageSizeProvider PageSizeProvider { get; set; }

        ILantavoFoldingPresetProvider FoldingPresetProvider { get; set; }

        ILantavoFontPresetProvider FontPresetProvider { get; set; }

        ILantavoHpglPresetProvider HpglPresetProvider { get; set; }

        /// <summary>
        /// Areas take the first active entry that IsFitting their PrintQualitySetting and
        /// print-mode id, which is 0 when there is no print-mode identifier.
        /// </summary>
        ILantavoPrintQualityPresetProvider PrintQualityPresetProvider { get; set; }

        ILantavoPsPresetProvider PsPresetProvider { get; set; }

        /// <summary>
        /// Areas take the first active entry whose Setting ValueEquals their
        /// ScalingPlacementSetting.
        /// </summary>
        ILantavoScalingPlacementPresetProvider ScalingPlacementPresetProvider { get; set; }

        ILantavoScanQualityPresetProvider ScanQualityPresetProvider { get; set; }

        ILantavoStampPresetProvider StampPresetProvider { get; set; }

        ILantavoListEntryProvider<LantavoFileFormatOutputPreset> FileFormatOutputPresetProvider { get; set; }

        ILantavoFileDetailsProvider FileDetailsProvider { get; set; }

        ILantavoPreviewProvider PreviewProvider { get; set; }
    }

    public interface ILantavoAccountingValidationProvider
    {
        IEnumerable<LantavoAccountingTag> Tags { get; }

        /// <summary>
        /// LantavoAccountingSetting.Refresh calls this with each stored value and its tag id as the
        /// key, and the setting is valid only if every call returns true.
        /// </summary>
        bool AccountingValueValid(string value, int tagId);
    }

    public interface ILantavoSecurePrintingValidationProvider
    {
        ObservableCollection<LantavoSecurePrintingMode> AllowedSecurePrintingModes { get; }
    }

    public interface ILantavoUserAccountingProvider
    {
        LantavoUser GetUserById(int userId);
    }

    public interface ILantavoWorkflowSettingsProvider
    {
        LantavoWorkflowSetting WorkflowSetting { get; }
    }

    /// <summary>
    /// Detects the extended details of a job's files.
    /// </summary>
    public interface ILantavoFileDetailsProvider
    {
        void RequestExtendedFileDetails(LantavoJobFile jobFile);

        void RequestExtendedFileDetails(LantavoJobPage jobPage);
    }

    /// <summary>
    /// Makes the previews of files, known by their hash codes.
    /// </summary>
    public interface ILantavoPreviewProvider
    {
        void CancelPreviewRequest(IEnumerable<string> hashCodes);
    }
}
