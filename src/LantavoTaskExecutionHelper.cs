using System;
using System.Threading.Tasks;
using De.Lantavo.Common;

namespace De.Lantavo.Client.Common
{
    /// <summary>
    /// Runs one worker, one run at a time. A run that is asked for while another one runs starts
    /// after it; requests that come in before that run starts share it.
    /// </summary>
    public sealed class LantavoTaskExecutionHelper
    {
        private readonly object _sync = new object();
        private Func<Task> _worker;
        private Task _last = LantavoTaskExtensions.CreateCompletedTask();
        private Task _waiting;
        private object _waitingMarker;

        public LantavoTaskExecutionHelper(string name)
        {
            Name = name;
        }

        public string Name { get; }

        public LantavoTaskExecutionHelper SetWorker(Func<Task> worker)
        {
            _worker = worker;
            return this;
        }

        /// <summary>
        /// Returns a task that ends when a run that started after this call has ended.
        /// </summary>
        public Task RunAsync()
        {
            lock (_sync)
            {
                if (_waiting == null)
                {
                    var marker = new object();
                    _waitingMarker = marker;
                    _waiting = _last = RunAfterAsync(_last, marker);
                }
                return _waiting;
            }
        }

        private async Task RunAfterAsync(Task previous, object marker)
        {
            await Task.Yield();
            try
            {
                await previous.ConfigureAwait(false);
            }
            catch
            {
                // The previous run's fault went to its own callers.
            }
            lock (_sync)
            {
                if (_waitingMarker == marker)
                {
                    _waiting = null;
                    _waitingMarker = null;
                }
            }
            var worker = _worker;
            if (worker != null)
            {
                await worker().ConfigureAwait(false);
            }
        }
    }
}
