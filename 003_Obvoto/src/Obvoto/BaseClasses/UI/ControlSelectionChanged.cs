/*
 * Two callbacks that pass the ISelectableUserControl involved, one for a click and one with its
 * new selected flag.
 */
namespace Obvoto.BaseClasses.UI
{
	public delegate void ControlClicked(ISelectableUserControl sender);
	public delegate void ControlSelectionChanged(ISelectableUserControl sender, bool selected);
}
