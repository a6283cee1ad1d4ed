/*
 * Builds equality comparers that treat two objects as equal when the keys taken from them are
 * equal under the key type's default comparer, so that sets and lookups can match objects by one
 * member, such as an id.
 */
using System;
using System.Collections.Generic;

namespace De.Lantavo.Common
{
    /// <summary>
    /// Equality comparers that compare a key taken from each object.
    /// </summary>
    public static class LantavoTransformationComparer
    {
        public static IEqualityComparer<T> Create<T, TKey>(Func<T, TKey> key)
        {
            return new KeyComparer<T, TKey>(key);
        }

        private sealed class KeyComparer<T, TKey> : IEqualityComparer<T>
        {
            private readonly Func<T, TKey> _key;

            public KeyComparer(Func<T, TKey> key)
            {
                _key = key;
            }

            public bool Equals(T x, T y)
            {
                // Two nulls are equal and a null never equals a non-null, so the key function is
                // never called with null.
                if (x == null || y == null)
                {
                    return x == null && y == null;
                }
                return EqualityComparer<TKey>.Default.Equals(_key(x), _key(y));
            }

            public int GetHashCode(T obj)
            {
                // Null hashes to 0, and equal keys give equal hashes, which keeps GetHashCode
                // consistent with Equals.
                return obj == null ? 0 : EqualityComparer<TKey>.Default.GetHashCode(_key(obj));
            }
        }
    }
}
