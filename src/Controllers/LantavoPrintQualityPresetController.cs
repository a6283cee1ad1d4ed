/*
 * Holds the list of print-quality presets, loaded from and saved to the service through the
 * communication context. It finds the single active preset that fits a given print-quality
 * setting. The loader attaches the providers object to each loaded preset, and the constructor
 * registers this controller as the print-quality preset provider. The four lookup overloads differ
 * in whether the setting is a full or a unitary one and whether the print mode is given as a
 * subset or a tag number; each hands the fitting test to the preset's IsFitting.
 */
using System;
using De.Lantavo.Common;
using De.Lantavo.Common.Model;


namespace De.Lantavo.Client.Common.Controllers
{
	public class LantavoPrintQualityPresetController : LantavoListEntryController<LantavoPrintQualityPreset>, ILantavoPrintQualityPresetProvider
	{
		/// <summary>
		/// The loader and saver lambdas passed to the base run against the service through the
		/// communication context. LantavoChanges.PrintQualityPresetChanged is the change kind tied to
		/// this list.
		/// </summary>
		public LantavoPrintQualityPresetController(ILantavoCommunicationContext communicationContext, ILantavoChangesManager changesManager, ILantavoConnectionController connectionController, ILantavoProviders providers) : base(communicationContext, 
																																																							  changesManager,
																																																							  connectionController, 
																																																							  context => context.Execute(service => 	{
																																																					  																										  	  		// Runs on every load: the providers captured from
																																																					  																										  	  		// the constructor argument are attached to each
																																																					  																										  	  		// returned preset before the list is handed back.
																																																					  																										  	  		var allPresets = service.ServiceGetPrintQualityPresets();
																																																					  																										  	  		// A null providers object only logs a warning here
																																																					  																										  	  		// and leaves the presets without providers, whereas
																																																					  																										  	  		// the constructor body throws for null.
																																																					  																										  	  		if (providers != null)
																																																					  																										  	  		{
																																																					  																										  	  			foreach (var preset in allPresets)
																																																					  																										  	  				preset.Providers = providers;
																																																					  																										  	  		}
																																																					  																										  	  		else
																																																					  																										  	  			LantavoTracer.TraceWarning("Providers are not set!");
																																																					  																										  	  		return allPresets;
																																																					  																										  	  	}, "service.ServiceGetPrintQualityPresets()"),
																																																							  (context, entries) => context.Execute(service => service.ServiceAddUpdatePrintQualityPresets(entries), "service.ServiceAddUpdatePrintQualityPresets(entries)"), 
																																																							  LantavoChanges.PrintQualityPresetChanged)
    	{
			if (providers == null)
				throw new ArgumentNullException("providers");
		
			// Registration comes after the base constructor has run, so the loader and saver are
			// already in place when other code reaches this provider.
			providers.PrintQualityPresetProvider = this;

			FinalizeConstructor();
		}
				
		public LantavoPrintQualityPreset FindActiveListEntryBySetting(LantavoPrintQualitySetting setting, LantavoPrintModeSubset printModeSubset)
		{
			// Only active entries are searched. The second lambda traces a cannot-happen message
			// whose text names the case of more than one fitting preset.
			return ActiveListEntries.SingleOrFirstOrDefault(x => x.IsFitting(setting, printModeSubset), 
															p => LantavoTracer.TraceThisCannotHappen("More than one preset fits the setting"));
		}
		
		/// <summary>
		/// Same search as above, but the print mode is identified by its tag number instead of a
		/// subset.
		/// </summary>
		public LantavoPrintQualityPreset FindActiveListEntryBySetting(LantavoPrintQualitySetting setting, int printModeTag)
		{
			return ActiveListEntries.SingleOrFirstOrDefault(x => x.IsFitting(setting, printModeTag), 
															p => LantavoTracer.TraceThisCannotHappen("More than one preset fits the setting"));
		}

		/// <summary>
		/// Unitary setting with a print-mode subset; the fitting rule is again the preset's
		/// IsFitting overload for these argument types.
		/// </summary>
		public LantavoPrintQualityPreset FindActiveListEntryBySetting(LantavoUnitaryPrintQualitySetting setting, LantavoPrintModeSubset printModeSubset)
		{
			return ActiveListEntries.SingleOrFirstOrDefault(x => x.IsFitting(setting, printModeSubset), 
															p => LantavoTracer.TraceThisCannotHappen("More than one preset fits the setting"));
		}
		
		public LantavoPrintQualityPreset FindActiveListEntryBySetting(LantavoUnitaryPrintQualitySetting setting, int printModeTag)
		{
			return ActiveListEntries.SingleOrFirstOrDefault(x => x.IsFitting(setting, printModeTag), 
															p => LantavoTracer.TraceThisCannotHappen("More than one preset fits the setting"));
		}
	}
}
