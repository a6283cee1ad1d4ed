/*
 * Looks up print quality presets among the active list entries by setting and print mode.
 * Construction hands the controller and authentication provider to the LantavoListEntryProvider
 * base and then registers this instance on the shared providers object. The four lookups run the
 * same single-or-first search and differ only in the argument types they forward to IsFitting.
 */
using System;
using De.Lantavo.Common;
using De.Lantavo.Common.ListEntriesAdministration;
using De.Lantavo.Common.Model;

namespace De.Lantavo.Client.Common.Controllers.ListEntriesAdministration
{
    public class LantavoPrintQualityPresetProvider : LantavoListEntryProvider<LantavoPrintQualityPreset>, ILantavoPrintQualityPresetProvider
    {
        public LantavoPrintQualityPresetProvider(ILantavoListEntryController<LantavoPrintQualityPreset> controller, ILantavoAuthenticationProvider authenticationProvider, ILantavoProviders providers)
            : base(controller, authenticationProvider)
        {
            // The base constructor has already run by this point, so a null providers throws only
            // after the base part is built.
            if (providers == null)
            {
                throw new ArgumentNullException("providers");
            }

            // After this assignment, other code reading providers.PrintQualityPresetProvider gets
            // this instance.
            providers.PrintQualityPresetProvider = this;
        }

        public LantavoPrintQualityPreset FindActiveListEntryBySetting(LantavoPrintQualitySetting setting, LantavoPrintModeSubset printModeSubset)
        {
            // Only ActiveListEntries are searched. The second lambda traces a "cannot happen"
            // message saying more than one preset fits.
            return ActiveListEntries.SingleOrFirstOrDefault(x => x.IsFitting(setting, printModeSubset), p => LantavoTracer.TraceThisCannotHappen("More than one preset fits the setting"));
        }

        public LantavoPrintQualityPreset FindActiveListEntryBySetting(LantavoPrintQualitySetting setting, int printModeTag)
        {
            return ActiveListEntries.SingleOrFirstOrDefault(x => x.IsFitting(setting, printModeTag), p => LantavoTracer.TraceThisCannotHappen("More than one preset fits the setting"));
        }

        /// <summary>
        /// The unitary setting overloads pass the setting to IsFitting unchanged, with no null
        /// check of their own.
        /// </summary>
        public LantavoPrintQualityPreset FindActiveListEntryBySetting(LantavoUnitaryPrintQualitySetting setting, LantavoPrintModeSubset printModeSubset)
        {
            return ActiveListEntries.SingleOrFirstOrDefault(x => x.IsFitting(setting, printModeSubset), p => LantavoTracer.TraceThisCannotHappen("More than one preset fits the setting"));
        }

        public LantavoPrintQualityPreset FindActiveListEntryBySetting(LantavoUnitaryPrintQualitySetting setting, int printModeTag)
        {
            return ActiveListEntries.SingleOrFirstOrDefault(x => x.IsFitting(setting, printModeTag), p => LantavoTracer.TraceThisCannotHappen("More than one preset fits the setting"));
        }
    }
}
