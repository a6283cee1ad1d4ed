using System.Diagnostics.CodeAnalysis;
using System.Threading.Tasks;
using De.Lantavo.Common;

namespace De.Lantavo.Client.Common.Controllers
{
    /// <summary>
    /// This interface defines a ILantavoController working with a predefined ILantavoService contract
    /// </summary>
    public interface ILantavoController : ILantavoControllerBase
    {
        /// <summary>
        /// The server type the Controller can connect to
        /// </summary>
        LantavoServerType ServerType
        {
            get;
        }

        /// <summary>
        /// This task object is available as a state-related result to the query whether co-constructors were able to finish their jobs.
        /// When the initialization is done, the task is either in a faulted state due to an exception, or continues as successfully performed
        /// with a this-Controller-specific return value telling whether the connection setup finished as expected.
        /// </summary>
        System.Threading.Tasks.Task<bool?> ConnectionFinalizationTask
        {
            get;
        }
    }
}
