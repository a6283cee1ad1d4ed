using System;
using System.Threading.Tasks;

namespace De.Lantavo.Common
{
    public static class LantavoTaskExtensions
    {
        public static Task CreateCompletedTask()
        {
            return Task.FromResult(true);
        }

        public static Task<T> CreateCompletedTask<T>(this T result)
        {
            return Task.FromResult(result);
        }

        /// <summary>
        /// Lets the task run on without waiting; a fault is traced under the given name.
        /// </summary>
        public static void WaitNot(this Task task, string name)
        {
            task?.ContinueWith(t => LantavoTracer.TraceExceptionOrWarning<TaskCanceledException>(t.Exception.GetBaseException(), false, true, "Task '{0}' failed.", name),
                TaskContinuationOptions.OnlyOnFaulted);
        }

        /// <summary>
        /// Leaves the task running; its exception is observed and not traced.
        /// </summary>
        public static void WaitNotWithoutTracing(this Task task)
        {
            task?.ContinueWith(t => t.Exception, TaskContinuationOptions.OnlyOnFaulted);
        }

        /// <summary>
        /// Blocks until the task has ended and rethrows its exception.
        /// </summary>
        public static void WaitSync(this Task task)
        {
            task?.GetAwaiter().GetResult();
        }

        public static T WaitSync<T>(this Task<T> task)
        {
            return task.GetAwaiter().GetResult();
        }
    }
}
