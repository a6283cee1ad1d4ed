using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Linq.Expressions;

namespace De.Lantavo.Common
{
    /// <summary>
    /// Small helpers shared by client and server: member names, formatting, arrays and events.
    /// </summary>
    public static class LantavoNewToolsPortable
    {
        public static string GetMemberName<T>(Expression<Func<T>> expression)
        {
            return GetMemberName(expression.Body);
        }

        public static string GetMemberName<TObject, TProperty>(Expression<Func<TObject, TProperty>> expression)
        {
            return GetMemberName(expression.Body);
        }

        private static string GetMemberName(Expression body)
        {
            if (body is UnaryExpression unary)
            {
                body = unary.Operand;
            }
            if (body is MemberExpression member)
            {
                return member.Member.Name;
            }
            if (body is MethodCallExpression call)
            {
                return call.Method.Name;
            }
            throw new ArgumentException("The expression does not name a member: " + body);
        }

        /// <summary>
        /// The name of the object's type, or "null".
        /// </summary>
        public static string GetTypeName(object instance)
        {
            return instance == null ? "null" : instance.GetType().Name;
        }

        public static string ExceptionFormat(this string format, params object[] args)
        {
            return InvariantGuardedFormat(format, args);
        }

        public static string InvariantFormat(string format, params object[] args)
        {
            return string.Format(CultureInfo.InvariantCulture, format, args);
        }

        /// <summary>
        /// Like InvariantFormat, but a null format or one that does not fit its arguments gives
        /// the format itself instead of an exception.
        /// </summary>
        public static string InvariantGuardedFormat(string format, params object[] args)
        {
            if (format == null || args == null || args.Length == 0)
            {
                return format;
            }
            try
            {
                return InvariantFormat(format, args);
            }
            catch (FormatException)
            {
                return format + " [" + string.Join(", ", args) + "]";
            }
        }

        public static string MessageAndType(this Exception exception)
        {
            return exception == null ? "null" : exception.Message + " [" + exception.GetType().FullName + "]";
        }

        public static bool ArraysEqual<T>(this T[] first, T[] second)
        {
            if (ReferenceEquals(first, second))
            {
                return true;
            }
            if (first == null || second == null)
            {
                return false;
            }
            return first.SequenceEqual(second);
        }

        public static T[] ArrayCopy<T>(T[] source)
        {
            return source == null ? null : (T[])source.Clone();
        }

        public static string ByteArrayToHexString(this byte[] bytes, string separator)
        {
            return bytes == null ? null : string.Join(separator, bytes.Select(x => x.ToString("X2", CultureInfo.InvariantCulture)));
        }

        /// <summary>
        /// True for the server types of the local offline server.
        /// </summary>
        public static bool IsOffline(LantavoServerType serverType)
        {
            return serverType == LantavoServerType.Full || serverType == LantavoServerType.Scan;
        }

        public static void Raise(this PropertyChangedEventHandler handler, object sender, PropertyChangedEventArgs e)
        {
            handler?.Invoke(sender, e);
        }

        public static void Raise<TEventArgs>(this EventHandler<TEventArgs> handler, object sender, TEventArgs e)
        {
            handler?.Invoke(sender, e);
        }

        /// <summary>
        /// Makes target hold the items of source in source's order: items that are not in source
        /// go, new ones are added and the items kept are updated from their source item. Returns
        /// whether target or one of its items changed.
        /// </summary>
        public static bool UpdateFrom<T>(this ObservableCollection<T> target, IEnumerable<T> source, IEqualityComparer<T> comparer, Func<T, T, bool> update,
            Action<T> added = null, Action<T> removed = null)
        {
            var items = source.ToList();
            var changed = false;
            foreach (var item in target.Where(x => !items.Contains(x, comparer)).ToList())
            {
                target.Remove(item);
                removed?.Invoke(item);
                changed = true;
            }
            for (var index = 0; index < items.Count; index++)
            {
                var item = items[index];
                var existingIndex = IndexOf(target, item, comparer);
                if (existingIndex < 0)
                {
                    target.Insert(index, item);
                    added?.Invoke(item);
                    changed = true;
                    continue;
                }
                if (existingIndex != index)
                {
                    target.Move(existingIndex, index);
                    changed = true;
                }
                if (update != null)
                {
                    changed |= update(target[index], item);
                }
            }
            return changed;
        }

        /// <summary>
        /// As UpdateFrom with an update that does not tell whether it changed anything.
        /// </summary>
        public static bool UpdateFrom<T>(this ObservableCollection<T> target, IEnumerable<T> source, IEqualityComparer<T> comparer, Action<T, T> update,
            Action<T> added = null, Action<T> removed = null)
        {
            return UpdateFrom(target, source, comparer, (x, y) =>
            {
                update(x, y);
                return false;
            }, added, removed);
        }

        /// <summary>
        /// Makes target hold the items of source, keeping the items it has.
        /// </summary>
        public static bool UpdateCollectionFrom<T>(this ObservableCollection<T> target, IEnumerable<T> source, IEqualityComparer<T> comparer)
        {
            return UpdateFrom(target, source, comparer, (Func<T, T, bool>)null);
        }

        /// <summary>
        /// Sorts the collection in place, stable, by moving its items.
        /// </summary>
        public static void ReorderCollection<T>(this ObservableCollection<T> collection, IComparer<T> comparer)
        {
            var sorted = collection.OrderBy(x => x, comparer).ToList();
            for (var index = 0; index < sorted.Count; index++)
            {
                var current = collection.IndexOf(sorted[index]);
                if (current != index)
                {
                    collection.Move(current, index);
                }
            }
        }

        /// <summary>
        /// The first item that fits the predicate, or the default when none does; each further
        /// item that fits is handed to onDuplicate.
        /// </summary>
        public static T SingleOrFirstOrDefault<T>(this IEnumerable<T> source, Func<T, bool> predicate, Action<T> onDuplicate)
        {
            var fitting = source.Where(predicate).ToList();
            foreach (var duplicate in fitting.Skip(1))
            {
                onDuplicate(duplicate);
            }
            return fitting.FirstOrDefault();
        }

        /// <summary>
        /// Whether value has any of the flags.
        /// </summary>
        public static bool HasAny<T>(this T value, T flags) where T : struct, Enum
        {
            return (Convert.ToInt64(value) & Convert.ToInt64(flags)) != 0;
        }

        /// <summary>
        /// The text on one line: its line breaks become spaces.
        /// </summary>
        public static string FlatLine(this string text)
        {
            return text?.Replace("\r\n", " ").Replace('\n', ' ').Replace('\r', ' ').Trim();
        }

        /// <summary>
        /// The keys whose values fit the predicate.
        /// </summary>
        public static IEnumerable<TKey> GetKeys<TKey, TValue>(this IDictionary<TKey, TValue> dictionary, Func<TValue, bool> predicate)
        {
            return dictionary.Where(x => predicate(x.Value)).Select(x => x.Key).ToList();
        }

        /// <summary>
        /// "Name=value" of the member, for traces.
        /// </summary>
        public static string GetMemberNameAndValue<T, TProperty>(this T instance, Expression<Func<T, TProperty>> member)
        {
            return GetMemberName(member) + "=" + member.Compile()(instance);
        }

        /// <summary>
        /// Disposes instance if it is disposable.
        /// </summary>
        public static void DisposeIfDisposable(this object instance)
        {
            (instance as IDisposable)?.Dispose();
        }

        /// <summary>
        /// The number of bits set in value.
        /// </summary>
        public static int NumberOfSetBits(this uint value)
        {
            var count = 0;
            for (; value != 0; value &= value - 1)
            {
                count++;
            }
            return count;
        }

        private static int IndexOf<T>(IList<T> list, T item, IEqualityComparer<T> comparer)
        {
            for (var index = 0; index < list.Count; index++)
            {
                if (comparer.Equals(list[index], item))
                {
                    return index;
                }
            }
            return -1;
        }
    }
}
