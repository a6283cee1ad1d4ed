using System.Threading.Tasks;
using De.Lantavo.Common;

namespace De.Lantavo.Client.Common.Controllers
{
    /// <summary>
    /// This base interface for sub-interfaces that share the constructor initialization facilities.
    /// </summary>
    public interface ILantavoControllerBase : ILantavoDownloadAcceptor
    {
        /// <summary>
        /// This task object is available as a state-related result to the query whether co-constructors were able to finish their jobs.
        /// When the initialization is done, the task is either in a faulted state due to an exception, or continues as successfully performed.
        /// </summary>
        Task ConstructorFinalizationTask
        {
            get;
        }

        /// <summary>
        /// Marks that all initialization jobs have been finished.
        /// </summary>
        bool IsInitialized
        {
            get;
        }
    }
}
