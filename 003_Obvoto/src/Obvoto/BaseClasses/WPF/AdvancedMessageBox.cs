using System.Windows.Forms;
using Obvoto.BaseClasses.WPF;

namespace Obvoto.BaseClasses.UI
{
	/// <summary>
	/// The message box under the name its WinForms-era callers use: shows the AdvancedMessageBoxWPF.
	/// </summary>
	public static class AdvancedMessageBox
	{
		public static DialogResult Show(string caption, string message, string explanation, string buttonOk, MessageBoxIcon icon)
		{
			return AdvancedMessageBoxWPF.Show(caption, message, explanation, buttonOk, icon);
		}
	}
}
