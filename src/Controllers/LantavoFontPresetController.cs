/*
 * Answers whether a font, given as a font string, is among the active font preset entries held by
 * the base list controller. The base controller fetches those entries through
 * ServiceGetFontPresets and tracks the FontPreset change. The constructor publishes the instance
 * as the providers' FontPresetProvider. Both checks parse the string first, then match name and
 * properties against entries of the allowed sources.
 */
using System;
using System.Linq;
using De.Lantavo.Common;
using De.Lantavo.Common.Model;

namespace De.Lantavo.Client.Common.Controllers
{
    public class LantavoFontPresetController : LantavoListEntryController<LantavoFontEntry>, ILantavoFontPresetProvider
    {
        /// <summary>
        /// The transmit delegate is null, so this controller only retrieves presets and passes none
        /// back.
        /// </summary>
        public LantavoFontPresetController(ILantavoCommunicationContext communicationContext, ILantavoChangesManager changesManager, ILantavoConnectionController connectionController, ILantavoProviders providers)
            : base(communicationContext, changesManager, connectionController, updateChange: LantavoChanges.FontPreset,
                retrieveListEntries: context => context.Execute(service => service.ServiceGetFontPresets(), "service.ServiceGetFontPresets()"), transmitListEntries: null)
        {
            if (providers == null) throw new ArgumentNullException(nameof(providers));

            // Registration happens before FinalizeConstructor, so the providers object points at
            // this instance from construction on.
            providers.FontPresetProvider = this;

            FinalizeConstructor();
        }

        public bool CheckIfGSRelatedFontIsInstalledOnController(string inputString)
        {
            if (inputString == null) throw new ArgumentNullException(nameof(inputString));
            // Null gets its own ArgumentNullException; empty or whitespace input gets
            // ArgumentException instead.
            if (String.IsNullOrWhiteSpace(inputString)) throw new ArgumentException("Unexpected string!", nameof(inputString));

            // If parsing fails, the && short-circuits to false without searching entries; a match
            // from either GeneralStoreProduct or Symbols counts.
            return LantavoFontEntry.ParseFontString(inputString, out string fontName, out string fontProperties)
                && ActiveListEntries.FirstOrDefault(x => (x.FontSource == LantavoFontSource.GeneralStoreProduct || x.FontSource == LantavoFontSource.Symbols) 
                    && LantavoFontEntry.IsFontIdentical(x, fontName, fontProperties)) != null;
        }

        public bool CheckIfFontIsInstalledOnController(string inputString, LantavoFontSource fontSource)
        {
            if (inputString == null) throw new ArgumentNullException(nameof(inputString));
            if (String.IsNullOrWhiteSpace(inputString)) throw new ArgumentException("Unexpected string!", nameof(inputString));
            // Undefined is rejected because the source is compared exactly against each entry.
            if (fontSource == LantavoFontSource.Undefined) throw new ArgumentException("Unexpected font source!", nameof(fontSource));

            return LantavoFontEntry.ParseFontString(inputString, out string fontName, out string fontProperties)
                && ActiveListEntries.FirstOrDefault(x => x.FontSource == fontSource && LantavoFontEntry.IsFontIdentical(x, fontName, fontProperties)) != null;
        }
    }
}
