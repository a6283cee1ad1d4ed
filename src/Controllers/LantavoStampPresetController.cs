/*
 * Links stamp preset list entries to the service by giving the base class a delegate that loads
 * all presets, one that adds or updates a batch, and the stamp preset change key. The constructor
 * then registers this instance as the stamp preset provider and finishes base setup.
 */
using System;
using De.Lantavo.Common;
using De.Lantavo.Common.ListEntriesAdministration;
using De.Lantavo.Common.Model;

namespace De.Lantavo.Client.Common.Controllers
{
    public class LantavoStampPresetController : LantavoListEntryController<LantavoStampPreset>, ILantavoStampPresetController, ILantavoStampPresetProvider
    {
        public LantavoStampPresetController(ILantavoCommunicationContext communicationContext, ILantavoChangesManager changesManager, ILantavoConnectionController connectionController, ILantavoProviders providers)
            : base(
                communicationContext,
                changesManager,
                connectionController,
                context => context.Execute(service => service.ServiceGetStampPresets(), "service.ServiceGetStampPresets()"),
                (context, entries) => context.Execute(service => service.ServiceAddUpdateStampPresets(entries), "service.ServiceAddUpdateStampPresets(entries)"),
                LantavoChanges.MsLantavoStampPreset
            )
        {
            // A null providers object fails here with ArgumentNullException before anything is
            // registered.
            if (providers == null)
                throw new ArgumentNullException("providers");

            providers.StampPresetProvider = this;

            // Runs last, after this instance is already registered as the provider.
            FinalizeConstructor();
        }

        /// <summary>
        /// Returns the given subpath unchanged, null included; subclasses may override this
        /// mapping.
        /// </summary>
        public virtual string ResolveImagePath(string imageSubpathName)
        {
            return imageSubpathName;
        }
    }
}
