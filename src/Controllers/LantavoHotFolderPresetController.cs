using De.Lantavo.Common;
using De.Lantavo.Common.Model;

namespace De.Lantavo.Client.Common.Controllers
{
    /// <summary>
    /// A local representation of the server-side hot folder presets. This class may only
    /// be used by ServiceModel-related communication objects to access the common
    /// data model (as stated by LantavoListEntryController)
    /// </summary>
    public class LantavoHotFolderPresetController : LantavoListEntryController<LantavoHotFolderPreset>, ILantavoHotFolderPresetProvider
    {
        /// <summary>
        /// Constructs a new LantavoHotFolderPresetController object
        /// </summary>
        /// <param name="communicationContext">the communication context used to connect to LANTAVO services</param>
        /// <param name="changesManager">Changes manager to associate the data model with the changes</param>
        /// <param name="connectionController">Connection controller to trigger updates</param>
        public LantavoHotFolderPresetController(ILantavoCommunicationContext communicationContext, ILantavoChangesManager changesManager, ILantavoConnectionController connectionController)
            : base(communicationContext, changesManager, connectionController, (ILantavoCommunicationContext context) => context.Execute(service => service.ServiceGetHotFolderPresets()),
                (context, entries) => context.Execute(service => service.ServiceAddUpdateHotFolderPresets(entries)), LantavoChanges.HotFolderPresets)
        {
            // Like the e-mail print preset controller, both a fetch and an add/update delegate are
            // passed, here with the HotFolderPresets change key. FinalizeConstructor stays the
            // last step, after the base constructor has received all of them.
            FinalizeConstructor();
        }
    }
}
