using System.Windows.Forms;

namespace Obvoto.BaseClasses.UI
{
	/// <summary>
	/// The rich text box of the library's text controls (AdvancedTextBox in rich text mode, and
	/// TokenField); it behaves as the framework's RichTextBox.
	/// </summary>
	public class AdvancedRichTextBox : RichTextBox
	{
	}
}
