/*
 * Holds the list of scaling and placement presets, which is loaded and saved through the
 * communication context and registered as the scaling-placement preset provider. Lookups return
 * the active preset that matches either a whole setting or a pair of unitary scaling and placement
 * settings.
 */
using System;
using De.Lantavo.Common;
using De.Lantavo.Common.Model;


namespace De.Lantavo.Client.Common.Controllers
{
	public class LantavoScalingPlacementPresetController : LantavoListEntryController<LantavoScalingPlacementPreset>, ILantavoScalingPlacementPresetProvider
	{
		public LantavoScalingPlacementPresetController(ILantavoCommunicationContext communicationContext, ILantavoChangesManager changesManager, ILantavoConnectionController connectionController, ILantavoProviders providers) : base(communicationContext, 
																																																							  changesManager,
																																																							  connectionController, 
																																																							  context => context.Execute(service => service.ServiceGetScalingPlacementPresets(), "service.ServiceGetScalingPlacementPresets()"),
																																																							  (context, entries) => context.Execute(service => service.ServiceAddUpdateScalingPlacementPresets(entries), "service.ServiceAddUpdateScalingPlacementPresets(entries)"), 
																																																							  LantavoChanges.ScalingPlacementPresetChanged)
    	{		
			if (providers == null)
				throw new ArgumentNullException("providers");
				
			providers.ScalingPlacementPresetProvider = this;
			
			FinalizeConstructor();
    	}
		
		/// <summary>
		/// Matches each active preset's whole stored setting with ValueEquals.
		/// </summary>
		public LantavoScalingPlacementPreset FindActiveListEntryBySetting(LantavoScalingPlacementSetting setting)
		{
			return ActiveListEntries.SingleOrFirstOrDefault(x => x.Setting.ValueEquals(setting, true), 
															p => LantavoTracer.TraceThisCannotHappen("More than one preset fits the setting"));
		}
		
		public LantavoScalingPlacementPreset FindActiveListEntryBySetting(LantavoUnitaryScalingSetting scalingSetting, LantavoUnitaryPlacementSetting placementSetting)
		{
	    	// If either part is missing, the method returns null instead of throwing.
	    	if (scalingSetting == null || placementSetting == null)
	    		return null;

	    	// A pair holding any non-unitary value is not looked up at all; null is returned
	    	// instead.
	    	if (scalingSetting.AnythingNonUnitary() || placementSetting.AnythingNonUnitary())
	    		return null;

	    	// Both the scaling part and the placement part must have the same content as the
	    	// preset's stored ones.
	    	return ActiveListEntries.SingleOrFirstOrDefault(x => scalingSetting.HasSameContent(x.Setting.ScalingSetting) && placementSetting.HasSameContent(x.Setting.PlacementSetting), 
															p => LantavoTracer.TraceThisCannotHappen("More than one preset fits the setting"));
		}
	}
}
