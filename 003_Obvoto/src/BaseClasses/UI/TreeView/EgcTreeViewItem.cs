/*
 * Base class for tree nodes that carry a selection flag and expose their children.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using BaseClasses.TreeHelper;
using Obvoto.BaseClasses.WPF;

namespace BaseClasses.UI.TreeView
{
    public abstract class EgcTreeViewItem : NotifiableData, ITreeNode
    {
        private bool _isSelected;

        public bool IsSelected
        {
            get
            {
                return _isSelected;
            }
            set
            {
                // The early return keeps SelectedItemChanged to real changes only.
                if (value == _isSelected)
                {
                    return;
                }

                SetProperty(ref _isSelected, value);
                OnIsSelectedChanged();
            }
        }

        /// <summary>
        /// The selection helper subscribes to this on every node so that it learns of any selection
        /// change.
        /// </summary>
        internal event Action? SelectedItemChanged;
        protected void OnIsSelectedChanged() => SelectedItemChanged?.Invoke();

        public abstract IEnumerable<ITreeNode> Children { get; }
    }
}
