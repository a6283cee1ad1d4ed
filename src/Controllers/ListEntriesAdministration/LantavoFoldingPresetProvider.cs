/*
 * Supplies folding presets through the shared list-entry provider base, which keeps a
 * user-filtered, observable list of active entries. The constructor also registers the instance in
 * the given providers registry so other code can reach it through FoldingPresetProvider.
 */
using System;
using De.Lantavo.Common.Model;

namespace De.Lantavo.Client.Common.Controllers.ListEntriesAdministration
{
    public class LantavoFoldingPresetProvider : LantavoListEntryProvider<LantavoFoldingPreset>, ILantavoFoldingPresetProvider
    {
        public LantavoFoldingPresetProvider(ILantavoListEntryController<LantavoFoldingPreset> controller,
                                        ILantavoAuthenticationProvider authenticationProvider,
                                        ILantavoProviders providers)
            : base(controller, authenticationProvider)
        {
            if (providers == null)
            {
                throw new ArgumentNullException("providers");
            }

            // The base constructor has already run by this point, so the registered instance is
            // already subscribed to controller and authentication changes.
            providers.FoldingPresetProvider = this;
        }
    }
}
