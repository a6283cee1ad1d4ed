/*
 * Keeps the Hpgl preset list in step with the server in the same way as the folding presets, and
 * adds two lookups that find the active preset matching a given setting.
 */
using De.Lantavo.Common;
using De.Lantavo.Common.Model;

namespace De.Lantavo.Client.Common.Controllers
{
   public class LantavoHpglPresetController : LantavoListEntryController<LantavoHpglPreset>, ILantavoHpglPresetProvider
   {
      /// <summary>
      /// Loading, saving and the HpglPresets change key are handed to the base class. The
      /// controller then registers itself as the Hpgl preset provider.
      /// </summary>
      public LantavoHpglPresetController(ILantavoCommunicationContext communicationContext, ILantavoChangesManager changesManager, ILantavoConnectionController connectionController, ILantavoProviders providers)
         : base(communicationContext, changesManager, connectionController, context => context.Execute(service => service.ServiceGetHpglPresets(), "service.ServiceGetHpglPresets()"), (context, entries) => context.Execute(service => service.ServiceAddUpdateHpglPresets(entries), "service.ServiceAddUpdateHpglPresets(entries)"), LantavoChanges.HpglPresets)
      {
         if (providers == null)
            throw new System.ArgumentNullException("providers");

         providers.HpglPresetProvider = this;
         FinalizeConstructor(null, null);
      }

      public LantavoHpglPreset FindActiveListEntryBySetting(LantavoHpglSetting setting)
      {
         // There is no null check here; a preset matches when its Setting's ValueEquals with the
         // flag true says so, and the second delegate traces the case of several matches.
         return ActiveListEntries.SingleOrFirstOrDefault(x => x.Setting.ValueEquals(setting, true), p => LantavoTracer.TraceThisCannotHappen("More than one preset fits the setting"));
      }

      public LantavoHpglPreset FindActiveListEntryBySetting(LantavoUnitaryHpglSetting setting)
      {
         // A null setting finds nothing. Otherwise, the given setting compares itself with each
         // active preset's Setting through HasSameContent.
         if (setting == null)
            return null;

         return ActiveListEntries.SingleOrFirstOrDefault(x => setting.HasSameContent(x.Setting), p => LantavoTracer.TraceThisCannotHappen("More than one preset fits the setting"));
      }
   }
}
