/*
 * Manages the image preset list by giving the base list controller two calls: one that loads
 * presets from the service and one that adds or updates them. The list is tied to the ImagePresets
 * change kind.
 */
using De.Lantavo.Common;
using De.Lantavo.Common.Model;

namespace De.Lantavo.Client.Common.Controllers
{
    public class LantavoImagePresetController : LantavoListEntryController<LantavoImageEntry>
    {
        /// <summary>
        /// Each Execute call gets its expression as text and the member name ".ctor", which label
        /// the service call for the context.
        /// </summary>
        public LantavoImagePresetController(ILantavoCommunicationContext communicationContext, ILantavoChangesManager changesManager, ILantavoConnectionController connectionController)
            : base(communicationContext, changesManager, connectionController, null, (context) => context.Execute(service => service.ServiceGetImagePresets(), "service.ServiceGetImagePresets()", ".ctor"), (context, entries) => context.Execute(service => service.ServiceAddUpdateImagePresets(entries), "service.ServiceAddUpdateImagePresets(entries)", ".ctor"), LantavoChanges.ImagePresets)
        {
            FinalizeConstructor(null, null);
        }
    }
}
