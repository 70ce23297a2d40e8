/*
 * Keeps single selection across a forest of tree nodes. Roots live in an observable list. When
 * roots are added or replaced, every node under them is wired to raise the helper's
 * SelectedItemChanged, and removed subtrees are unwired. Selection queries walk each root
 * breadth-first in list order, under a separate lock.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;
using System.Runtime.CompilerServices;
using BaseClasses.TreeHelper;
using Obvoto.BaseClasses.WPF;

namespace BaseClasses.UI.TreeView
{
    public class SelectableTreeViewHelper<T> where T : EgcTreeViewItem
    {
        private readonly object _sel = new object();
        private readonly ThreadSafeListWrapper<T> _itemSource = new ThreadSafeListWrapper<T>(new ObservableCollection<T>());
        public ThreadSafeListWrapper<T> ItemsSource => _itemSource;

        public SelectableTreeViewHelper()
        {
            ((ObservableCollection<T>) ItemsSource.GetInternalList()).CollectionChanged += OnItemSourceChanged;
        }

        public T? GetSelectedItem()
        {
            lock (_sel)
            {
                // Returns the first selected node: roots in list order, breadth-first within each
                // root.
                return GetAllItemsRecursively().FirstOrDefault(node => node.IsSelected);
            }
        }

        public bool SetSelectedItem(T? value)
        {
            lock (_sel)
            {
                bool selectedIsSet = false;
                foreach (T node in GetAllItemsRecursively())
                {
                    if (selectedIsSet)
                    {
                        node.IsSelected = false;
                    }
                    else
                    {
                        // Until a match is found, each node is set to whether it equals value.
                        // After the match, the remaining nodes are cleared. Example: nodes A, B, C
                        // with value B gives false, true, false, and the method returns true. A
                        // null value clears every node and returns false.
                        selectedIsSet = node.IsSelected = node.Equals(value);
                    }
                }
                return selectedIsSet;
            }
        }

        public event Action? SelectedItemChanged;
        private void OnSelectedItemChanged() => SelectedItemChanged?.Invoke();

        private void OnItemSourceChanged(object? sender, NotifyCollectionChangedEventArgs e)
        {
            lock (_sel)
            {
                // Runs inside the list wrapper's lock, because ObservableCollection raises this
                // event during the change. Reading ItemsSource below takes that lock again on the
                // same thread, and the lock lets the same thread back in.
                if ((e.Action == NotifyCollectionChangedAction.Remove || e.Action == NotifyCollectionChangedAction.Replace) && e.OldItems != null)
                {
                    foreach (T oldItem in e.OldItems)
                    {
                        foreach (T recursiveOldItem in TreeNodeHelper<T>.GetAllNodesBreadthFirst(oldItem))
                        {
                            recursiveOldItem.SelectedItemChanged -= OnSelectedItemChanged;
                        }
                    }
                }
                if (new[] {NotifyCollectionChangedAction.Add, NotifyCollectionChangedAction.Replace}.Contains(e.Action))
                {
                    // ObservableCollection reports a single item per Add or Replace, so the item
                    // at NewStartingIndex is the new one.
                    T newItem = ItemsSource[e.NewStartingIndex];
                    // Cleared before the handlers are attached, so this reset does not raise the
                    // helper's event.
                    newItem.IsSelected = false;
                    foreach (T recursiveNewItem in TreeNodeHelper<T>.GetAllNodesBreadthFirst(newItem))
                    {
                        // Removing first keeps a node that is already wired from getting the
                        // handler twice.
                        recursiveNewItem.SelectedItemChanged -= OnSelectedItemChanged;
                        recursiveNewItem.SelectedItemChanged += OnSelectedItemChanged;
                    }
                }
            }
        }

        private IEnumerable<T> GetAllItemsRecursively()
        {
            // Walks a snapshot of the roots, so changes to the list during enumeration do not
            // disturb this walk.
            foreach (T node in _itemSource.ToList())
            {
                foreach (T child in TreeNodeHelper<T>.GetAllNodesBreadthFirst(node))
                {
                    yield return child;
                }
            }
        }
    }
}
