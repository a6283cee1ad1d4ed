/*
 * Gives the client one process-wide dispatcher for running callbacks at normal or low priority,
 * and also a dispatcher that runs callbacks inline. Initialize stores the first dispatcher
 * supplied and keeps it until Reset clears it. Every Run method forwards straight to that stored
 * instance, passing false for normal priority and true for low priority. Initialize also installs
 * a workaround pseudo-user provider bound to RunNormalPriorityAsync, so that provider's work goes
 * through the same dispatcher. The wrapper class finishes each callback before it returns an
 * already completed task.
 */
using De.Lantavo.Common;
using De.Lantavo.Common.Model;
using System;
using System.Linq.Expressions;
using System.Threading;
using System.Threading.Tasks;

namespace De.Lantavo.Client.Common
{
    public static class LantavoDispatcherHelper
    {
        /// <summary>
        /// Set only through the atomic exchanges in Initialize and Reset, so concurrent callers
        /// agree on a single instance.
        /// </summary>
        private static ILantavoDispatcher _dispatcher;

        public static ILantavoDispatcher Dispatcher => _dispatcher;

        public static bool Initialize(ILantavoDispatcher dispatcher)
        {
            if (dispatcher == null)
            {
                throw new ArgumentNullException(LantavoNewToolsPortable.GetMemberName(() => dispatcher));
            }

            // Stores the dispatcher only if none is set yet; a second Initialize leaves the first
            // one in place and returns false, while the provider on the next line is still
            // replaced on every call.
            var oldDispatcher = Interlocked.CompareExchange(ref _dispatcher, dispatcher, null);
            LantavoProviders.WorkAroundPseudoUserProvider = new LantavoWorkAroundPseudoUserProvider(RunNormalPriorityAsync);
            return oldDispatcher == null;
        }

        /// <summary>
        /// Returns true only when a dispatcher was actually cleared, so a second Reset in a row
        /// returns false.
        /// </summary>
        public static bool Reset()
        {
            var oldDispatcher = Interlocked.Exchange(ref _dispatcher, null);
            return oldDispatcher != null;
        }

        #region RunAsync (no return type)

        /// <summary>
        /// Requires a prior successful Initialize: with no stored dispatcher, the call through the
        /// null field throws NullReferenceException. The same holds for every Run method below.
        /// </summary>
        public static Task RunNormalPriorityAsync(Action callback)
        {
            return _dispatcher.RunAsync(false, callback);
        }

        public static Task RunLowPriorityAsync(Action callback)
        {
            return _dispatcher.RunAsync(true, callback);
        }

        public static Task RunPriorityAsync(bool isLowPriority, Action callback)
        {
            return _dispatcher.RunAsync(isLowPriority, callback);
        }

        #endregion

        #region RunTaskAsync (no return type)

        public static Task RunNormalPriorityAsync(Func<Task> callback)
        {
            return _dispatcher.RunAsync(false, callback);
        }

        public static Task RunLowPriorityAsync(Func<Task> callback)
        {
            return _dispatcher.RunAsync(true, callback);
        }

        public static Task RunPriorityAsync(bool isLowPriority, Func<Task> callback)
        {
            return _dispatcher.RunAsync(isLowPriority, callback);
        }

        #endregion

        #region RunAsync

        public static Task<TResult> RunNormalPriorityAsync<TResult>(Func<TResult> callback)
        {
            return _dispatcher.RunAsync<TResult>(false, callback);
        }

        public static Task<TResult> RunLowPriorityAsync<TResult>(Func<TResult> callback)
        {
            return _dispatcher.RunAsync<TResult>(true, callback);
        }

        public static Task<TResult> RunPriorityAsync<TResult>(bool isLowPriority, Func<TResult> callback)
        {
            return _dispatcher.RunAsync<TResult>(isLowPriority, callback);
        }

        #endregion

        #region RunTaskAsync

        public static Task<TResult> RunNormalPriorityAsync<TResult>(Func<Task<TResult>> callback)
        {
            return _dispatcher.RunAsync<TResult>(false, callback);
        }

        public static Task<TResult> RunLowPriorityAsync<TResult>(Func<Task<TResult>> callback)
        {
            return _dispatcher.RunAsync<TResult>(true, callback);
        }

        public static Task<TResult> RunPriorityAsync<TResult>(bool isLowPriority, Func<Task<TResult>> callback)
        {
            return _dispatcher.RunAsync<TResult>(isLowPriority, callback);
        }

        #endregion
    }

    public sealed class LantavoMimicDispatcherWrapper : ILantavoDispatcher
    {
        public LantavoMimicDispatcherWrapper()
        {
        }

        /// <summary>
        /// Runs the callback synchronously on the calling thread; the priority flag is ignored and
        /// any exception reaches the caller directly instead of faulting the returned task.
        /// </summary>
        public Task RunAsync(bool isLowPriority, Action callback)
        {
            callback?.Invoke();
            return LantavoTaskExtensions.CreateCompletedTask();
        }

        public Task RunAsync(bool isLowPriority, Func<Task> callback)
        {
            // Blocks until the callback's task finishes; a failure surfaces from Wait as an
            // AggregateException, not as a faulted returned task.
            callback?.Invoke().Wait();
            return LantavoTaskExtensions.CreateCompletedTask();
        }

        public Task<TResult> RunAsync<TResult>(bool isLowPriority, Func<TResult> callback)
        {
            // A null callback yields a completed task holding default(TResult), for example 0 for
            // int or null for a reference type.
            var result = default(TResult);
            if (callback != null)
            {
                result = callback();
            }
            return LantavoTaskExtensions.CreateCompletedTask(result);
        }

        public Task<TResult> RunAsync<TResult>(bool isLowPriority, Func<Task<TResult>> callback)
        {
            var result = default(TResult);
            if (callback != null)
            {
                // Result blocks in the same way as Wait above and wraps a failure in an
                // AggregateException.
                result = callback().Result;
            }
            return LantavoTaskExtensions.CreateCompletedTask(result);
        }
    }
}
