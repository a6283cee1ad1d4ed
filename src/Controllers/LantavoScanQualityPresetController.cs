/*
 * Holds the list of scan-quality presets, which is loaded and saved through the communication
 * context. It registers itself as the scan-quality preset provider and finds the active preset
 * that fits a scan setting.
 */
using System;
using De.Lantavo.Common;
using De.Lantavo.Common.Model;


namespace De.Lantavo.Client.Common.Controllers
{
	public class LantavoScanQualityPresetController : LantavoListEntryController<LantavoScanQualityPreset>, ILantavoScanQualityPresetProvider
	{
		public LantavoScanQualityPresetController(ILantavoCommunicationContext communicationContext, ILantavoChangesManager changesManager, ILantavoConnectionController connectionController, ILantavoProviders providers) : base(communicationContext, 
																																																							  changesManager,
																																																							  connectionController, 
																																																							  context => context.Execute(service => service.ServiceGetScanQualityPresets(), "service.ServiceGetScanQualityPresets()"),
																																																							  (context, entries) => context.Execute(service => service.ServiceAddUpdateScanQualityPresets(entries), "service.ServiceAddUpdateScanQualityPresets(entries)"), 
																																																							  LantavoChanges.ScanQualityPresetChanged)
    	{
			// The check runs after the base constructor, which takes no providers argument, so a
			// null value fails only once the base has been set up.
			if (providers == null)
				throw new ArgumentNullException("providers");

			providers.ScanQualityPresetProvider = this;
			
			FinalizeConstructor();
		}
				
		public LantavoScanQualityPreset FindActiveListEntryBySetting(LantavoScanSetting setting)
		{
			// Only active entries are searched, and whether a preset fits is decided by the
			// preset's own IsFitting.
			return ActiveListEntries.SingleOrFirstOrDefault(x => x.IsFitting(setting), 
															p => LantavoTracer.TraceThisCannotHappen("More than one preset fits the setting"));
		}
	}
}
