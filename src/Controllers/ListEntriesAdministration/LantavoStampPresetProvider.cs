/*
 * Serves stamp presets and resolves stamp image paths. It registers itself on the shared providers
 * object and keeps the typed stamp controller so it can forward ResolveImagePath calls.
 */
using System;
using De.Lantavo.Common;
using De.Lantavo.Common.ListEntriesAdministration;
using De.Lantavo.Common.Model;

namespace De.Lantavo.Client.Common.Controllers.ListEntriesAdministration
{
    public class LantavoStampPresetProvider : LantavoListEntryProvider<LantavoStampPreset>, ILantavoStampPresetProvider
    {
        private ILantavoStampPresetController _controller; // Saved due to the needed conversion in the ResolveImagePath method into a proper ILantavoStampPresetController

        public LantavoStampPresetProvider(ILantavoStampPresetController controller, ILantavoAuthenticationProvider authenticationProvider, ILantavoProviders providers)
            : base(controller, authenticationProvider)
        {
            if (providers == null)
            {
                throw new ArgumentNullException("providers");
            }

            providers.StampPresetProvider = this;
            // Assigned only after the null check succeeds, so a constructed instance always has
            // this field set.
            _controller = controller;
        }

        /// <summary>
        /// Passes the subpath unchanged to the stamp controller and returns its result.
        /// </summary>
        public string ResolveImagePath(string imageSubpathName)
        {
            return _controller.ResolveImagePath(imageSubpathName);
        }
    }
}
