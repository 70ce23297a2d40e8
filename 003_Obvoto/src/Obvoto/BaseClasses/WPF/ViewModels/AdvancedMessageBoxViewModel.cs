/*
 * Holds the state that the message box window binds to. Each settable property goes through
 * SetProperty, so a binding is told only when a new value differs from the old one. By default the
 * OK, No and Cancel buttons are visible, while the more-info button and the do-not-show-again box
 * stay collapsed until a caller shows them.
 */
using System.Windows;
using System.Windows.Media;
using Obvoto.BaseClasses.Localization;

namespace Obvoto.BaseClasses.WPF.ViewModels
{
	/// <summary>What the message box window shows.</summary>
	public class AdvancedMessageBoxViewModel : NotifiableData
	{
		private string caption;
		private string message;
		private string explanation;
		private ImageSource image;
		private string buttonOK;
		private string buttonNo;
		private string buttonCancel;
		private string buttonMoreInfo;
		private Visibility buttonOKVisible = Visibility.Visible;
		private Visibility buttonNoVisible = Visibility.Visible;
		private Visibility buttonCancelVisible = Visibility.Visible;
		/// <summary>
		/// Stays collapsed unless a caller also fills ButtonMoreInfo and MoreInfoURL for it.
		/// </summary>
		private Visibility buttonMoreInfoVisible = Visibility.Collapsed;
		private Visibility doNotShowAgainVisible = Visibility.Collapsed;
		/// <summary>
		/// The key under which the do-not-show-again choice is kept; it is only used while that box
		/// is visible.
		/// </summary>
		private string doNotShowAgainId;
		private string moreInfoURL;
		private bool isRTL;
		private bool topmost;

		public string Caption { get => caption; set => SetProperty(ref caption, value); }
		public string Message { get => message; set => SetProperty(ref message, value); }
		public string Explanation { get => explanation; set => SetProperty(ref explanation, value); }
		public ImageSource Image { get => image; set => SetProperty(ref image, value); }
		public string ButtonOK { get => buttonOK; set => SetProperty(ref buttonOK, value); }
		public string ButtonNo { get => buttonNo; set => SetProperty(ref buttonNo, value); }
		public string ButtonCancel { get => buttonCancel; set => SetProperty(ref buttonCancel, value); }
		public string ButtonMoreInfo { get => buttonMoreInfo; set => SetProperty(ref buttonMoreInfo, value); }
		public Visibility ButtonOKVisible { get => buttonOKVisible; set => SetProperty(ref buttonOKVisible, value); }
		public Visibility ButtonNoVisible { get => buttonNoVisible; set => SetProperty(ref buttonNoVisible, value); }
		public Visibility ButtonCancelVisible { get => buttonCancelVisible; set => SetProperty(ref buttonCancelVisible, value); }
		public Visibility ButtonMoreInfoVisible { get => buttonMoreInfoVisible; set => SetProperty(ref buttonMoreInfoVisible, value); }
		public Visibility DoNotShowAgainVisible { get => doNotShowAgainVisible; set => SetProperty(ref doNotShowAgainVisible, value); }
		/// <summary>
		/// Looked up in Loc on every read and never stored. Because it raises no PropertyChanged, a
		/// binding picks up a language change only when it reads the value again.
		/// </summary>
		public string DoNotShowAgainText => Loc.GetString("AdvancedMessageBox_checkBoxDoNotShowAgain");
		public string DoNotShowAgainId { get => doNotShowAgainId; set => SetProperty(ref doNotShowAgainId, value); }
		public string MoreInfoURL { get => moreInfoURL; set => SetProperty(ref moreInfoURL, value); }
		/// <summary>
		/// Set for right-to-left languages, so the window can mirror its layout.
		/// </summary>
		public bool IsRTL { get => isRTL; set => SetProperty(ref isRTL, value); }
		public bool Topmost { get => topmost; set => SetProperty(ref topmost, value); }
	}
}
