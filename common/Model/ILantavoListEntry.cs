using System.Collections.Generic;

namespace De.Lantavo.Common.Model
{
    /// <summary>
    /// An entry of one of the server's lists (presets, notifications, ...).
    /// </summary>
    public interface ILantavoListEntry
    {
        int Id { get; }

        string DisplayName { get; }

        int Order { get; }

        bool IsVisible { get; }

        bool IsActive { get; }

        /// <summary>
        /// A private entry is shown only to the user it belongs to.
        /// </summary>
        bool IsPrivate { get; }

        int UserId { get; }

        /// <summary>
        /// Copies the content of other, of this or another entry type, into this entry. Without
        /// force only what differs is copied. Returns whether this entry changed.
        /// </summary>
        bool CopyContentFrom(ILantavoListEntry other, bool force);
    }

    /// <summary>
    /// Base of the list entries, with the comparers the lists use.
    /// </summary>
    public abstract class LantavoListEntry : LantavoModelBase, ILantavoListEntry
    {
        /// <summary>
        /// Entries are the same entry when their ids are equal.
        /// </summary>
        public static IEqualityComparer<ILantavoListEntry> IdComparer { get; } = LantavoTransformationComparer.Create<ILantavoListEntry, int>(x => x.Id);

        /// <summary>
        /// Sorts by Order, then by DisplayName.
        /// </summary>
        public static IComparer<ILantavoListEntry> SortComparer { get; } = Comparer<ILantavoListEntry>.Create((x, y) =>
        {
            var order = x.Order.CompareTo(y.Order);
            return order != 0 ? order : string.CompareOrdinal(x.DisplayName, y.DisplayName);
        });

        public int Id { get; set; }

        public string DisplayName { get; set; }

        public string LocalizationKey { get; set; }

        public int Order { get; set; }

        public LantavoTagType TagType { get; set; }

        public bool IsVisible { get; set; } = true;

        public bool IsActive { get; set; } = true;

        public bool IsPrivate { get; set; }

        public int UserId { get; set; }

        public bool CopyContentFrom(ILantavoListEntry other, bool force)
        {
            return CopyMembersFrom(other) || (force && other != null);
        }
    }
}
