namespace Obvoto.BaseClasses.WPF.Controls
{
	/// <summary>
	/// The slider of the program's windows: an AdvancedSlider, whose thumb follows a press that
	/// enters it.
	/// </summary>
	public class EGC_Slider : global::BaseClasses.UI.AdvancedSlider
	{
	}
}
