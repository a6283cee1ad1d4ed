/*
 * Declares the preset operations of the service contract, all of them request-reply calls that
 * exchange whole sequences. Thirteen Get calls return the server's list of each kind. Eleven of
 * those kinds also have an AddUpdate call, so a change is sent as a batch of entries. This part
 * declares no call that removes a single preset.
 */
using System.Collections.Generic;
using System.ServiceModel;
using De.Lantavo.Common.Model;

namespace De.Lantavo.Common
{
    /// <summary>
    /// The presets of each kind; colour profiles and fonts are only read.
    /// </summary>
    public partial interface ILantavoService
    {
        /// <summary>
        /// Elements are LantavoColorProfile, and this part has no call that writes them.
        /// </summary>
        [OperationContract]
        IEnumerable<LantavoColorProfile> ServiceGetColorProfiles();

        [OperationContract]
        IEnumerable<LantavoEmailPrintPreset> ServiceGetEmailPrintPresets();

        /// <summary>
        /// Takes the same element type that ServiceGetEmailPrintPresets returns, so an edited list
        /// can go back to the server as it was read.
        /// </summary>
        [OperationContract]
        void ServiceAddUpdateEmailPrintPresets(IEnumerable<LantavoEmailPrintPreset> entries);

        [OperationContract]
        IEnumerable<LantavoFoldingPreset> ServiceGetFoldingPresets();

        [OperationContract]
        void ServiceAddUpdateFoldingPresets(IEnumerable<LantavoFoldingPreset> entries);

        /// <summary>
        /// Returns LantavoFontEntry items although the name speaks of presets, and this part has no
        /// write call for them.
        /// </summary>
        [OperationContract]
        IEnumerable<LantavoFontEntry> ServiceGetFontPresets();

        [OperationContract]
        IEnumerable<LantavoHotFolderPreset> ServiceGetHotFolderPresets();

        [OperationContract]
        void ServiceAddUpdateHotFolderPresets(IEnumerable<LantavoHotFolderPreset> entries);

        [OperationContract]
        IEnumerable<LantavoHpglPreset> ServiceGetHpglPresets();

        [OperationContract]
        void ServiceAddUpdateHpglPresets(IEnumerable<LantavoHpglPreset> entries);

        /// <summary>
        /// Image presets use LantavoImageEntry for both the read and the write.
        /// </summary>
        [OperationContract]
        IEnumerable<LantavoImageEntry> ServiceGetImagePresets();

        [OperationContract]
        void ServiceAddUpdateImagePresets(IEnumerable<LantavoImageEntry> entries);

        [OperationContract]
        IEnumerable<LantavoPrintQualityPreset> ServiceGetPrintQualityPresets();

        [OperationContract]
        void ServiceAddUpdatePrintQualityPresets(IEnumerable<LantavoPrintQualityPreset> entries);

        [OperationContract]
        IEnumerable<LantavoPsPreset> ServiceGetPsPresets();

        [OperationContract]
        void ServiceAddUpdatePsPresets(IEnumerable<LantavoPsPreset> entries);

        [OperationContract]
        IEnumerable<LantavoScalingPlacementPreset> ServiceGetScalingPlacementPresets();

        [OperationContract]
        void ServiceAddUpdateScalingPlacementPresets(IEnumerable<LantavoScalingPlacementPreset> entries);

        [OperationContract]
        IEnumerable<LantavoStampPreset> ServiceGetStampPresets();

        [OperationContract]
        void ServiceAddUpdateStampPresets(IEnumerable<LantavoStampPreset> entries);

        /// <summary>
        /// File format output presets follow the same Get and AddUpdate pair as the other writable
        /// kinds.
        /// </summary>
        [OperationContract]
        IEnumerable<LantavoFileFormatOutputPreset> ServiceGetFileFormatOutputPresets();

        [OperationContract]
        void ServiceAddUpdateFileFormatOutputPresets(IEnumerable<LantavoFileFormatOutputPreset> entries);

        [OperationContract]
        IEnumerable<LantavoScanQualityPreset> ServiceGetScanQualityPresets();

        [OperationContract]
        void ServiceAddUpdateScanQualityPresets(IEnumerable<LantavoScanQualityPreset> entries);
    }
}
