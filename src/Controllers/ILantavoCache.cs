using System;
using System.Collections.Generic;
using System.Linq.Expressions;
using System.Collections.ObjectModel;

namespace De.Lantavo.Client.Common.Controllers
{
    /// <summary>
    /// Caches collections of items by request key.
    /// </summary>
    public interface ILantavoCache<TKeyType, TValueType>
    where TValueType : class
    {
        /// <summary>
        /// Stores the collection as return value for a certain request.
        /// </summary>
        void Store(TKeyType key, IEnumerable<TValueType> items);

        /// <summary>
        /// Removes all cache entries for the specified key.
        /// </summary>
        bool Remove(TKeyType key);

        /// <summary>
        /// Gets the cached instance that matches the given predicate.
        /// </summary>
        TValueType Take(TKeyType key, Func<TValueType, bool> selectorPredicate);

        /// <summary>
        /// Returns all cached items for the key as an observable collection.
        /// </summary>
        ObservableCollection<TValueType> TakeMany(TKeyType key);

        /// <summary>
        /// Copies the cached items for the key into a list supplied by the caller.
        /// </summary>
        void TakeManyAndCopyTo(TKeyType key, IList<TValueType> targetCollection);
    }
}
