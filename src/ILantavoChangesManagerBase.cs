using System.Diagnostics.CodeAnalysis;
using De.Lantavo.Common;

namespace De.Lantavo.Client.Common
{
    /// <summary>
    /// Collects changes of type T together with their execution helpers, so that the registered
    /// work can be run later.
    /// </summary>
    public interface ILantavoChangesManagerBase<T>
    {
        /// <summary>
        /// Registers a given change in this manager.
        /// </summary>
        /// <param name="change">The change.</param>
        [SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", MessageId = "0", Justification = "null is allowed here")]
        void Register(T change, LantavoTaskExecutionHelper executionHelper);

        /// <summary>
        /// Unregisters a given change.
        /// </summary>
        /// <param name="change">The change.</param>
        /// <returns>True if the change was found in the change managers registration, false elsewhere.</returns>
        bool Unregister(T change);

        /// <summary>
        /// Do the registered work on the given changes.
        /// </summary>
        /// <param name="changes">The changes.</param>
        void DoWork(T changes);
    }
}
