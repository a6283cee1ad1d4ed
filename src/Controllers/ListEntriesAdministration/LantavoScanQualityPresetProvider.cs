/*
 * Finds a scan quality preset among the active list entries by asking each one IsFitting for the
 * scan setting. Unlike the other preset providers here, it takes no providers object and registers
 * itself nowhere.
 */
using De.Lantavo.Common;
using De.Lantavo.Common.ListEntriesAdministration;
using De.Lantavo.Common.Model;

namespace De.Lantavo.Client.Common.Controllers.ListEntriesAdministration
{
    public class LantavoScanQualityPresetProvider : LantavoListEntryProvider<LantavoScanQualityPreset>, ILantavoScanQualityPresetProvider
    {
        public LantavoScanQualityPresetProvider(ILantavoListEntryController<LantavoScanQualityPreset> controller, ILantavoAuthenticationProvider authenticationProvider)
            : base(controller, authenticationProvider)
        {
        }

        public LantavoScanQualityPreset FindActiveListEntryBySetting(LantavoScanSetting setting)
        {
            return ActiveListEntries.SingleOrFirstOrDefault(x => x.IsFitting(setting), p => LantavoTracer.TraceThisCannotHappen("More than one preset fits the setting"));
        }
    }
}
