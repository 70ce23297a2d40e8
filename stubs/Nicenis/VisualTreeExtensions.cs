// Stand-in for Nicenis (see the project file): walking up the visual tree.
using System.Collections.Generic;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Media3D;

namespace Nicenis.Windows
{
    public static class VisualTreeExtensions
    {
        /// <summary>
        /// The visual parent, its parent and so on up to the root (a Window, or the root of a
        /// Popup). An element outside the visual tree (a ContentElement) goes on through its
        /// logical parent.
        /// </summary>
        public static IEnumerable<DependencyObject> VisualAncestors(this DependencyObject element)
        {
            var current = Parent(element);
            while (current != null)
            {
                yield return current;
                current = Parent(current);
            }
        }

        private static DependencyObject Parent(DependencyObject element)
        {
            return element is Visual || element is Visual3D
                ? VisualTreeHelper.GetParent(element)
                : LogicalTreeHelper.GetParent(element);
        }
    }
}
