/*
 * Keeps the folding preset list in step with the server through the generic list-entry controller.
 * It loads with ServiceGetFoldingPresets, saves with ServiceAddUpdateFoldingPresets and is tied to
 * the FoldingPresets change key.
 */
using De.Lantavo.Common;
using De.Lantavo.Common.Model;

namespace De.Lantavo.Client.Common.Controllers
{
   public class LantavoFoldingPresetController : LantavoListEntryController<LantavoFoldingPreset>, ILantavoFoldingPresetProvider
   {
      public LantavoFoldingPresetController(ILantavoCommunicationContext communicationContext, ILantavoChangesManager changesManager, ILantavoConnectionController connectionController, ILantavoProviders providers)
         : base(communicationContext, changesManager, connectionController, context => context.Execute(service => service.ServiceGetFoldingPresets(), "service.ServiceGetFoldingPresets()"), (context, entries) => context.Execute(service => service.ServiceAddUpdateFoldingPresets(entries), "service.ServiceAddUpdateFoldingPresets(entries)"), LantavoChanges.FoldingPresets)
      {
         if (providers == null)
            throw new System.ArgumentNullException("providers");

         // Registers itself as the shared folding preset provider before construction is
         // finalized.
         providers.FoldingPresetProvider = this;
         FinalizeConstructor(null, null);
      }
   }
}
