using System;
using System.Threading;
using System.Threading.Tasks;
using De.Lantavo.Common;

namespace De.Lantavo.Client.Common
{
    /// <summary>
    /// Calls a task function after a start delay and then once every iteration period, one call
    /// at a time, until it is stopped.
    /// </summary>
    public sealed class LantavoTimer
    {
        private readonly object _sync = new object();
        private readonly string _name;
        private readonly int _startDelayMilliseconds;
        private readonly int _iterationMilliseconds;
        private readonly bool _callAlways;
        private readonly Func<CancellationToken, Task> _taskFunc;
        private CancellationTokenSource _cancellation;
        private long _iterationNumber;

        /// <param name="callAlways">Whether the calls go on after a call has thrown.</param>
        public LantavoTimer(string name, int startDelayms, int iterationMilliseconds, bool callAlways, Func<CancellationToken, Task> taskFunc)
        {
            _name = name;
            _startDelayMilliseconds = startDelayms;
            _iterationMilliseconds = iterationMilliseconds;
            _callAlways = callAlways;
            _taskFunc = taskFunc ?? throw new ArgumentNullException(nameof(taskFunc));
        }

        /// <summary>
        /// The number of the current call since the last start, beginning with 1.
        /// </summary>
        public long IterationNumber => Interlocked.Read(ref _iterationNumber);

        /// <summary>
        /// Starts the calls on the thread pool unless they run already; no call runs on the
        /// caller's thread, even without a start delay.
        /// </summary>
        public void Start()
        {
            lock (_sync)
            {
                if (_cancellation != null)
                {
                    return;
                }
                _cancellation = new CancellationTokenSource();
                Interlocked.Exchange(ref _iterationNumber, 0);
                var token = _cancellation.Token;
                Task.Run(() => RunAsync(token)).WaitNot(_name);
            }
        }

        public void Stop()
        {
            lock (_sync)
            {
                _cancellation?.Cancel();
                _cancellation = null;
            }
        }

        private async Task RunAsync(CancellationToken token)
        {
            await Task.Delay(_startDelayMilliseconds, token).ConfigureAwait(false);
            while (!token.IsCancellationRequested)
            {
                Interlocked.Increment(ref _iterationNumber);
                try
                {
                    await _taskFunc(token).ConfigureAwait(false);
                }
                catch (Exception ex)
                {
                    LantavoTracer.TraceExceptionOrWarning<OperationCanceledException>(ex, false, true, "Timer '{0}' call #{1} failed.", _name, IterationNumber);
                    if (!_callAlways)
                    {
                        Stop();
                    }
                }
                await Task.Delay(_iterationMilliseconds, token).ConfigureAwait(false);
            }
        }
    }
}
