using System;
using System.Threading.Tasks;

namespace De.Lantavo.Client.Common
{
    /// <summary>
    /// The basic interface to perform application actions in a synchronization context, i.e. the ui thread.
    /// </summary>
    public interface ILantavoDispatcher
    {
        /// <summary>
        /// see MSDN
        /// </summary>
        /// <param name="isLowPriority">whether the runs with slightly reduced priority</param>
        /// <param name="callback">the action to execute</param>
        /// <returns>null if the callback was executed synchronously, else the task that waits for the call to be finished.</returns>
        Task RunAsync(bool isLowPriority, Action callback);

        /// <summary>
        /// see MSDN
        /// </summary>
        /// <param name="isLowPriority">whether the runs with slightly reduced priority</param>
        /// <param name="callback">the action to execute</param>
        /// <returns>null if the callback was executed synchronously, else the task that waits for the call to be finished.</returns>
        Task RunAsync(bool isLowPriority, Func<Task> callback);

        /// <summary>
        /// see MSDN
        /// </summary>
        /// <param name="isLowPriority">whether the runs with slightly reduced priority</param>
        /// <param name="callback">the action to execute</param>
        /// <returns>null if the callback was executed synchronously, else the task that waits for the call to be finished.</returns>
        Task<TResult> RunAsync<TResult>(bool isLowPriority, Func<TResult> callback);

        /// <summary>
        /// see MSDN
        /// </summary>
        /// <param name="isLowPriority">whether the runs with slightly reduced priority</param>
        /// <param name="callback">the action to execute</param>
        /// <returns>null if the callback was executed synchronously, else the task that waits for the call to be finished.</returns>
        Task<TResult> RunAsync<TResult>(bool isLowPriority, Func<Task<TResult>> callback);
    }
}
