/*
 * Checks that SelectableTreeViewHelper keeps one selected node across every root and depth.
 * Selecting a nested leaf and then a second root moves the selection and clears the leaf's
 * IsSelected. A node that is not in ItemsSource makes SetSelectedItem return false and leaves
 * nothing selected.
 */
using System.Collections.Generic;
using BaseClasses.TreeHelper;
using BaseClasses.UI.TreeView;
using Xunit;

namespace BaseClasses.Tests
{
	public class ControlsTreeSelectionTests
	{
		private class Node : EgcTreeViewItem
		{
			public readonly List<Node> Kids = new List<Node>();
			/// <summary>
			/// Exposes the Kids list as Children so the helper can walk down from each root it was
			/// given.
			/// </summary>
			public override IEnumerable<ITreeNode> Children => Kids;
		}

		[Fact]
		public void SelectableTreeViewHelper_KeepsOneSelectedNodeAcrossAllRootsAndLevels()
		{
			SelectableTreeViewHelper<Node> helper = new SelectableTreeViewHelper<Node>();
			Node leaf = new Node();
			Node first = new Node { Kids = { new Node { Kids = { leaf } }, new Node() } };
			Node second = new Node();
			helper.ItemsSource.Add(first);
			helper.ItemsSource.Add(second);
			int changes = 0;
			helper.SelectedItemChanged += () => changes++;

			Assert.True(helper.SetSelectedItem(leaf));
			Assert.Same(leaf, helper.GetSelectedItem());
			Assert.Equal(1, changes);

			Assert.True(helper.SetSelectedItem(second));
			Assert.False(leaf.IsSelected);
			Assert.Same(second, helper.GetSelectedItem());

			// A node from outside the tree selects nothing and clears the selection.
			Assert.False(helper.SetSelectedItem(new Node()));
			Assert.Null(helper.GetSelectedItem());
		}
	}
}
