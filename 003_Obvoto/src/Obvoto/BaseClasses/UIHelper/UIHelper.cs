using System.Collections.Generic;
using System.Windows;

// ReSharper disable InconsistentNaming
// ReSharper disable LocalizableElement
// ReSharper disable ReturnTypeCanBeEnumerable.Local
namespace Obvoto.BaseClasses.UIHelper
{
	/// <summary> An ui helper. </summary>
	public static class UIHelper
{
	/// <summary> Gets parent window. </summary>
	/// <param name="frameWorkElement"> The frame work element. </param>
	/// <returns> The parent window. </returns>
	public static Window GetParentWindow(FrameworkElement frameWorkElement)
	{
		// Walks up logical parents only, so an element whose chain never reaches a Window does not
		// return a Window.
		while (frameWorkElement != null)
		{
			if (frameWorkElement is Window window)
			{
				return window;
			}

			frameWorkElement = (FrameworkElement) frameWorkElement.Parent;
		}

		return null;
	}

	/// <summary> Find logical children in this collection. </summary>
	/// <typeparam name="T"> . </typeparam>
	/// <param name="parent"> . </param>
	/// <returns> An enumerator that allows foreach to be used to process the logical children in this collection. </returns>
	public static IEnumerable<T> FindLogicalChildren<T>(DependencyObject parent) where T : DependencyObject
	{
		// A null parent yields an empty sequence.
		if (parent != null)
		{
			foreach (var logicalChild in LogicalTreeHelper.GetChildren(parent))
			{
				if (logicalChild is DependencyObject dependency)
				{
					// Depth first: a match is yielded before its own descendants, and the search
					// goes on below matches too, so nested matches are included.
					if (dependency is T nestedChild)
					{
						yield return nestedChild;
					}

					foreach (var descendantChild in FindLogicalChildren<T>(dependency))
					{
						yield return descendantChild;
					}
				}
			}
		}
	}
}
}
