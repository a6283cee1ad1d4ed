/*
 * Finds PostScript-style presets among the active list entries by their setting, and registers
 * itself on the shared providers object when it is built. One lookup compares with ValueEquals and
 * the other with HasSameContent.
 */
using System;
using De.Lantavo.Common;
using De.Lantavo.Common.ListEntriesAdministration;
using De.Lantavo.Common.Model;

namespace De.Lantavo.Client.Common.Controllers.ListEntriesAdministration
{
    public class LantavoPsPresetProvider : LantavoListEntryProvider<LantavoPsPreset>, ILantavoPsPresetProvider
    {
        public LantavoPsPresetProvider(ILantavoListEntryController<LantavoPsPreset> controller, ILantavoAuthenticationProvider authenticationProvider, ILantavoProviders providers)
            : base(controller, authenticationProvider)
        {
            if (providers == null)
            {
                throw new ArgumentNullException("providers");
            }

            providers.PsPresetProvider = this;
        }

        public LantavoPsPreset FindActiveListEntryBySetting(LantavoPsSetting setting)
        {
            // Here the preset's own Setting calls ValueEquals with the argument, so a null setting
            // is passed straight through.
            return ActiveListEntries.SingleOrFirstOrDefault(x => x.Setting.ValueEquals(setting, true), p => LantavoTracer.TraceThisCannotHappen("More than one preset fits the setting"));
        }

        public LantavoPsPreset FindActiveListEntryBySetting(LantavoUnitaryPsSetting setting)
        {
            // A null unitary setting returns null at once, because the match below calls
            // HasSameContent on the setting itself.
            if (setting == null)
            {
                return null;
            }

            return ActiveListEntries.SingleOrFirstOrDefault(x => setting.HasSameContent(x.Setting), p => LantavoTracer.TraceThisCannotHappen("More than one preset fits the setting"));
        }
    }
}
