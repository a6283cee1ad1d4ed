using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace De.Lantavo.Common
{
    /// <summary>
    /// Runs the steps of one process in the order of their numbers, from 1 on, whatever order they
    /// are added in: a step runs once every lower step has run, the process is not paused, its
    /// blockers are gone and its starting task is done. The final step ends the process, and the
    /// completing task runs. Steps run through runOnDispatcher; the first exception is kept with
    /// its step's number.
    /// </summary>
    public abstract class LantavoProcessSynchronizer<TKey>
    {
        private readonly object _sync = new object();
        private readonly SortedDictionary<int, Tuple<bool, Action>> _steps = new SortedDictionary<int, Tuple<bool, Action>>();
        private readonly HashSet<TKey> _blockers;
        private readonly Func<Action, Task> _runOnDispatcher;
        private readonly Func<LantavoProcessSynchronizer<TKey>, Task> _startingTask;
        private readonly Func<LantavoProcessSynchronizer<TKey>, Task> _completingTask;
        private bool _paused;
        private bool _running;
        private bool _started;
        private bool _completed;
        private int _nextStep = 1;

        protected LantavoProcessSynchronizer(bool paused, IEnumerable<TKey> blockers, Func<Action, Task> runOnDispatcher,
            Func<LantavoProcessSynchronizer<TKey>, Task> startingTask, Func<LantavoProcessSynchronizer<TKey>, Task> completingTask)
        {
            _paused = paused;
            _blockers = new HashSet<TKey>(blockers ?? Enumerable.Empty<TKey>());
            _runOnDispatcher = runOnDispatcher;
            _startingTask = startingTask;
            _completingTask = completingTask;
        }

        public Exception ProcessException { get; private set; }

        public int ProcessExceptionOrderNumber { get; private set; }

        /// <summary>
        /// False for a number that was added or has run already, or after the final step.
        /// </summary>
        public bool AddSubProcess(bool isFinal, int orderNumber, Action action)
        {
            lock (_sync)
            {
                if (_completed || orderNumber < _nextStep || _steps.ContainsKey(orderNumber))
                {
                    return false;
                }
                _steps[orderNumber] = Tuple.Create(isFinal, action);
            }
            RunAsync();
            return true;
        }

        public bool TrySetProcessPaused(bool paused)
        {
            lock (_sync)
            {
                if (_completed)
                {
                    return false;
                }
                _paused = paused;
            }
            RunAsync();
            return true;
        }

        /// <summary>
        /// The process no longer waits for key; with runNow its next steps start.
        /// </summary>
        public bool RemoveBlocker(TKey key, bool runNow)
        {
            bool removed;
            lock (_sync)
            {
                removed = _blockers.Remove(key);
            }
            if (runNow)
            {
                RunAsync();
            }
            return removed;
        }

        private async void RunAsync()
        {
            lock (_sync)
            {
                if (_running || _paused || _completed || _blockers.Count > 0)
                {
                    return;
                }
                _running = true;
            }
            try
            {
                if (!_started)
                {
                    _started = true;
                    if (_startingTask != null)
                    {
                        await _startingTask(this);
                    }
                }
                while (true)
                {
                    Tuple<bool, Action> step;
                    int number;
                    lock (_sync)
                    {
                        if (_paused || !_steps.TryGetValue(_nextStep, out step))
                        {
                            _running = false;
                            return;
                        }
                        number = _nextStep;
                        _steps.Remove(_nextStep++);
                    }
                    try
                    {
                        await _runOnDispatcher(step.Item2);
                    }
                    catch (Exception ex)
                    {
                        if (ProcessException == null)
                        {
                            ProcessException = ex;
                            ProcessExceptionOrderNumber = number;
                        }
                    }
                    if (step.Item1)
                    {
                        lock (_sync)
                        {
                            _completed = true;
                            _running = false;
                        }
                        if (_completingTask != null)
                        {
                            await _completingTask(this);
                        }
                        return;
                    }
                }
            }
            catch (Exception ex)
            {
                ex.TraceException();
                lock (_sync)
                {
                    _running = false;
                }
            }
        }
    }
}
