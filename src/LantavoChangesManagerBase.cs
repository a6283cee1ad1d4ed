using System;
using System.Linq;
using De.Lantavo.Common;

namespace De.Lantavo.Client.Common
{
    /// <summary>
    ///   This is the implemented abstract base class for working off a set of changes
    /// </summary>
    /// <typeparam name="T"> A changes identifier </typeparam>
    public abstract class LantavoChangesManagerBase<T> : ILantavoChangesManagerBase<T>
    {
        /// <summary>
        ///   The changes dictionary type-variable
        /// </summary>
        private readonly System.Collections.Concurrent.ConcurrentDictionary<T, LantavoTaskExecutionHelper> _changesDictionary;

        /// <summary>
        ///   The validationmethod to decide if a change is registrable
        /// </summary>
        private readonly Func<T, bool> _isRegistrable;

        /// <summary>
        ///   The validationmethod to decide if a change equals
        /// </summary>
        private readonly Func<T, T, bool> _isIncludedIn;

        /// <summary>
        ///   Initializes a new instance of the <see cref="LantavoChangesManagerBase&lt;T&gt;" /> class. 
        /// </summary>
        protected LantavoChangesManagerBase(Func<T, bool> isRegistrable, Func<T, T, bool> isIncludedIn)
        {
            // Both delegates are required up front so that Register and DoWork never have to check
            // them for null.
            if (isRegistrable == null)
                throw new ArgumentNullException(LantavoNewToolsPortable.GetMemberName(() => isRegistrable));

            if (isIncludedIn == null)
                throw new ArgumentNullException(LantavoNewToolsPortable.GetMemberName(() => isIncludedIn));

            _isRegistrable = isRegistrable;
            _isIncludedIn = isIncludedIn;
            _changesDictionary = new System.Collections.Concurrent.ConcurrentDictionary<T, LantavoTaskExecutionHelper>();
        }


        #region ILantavoChangesManagerBase Members

        /// <summary>
        ///   Registers a changed <paramref name="change" /> which will cause <paramref name="executionHelper" /> to do work.
        /// </summary>
        /// <param name="change"> The the component which has changed </param>
        /// <exception cref="System.ArgumentException"> If the <paramref name="change" /> is not registrable. </exception>
        /// <exception cref="System.InvalidOperationException"> If the <paramref name="change" /> is already registered. </exception>
        public void Register(T change, LantavoTaskExecutionHelper executionHelper)
        {
            if (change == null)
                throw new ArgumentNullException(LantavoNewToolsPortable.GetMemberName(() => change));

            if (!_isRegistrable(change))
                throw new ArgumentException(LantavoNewToolsPortable.ExceptionFormat("The change '{0}' is not allowed to be registered.", change), LantavoNewToolsPortable.GetMemberName(() => change));

            // GetOrAdd hands back the helper already stored under this change, so a different
            // stored helper means a duplicate. Registering the same helper instance again for the
            // same change passes without an exception. A null helper is accepted and is skipped
            // later by DoWork.
            if (_changesDictionary.GetOrAdd(change, executionHelper) != executionHelper)
            {
                LantavoTracer.TraceError("'{0}' already registered.", change);
                throw new InvalidOperationException(LantavoNewToolsPortable.ExceptionFormat("The change '{0}' is already registered.", change));
            }
        }

        /// <summary>
        ///   Unregisters <paramref name="change" /> from registered changes for working off.
        /// </summary>
        /// <param name="change"> The change identifier. </param>
        public bool Unregister(T change)
        {
            try
            {
                LantavoTaskExecutionHelper removedHelper;
                // The result is true whenever the change is absent afterwards, including when it
                // was never registered. It is false only if the key is still present after a
                // failed removal.
                return (_changesDictionary.TryRemove(change, out removedHelper) || !_changesDictionary.ContainsKey(change));
            }
            catch (ArgumentNullException)
            {
                // ConcurrentDictionary rejects a null key with ArgumentNullException. A null
                // change can never be registered, so it counts as already unregistered.
                return true;
            }
        }

        /// <summary>
        ///   Does all the work for the registered changes.
        /// </summary>
        public void DoWork(T changes)
        {
            // Enumerating a ConcurrentDictionary does not lock it and does not throw on concurrent
            // changes. Registrations made during the loop may or may not be seen, and the order of
            // the helpers is unspecified.
            foreach (var registration in _changesDictionary)
            {
                // The incoming changes go first and the registered key second. Each matching
                // helper is started in turn.
                if (registration.Value != null && _isIncludedIn(changes, registration.Key))
                    registration.Value.RunAsync().WaitNot(registration.Value.Name);
            }
        }

        #endregion
    }
}
