/*
 * Supplies HPGL presets on top of the shared list-entry provider base and registers itself in the
 * providers registry. It adds two lookups that map a setting back to the active preset whose
 * setting matches it, one overload for each setting type. Both lookups search only the
 * user-filtered ActiveListEntries, so presets that are hidden from the current user are never
 * returned.
 */
using System;
using De.Lantavo.Common;
using De.Lantavo.Common.Model;

namespace De.Lantavo.Client.Common.Controllers.ListEntriesAdministration
{
    public class LantavoHpglPresetProvider : LantavoListEntryProvider<LantavoHpglPreset>, ILantavoHpglPresetProvider
    {
        public LantavoHpglPresetProvider(ILantavoListEntryController<LantavoHpglPreset> controller,
                                     ILantavoAuthenticationProvider authenticationProvider,
                                     ILantavoProviders providers)
            : base(controller, authenticationProvider)
        {
            if (providers == null)
            {
                throw new ArgumentNullException("providers");
            }

            // Registration happens only after the base constructor has validated the controller
            // and authentication provider, so a failure there leaves the registry unchanged.
            providers.HpglPresetProvider = this;
        }

        public LantavoHpglPreset FindActiveListEntryBySetting(LantavoHpglSetting setting)
        {
            // Matching calls ValueEquals on each preset's own setting. The second delegate only
            // traces a cannot-happen message, which says more than one preset fits the setting.
            // There is no null check on this overload.
            return ActiveListEntries.SingleOrFirstOrDefault(x => x.Setting.ValueEquals(setting, true),
                                                            p =>
                                                            LantavoTracer.TraceThisCannotHappen(
                                                                "More than one preset fits the setting"));
        }

        public LantavoHpglPreset FindActiveListEntryBySetting(LantavoUnitaryHpglSetting setting)
        {
            // A null unitary setting yields no preset instead of reaching HasSameContent.
            if (setting == null)
            {
                return null;
            }

            // The comparison runs in the opposite direction from the other overload: the argument
            // compares itself with each preset's setting.
            return ActiveListEntries.SingleOrFirstOrDefault(x => setting.HasSameContent(x.Setting),
                                                            p =>
                                                            LantavoTracer.TraceThisCannotHappen(
                                                                "More than one preset fits the setting"));
        }
    }
}
