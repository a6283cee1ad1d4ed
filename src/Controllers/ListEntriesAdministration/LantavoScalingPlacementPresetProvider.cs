/*
 * Finds scaling-and-placement presets among the active list entries. A preset matches a unitary
 * request only when its scaling and placement parts both match.
 */
using System;
using De.Lantavo.Common;
using De.Lantavo.Common.ListEntriesAdministration;
using De.Lantavo.Common.Model;

namespace De.Lantavo.Client.Common.Controllers.ListEntriesAdministration
{
    public class LantavoScalingPlacementPresetProvider : LantavoListEntryProvider<LantavoScalingPlacementPreset>, ILantavoScalingPlacementPresetProvider
    {
        public LantavoScalingPlacementPresetProvider(ILantavoListEntryController<LantavoScalingPlacementPreset> controller, ILantavoAuthenticationProvider authenticationProvider, ILantavoProviders providers)
            : base(controller, authenticationProvider)
        {
            if (providers == null)
            {
                throw new ArgumentNullException("providers");
            }

            // Registers this instance as the providers object's ScalingPlacementPresetProvider.
            providers.ScalingPlacementPresetProvider = this;
        }

        public LantavoScalingPlacementPreset FindActiveListEntryBySetting(LantavoScalingPlacementSetting setting)
        {
            return ActiveListEntries.SingleOrFirstOrDefault(x => x.Setting.ValueEquals(setting, true), p => LantavoTracer.TraceThisCannotHappen("More than one preset fits the setting"));
        }

        public LantavoScalingPlacementPreset FindActiveListEntryBySetting(LantavoUnitaryScalingSetting scalingSetting, LantavoUnitaryPlacementSetting placementSetting)
        {
            // Both parts are required. If either is null the method returns null, since the lambda
            // below calls methods on both.
            if (scalingSetting == null || placementSetting == null)
            {
                return null;
            }

            // The two HasSameContent checks are joined with &&, so the placement check is skipped
            // for presets whose scaling already differs.
            return ActiveListEntries.SingleOrFirstOrDefault(x => scalingSetting.HasSameContent(x.Setting.ScalingSetting) && placementSetting.HasSameContent(x.Setting.PlacementSetting), p => LantavoTracer.TraceThisCannotHappen("More than one preset fits the setting"));
        }
    }
}
