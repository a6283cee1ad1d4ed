using System;
using System.Collections.Generic;

namespace De.Lantavo.Client.Common
{
    /// <summary>
    /// An equality comparer given by a delegate. Every item has the same hash code, so the
    /// delegate alone decides.
    /// </summary>
    public class LantavoDelegateComparer<T> : IEqualityComparer<T>
    {
        private readonly Func<T, T, bool> _equals;

        public LantavoDelegateComparer(Func<T, T, bool> equals)
        {
            _equals = equals;
        }

        public bool Equals(T x, T y)
        {
            return ReferenceEquals(x, y) || (x != null && y != null && _equals(x, y));
        }

        public int GetHashCode(T obj)
        {
            return 0;
        }
    }
}
