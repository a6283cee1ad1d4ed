using De.Lantavo.Common;
using De.Lantavo.Common.Model;

namespace De.Lantavo.Client.Common.Controllers
{
    /// <summary>
    /// A local representation of the server-side e-mail print presets. This class may only
    /// be used by ServiceModel-related communication objects to access the common
    /// data model (as stated by LantavoListEntryController)
    /// </summary>
    public class LantavoEmailPrintPresetController : LantavoListEntryController<LantavoEmailPrintPreset>, ILantavoEmailPrintPresetProvider
    {
        /// <summary>
        /// Constructs a new LantavoEmailPrintPresetController object
        /// </summary>
        /// <param name="communicationContext">the communication context used to connect to LANTAVO services</param>
        /// <param name="changesManager">Changes manager to associate the data model with the changes</param>
        /// <param name="connectionController">Connection controller to trigger updates</param>
        public LantavoEmailPrintPresetController(ILantavoCommunicationContext communicationContext, ILantavoChangesManager changesManager, ILantavoConnectionController connectionController)
            : base(communicationContext, changesManager, connectionController, (ILantavoCommunicationContext context) => context.Execute(service => service.ServiceGetEmailPrintPresets()),
                (context, entries) => context.Execute(service => service.ServiceAddUpdateEmailPrintPresets(entries)), LantavoChanges.EmailPrintPresets)
        {
            // Unlike the color profile controller, an add/update delegate is passed, so entries
            // can be sent back through ServiceAddUpdateEmailPrintPresets. FinalizeConstructor
            // stays the last step, after the base has both delegates and the EmailPrintPresets
            // key.
            FinalizeConstructor();
        }
    }
}
