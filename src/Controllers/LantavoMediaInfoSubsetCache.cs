using De.Lantavo.Common;
using De.Lantavo.Common.Model;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace De.Lantavo.Client.Common.Controllers
{
    /// <summary>
    /// A simple cache for LantavoMediaInfoSubset objects.
    /// </summary>
    public class LantavoMediaInfoSubsetCache : ILantavoCache<long, LantavoMediaInfoSubset>
    {
        /// <summary>
        /// The dictionary is plain, not concurrent, so callers must not call Store
        /// and the Take methods at the same time.
        /// </summary>
        private IDictionary<long, ObservableCollection<LantavoMediaInfoSubset>> _mediaInfoSubsetsPerPrinterId;

        /// <summary>
        /// Constructor of class LantavoMediaInfoSubsetCache.
        /// </summary>
        public LantavoMediaInfoSubsetCache()
            : base()
        {
            _mediaInfoSubsetsPerPrinterId = new Dictionary<long, ObservableCollection<LantavoMediaInfoSubset>>();
        }

        /// <summary>
        /// Adds/updates a given list of <see cref="LantavoMediaInfoSubset"/> objects by key into cache.
        /// </summary>
        /// <param name="key">printer identifier</param>
        /// <param name="items">media subset information by key</param>
        public void Store(long key, IEnumerable<LantavoMediaInfoSubset> items)
        {
            if (items == null)
            {
                throw new ArgumentNullException(
                    LantavoNewToolsPortable.GetMemberName(() => items));
            }

            // An existing collection is cleared and refilled rather than replaced, so anyone bound
            // to it sees the update. It raises one Reset event followed by one Add event per item.
            if (_mediaInfoSubsetsPerPrinterId.ContainsKey(key))
            {
                var currentMediaInfoSubsetsForPrinter = _mediaInfoSubsetsPerPrinterId[key];
                // The items are read before the clear, as they may come from this collection.
                var newItems = items.ToList();

                // remove all items
                currentMediaInfoSubsetsForPrinter.Clear();

                // add new items
                foreach (var item in newItems)
                {
                    currentMediaInfoSubsetsForPrinter.Add(item);
                }
            }
            else
            {
                // The collection is created from items, which copies them, so later changes to the
                // caller's sequence do not affect it.
                _mediaInfoSubsetsPerPrinterId[key] = new ObservableCollection<LantavoMediaInfoSubset>(items);
            }
        }

        /// <summary>
        /// Removes LantavoMediaInfoSubset objects from the cache by key.
        /// </summary>
        /// <param name="key">Key associated with one or more objects.</param>
        public bool Remove(long key)
        {
            // Removing a key detaches its collection. Holders of the old instance get no further
            // updates.
            return _mediaInfoSubsetsPerPrinterId.Remove(key);
        }

        /// <summary>
        /// Retrieves the first item from the cache which is associated with the specified key and matches
        /// the specified predicate.
        /// </summary>
        /// <param name="key">Key associated with one or more objects.</param>
        /// <param name="selectorPredicate">Predicate determining the object to retrieve.</param>
        public LantavoMediaInfoSubset Take(long key, Func<LantavoMediaInfoSubset, bool> selectorPredicate)
        {
            LantavoMediaInfoSubset result = null;

            // An unknown key gives null instead of an exception, unlike TakeMany.
            if (_mediaInfoSubsetsPerPrinterId.ContainsKey(key))
            {
                // Determines the first element that matches predicate, or default(LantavoMediaInfoSubset) if none is found.
                result = _mediaInfoSubsetsPerPrinterId[key].FirstOrDefault(selectorPredicate);
            }

            return result;
        }

        /// <summary>
        /// Retrieves all items from the cache which are associated with the specified key.
        /// </summary>
        /// <param name="key">Key associated with one or more objects.</param>
        public ObservableCollection<LantavoMediaInfoSubset> TakeMany(long key)
        {
            // This throws KeyNotFoundException for an unknown key. It returns the live cached
            // instance, so the caller can change the cache through it.
            return _mediaInfoSubsetsPerPrinterId[key];
        }

        /// <summary>
        /// Copies all items from the cache which are associated with the specified key
        /// into the target collection, replacing its content.
        /// </summary>
        /// <param name="key">Key associated with one or more objects.</param>
        /// <param name="targetCollection">Target collection to add the items to.</param>
        public void TakeManyAndCopyTo(long key, IList<LantavoMediaInfoSubset> targetCollection)
        {
            // A null target does nothing, even when the key is unknown. Otherwise the target is
            // cleared before the lookup, so an unknown key leaves it empty and then throws.
            if (targetCollection != null)
            {
                targetCollection.Clear();
                foreach (var mediaInfoSubset in _mediaInfoSubsetsPerPrinterId[key])
                {
                    targetCollection.Add(mediaInfoSubset);
                }
            }
        }
    }
}
