using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

// ReSharper disable InconsistentNaming
// ReSharper disable LocalizableElement
// ReSharper disable PartialTypeWithSinglePart

namespace Obvoto.BaseClasses.UIHelper
{
	/// <summary> A 'auto' complete box helper. </summary>
	public static class AutoCompleteBoxHelper
{
	/// <summary>
	/// Force the drop down of the auto complete box to close when location of the window changes.
	/// This fixes the ghosting issue that the auto complete box drop down have
	/// </summary>
	/// <param name="window">The parent window of the auto complete box.</param>
	public static void ForceDropDownCloseWhenLocationChange(Window window)
	{
		// The box list is taken once here, so boxes added to the window later are not closed by
		// these handlers.
		var autoCompleteBoxes = UIHelper.FindLogicalChildren<AutoCompleteBox>(window).ToList();

		// Moving or resizing the window closes every drop down found above.
		window.LocationChanged += (a, b) => CloseDropDowns(autoCompleteBoxes);
		window.SizeChanged += (a, b) => CloseDropDowns(autoCompleteBoxes);
	}

	private static void CloseDropDowns(IEnumerable<AutoCompleteBox> autoCompleteBoxes)
	{
		foreach (var autoCompleteBox in autoCompleteBoxes)
		{
			autoCompleteBox.IsDropDownOpen = false;
		}
	}

	/// <summary>
	/// Force the drop down of the auto complete box to close when location of the window changes.
	/// This fixes the ghosting issue that the auto complete box drop down have
	/// </summary>
	/// <param name="autoCompleteBox">The AutoCompleterBox.</param>
	public static void ForceDropDownCloseWhenLocationChange(AutoCompleteBox autoCompleteBox)
	{
		// Waits for Loaded because the parent window is only reachable once the box is in the
		// logical tree.
		autoCompleteBox.Loaded += (a, b) =>
		                          {
			                          var window = UIHelper.GetParentWindow(autoCompleteBox);
			                          if (window == null)
				                          return;

			                          // Each Loaded event adds a pair of handlers to the window,
			                          // and they are removed again when the box is unloaded.
			                          System.EventHandler onLocationChanged = (d, e) => autoCompleteBox.IsDropDownOpen = false;
			                          SizeChangedEventHandler onSizeChanged = (g, i) => autoCompleteBox.IsDropDownOpen = false;
			                          window.LocationChanged += onLocationChanged;
			                          window.SizeChanged += onSizeChanged;

			                          RoutedEventHandler onUnloaded = null;
			                          onUnloaded = (j, k) =>
			                                       {
				                                       window.LocationChanged -= onLocationChanged;
				                                       window.SizeChanged -= onSizeChanged;
				                                       autoCompleteBox.Unloaded -= onUnloaded;
			                                       };
			                          autoCompleteBox.Unloaded += onUnloaded;
		                          };
	}
}
}
