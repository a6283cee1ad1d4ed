/*
 * Mirrors an observable source collection into an observable collection of wrappers, keeping both
 * membership and order the same. Assigning SourceItems moves the change subscription from the old
 * collection to the new one and synchronizes at once. Each later change event runs a full pass and
 * ignores the event's details. A null source counts as empty, so every wrapper is dropped and
 * cleaned. A pass first drops wrappers whose source is gone, then inserts or moves wrappers so
 * Items follows the source order.
 */
using System;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;

namespace De.Lantavo.Client.Common.ViewModel
{
    /// <summary>
    /// Keeps Items in step with SourceItems: each source item has one wrapper, made by wrap;
    /// unwrap gives a wrapper's source item, and clean runs for each wrapper that is dropped.
    /// </summary>
    public class LantavoSynchronizedCollectionHolder<TSource, TTarget>
    {
        private readonly Func<TSource, TTarget> _wrap;
        private readonly Func<TTarget, TSource> _unwrap;
        private readonly Action<TSource, TTarget> _clean;
        private ObservableCollection<TSource> _sourceItems;

        public LantavoSynchronizedCollectionHolder(Func<TSource, TTarget> wrap, Func<TTarget, TSource> unwrap, Action<TSource, TTarget> clean)
        {
            _wrap = wrap;
            _unwrap = unwrap;
            _clean = clean;
        }

        public ObservableCollection<TTarget> Items { get; } = new ObservableCollection<TTarget>();

        public ObservableCollection<TSource> SourceItems
        {
            get
            {
                return _sourceItems;
            }
            set
            {
                if (_sourceItems != null)
                {
                    _sourceItems.CollectionChanged -= SourceItems_CollectionChanged;
                }
                _sourceItems = value;
                if (_sourceItems != null)
                {
                    _sourceItems.CollectionChanged += SourceItems_CollectionChanged;
                }
                Synchronize();
            }
        }

        private void SourceItems_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            Synchronize();
        }

        private void Synchronize()
        {
            var sources = _sourceItems?.ToList() ?? new System.Collections.Generic.List<TSource>();
            // Removal runs first, so the ordering loop below sees only wrappers of current
            // sources; _clean is called after the wrapper is already out of Items.
            foreach (var dropped in Items.Where(x => !sources.Contains(_unwrap(x))).ToList())
            {
                Items.Remove(dropped);
                _clean(_unwrap(dropped), dropped);
            }
            for (var index = 0; index < sources.Count; index++)
            {
                // Wrappers are matched by equality of their unwrapped source. For example, with
                // Items [wb, wa] and sources [a, b], index 0 finds wa at 1 and moves it to 0,
                // giving [wa, wb], and index 1 then already matches.
                var existing = Items.FirstOrDefault(x => Equals(_unwrap(x), sources[index]));
                if (existing == null)
                {
                    Items.Insert(index, _wrap(sources[index]));
                }
                else if (Items.IndexOf(existing) != index)
                {
                    Items.Move(Items.IndexOf(existing), index);
                }
            }
        }
    }
}
