using De.Lantavo.Common;
using De.Lantavo.Common.Model;

namespace De.Lantavo.Client.Common.Controllers
{
    /// <summary>
    /// A local representation of the server-side color profiles. This class may only
    /// be used by ServiceModel-related communication objects to access the common
    /// data model (as stated by LantavoListEntryController)
    /// </summary>
    public class LantavoColorProfileController : LantavoListEntryController<LantavoColorProfile>, ILantavoColorProfileProvider
    {
        /// <summary>
        /// Constructs a new LantavoColorProfileController object
        /// </summary>
        /// <param name="communicationContext">the communication context used to connect to LANTAVO services</param>
        /// <param name="changesManager">Changes manager to associate the data model with the changes</param>
        /// <param name="connectionController">Connection controller to trigger updates</param>
        public LantavoColorProfileController(ILantavoCommunicationContext communicationContext, ILantavoChangesManager changesManager, ILantavoConnectionController connectionController)
            : base(communicationContext, changesManager, connectionController, (ILantavoCommunicationContext context) =>
                context.Execute(service => service.ServiceGetColorProfiles()),
                null, LantavoChanges.ColorProfiles)
        {
            // Runs as the last step of this constructor, after the base has received the fetch
            // delegate, the ColorProfiles change key and a null add/update delegate, so color
            // profiles are only read from the server here, never written back.
            FinalizeConstructor();
        }
    }
}
