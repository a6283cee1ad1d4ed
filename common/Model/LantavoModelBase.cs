using System;
using System.Collections;
using System.ComponentModel;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Runtime.Serialization;

namespace De.Lantavo.Common.Model
{
    /// <summary>
    /// Base of the model classes. Their data members are their public read-write properties; this
    /// class copies and compares them and raises PropertyChanged for each one a copy changes.
    /// </summary>
    public abstract class LantavoModelBase : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged(string propertyName)
        {
            PropertyChanged.Raise(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// Sets field to value and raises PropertyChanged when it changes.
        /// </summary>
        protected void Set<T>(ref T field, T value, [CallerMemberName] string propertyName = null)
        {
            if (!Equals(field, value))
            {
                field = value;
                OnPropertyChanged(propertyName);
            }
        }

        /// <summary>
        /// Copies each data member of source that this object has too, except the named ones.
        /// Returns whether a value changed.
        /// </summary>
        protected bool CopyMembersFrom(object source, params string[] except)
        {
            var changed = false;
            if (source == null || ReferenceEquals(source, this))
            {
                return false;
            }
            foreach (var target in DataMembers(GetType()).Where(p => !except.Contains(p.Name)))
            {
                var from = DataMembers(source.GetType()).FirstOrDefault(p => p.Name == target.Name && target.PropertyType.IsAssignableFrom(p.PropertyType));
                if (from == null)
                {
                    continue;
                }
                var value = from.GetValue(source);
                if (!ValueEquals(target.GetValue(this), value))
                {
                    target.SetValue(this, value);
                    OnPropertyChanged(target.Name);
                    changed = true;
                }
            }
            return changed;
        }

        /// <summary>
        /// Whether the data members of other, except the named ones, equal this object's.
        /// </summary>
        protected bool MembersEqual(object other, params string[] except)
        {
            return other != null && other.GetType() == GetType() &&
                DataMembers(GetType()).Where(p => !except.Contains(p.Name)).All(p => ValueEquals(p.GetValue(this), p.GetValue(other)));
        }

        /// <summary>
        /// Equality of values: simple values by Equals, sequences element by element, other
        /// objects by their data members.
        /// </summary>
        private static bool ValueEquals(object first, object second)
        {
            if (ReferenceEquals(first, second))
            {
                return true;
            }
            if (first == null || second == null || first.GetType() != second.GetType())
            {
                return false;
            }
            var type = first.GetType();
            if (type.IsPrimitive || type.IsEnum || first is string || first is decimal || first is Guid || first is DateTime || first is TimeSpan || first is Version)
            {
                return first.Equals(second);
            }
            if (first is IEnumerable sequence)
            {
                var others = ((IEnumerable)second).Cast<object>().ToList();
                var items = sequence.Cast<object>().ToList();
                return items.Count == others.Count && items.Zip(others, ValueEquals).All(x => x);
            }
            var members = DataMembers(type).ToList();
            return members.Count == 0 ? first.Equals(second) : members.All(p => ValueEquals(p.GetValue(first), p.GetValue(second)));
        }

        protected static PropertyInfo[] DataMembers(Type type)
        {
            return type.GetProperties(BindingFlags.Public | BindingFlags.Instance)
                .Where(p => p.CanRead && p.CanWrite && p.GetSetMethod() != null && p.GetIndexParameters().Length == 0 && p.GetCustomAttribute<IgnoreDataMemberAttribute>() == null)
                .ToArray();
        }
    }
}
