/*
 * Holds the captions, button texts, image and visibility switches of the update window as bindable
 * properties. Each setter passes its backing field and the new value to SetProperty, which it
 * inherits from NotifiableData. The property getters and setters are the only code, with no other
 * logic.
 */
using System.Windows.Media;

namespace Obvoto.BaseClasses.WPF.ViewModels
{
	/// <summary>What the "new version" window shows.</summary>
	public class UpdateViewModel : NotifiableData
	{
		private string caption;
		private string message;
		private string description;
		private ImageSource image;
		private string releaseNotesLabel;
		private string buttonInstallText;
		private string buttonRemindLaterText;
		private string buttonSkipText;
		/// <summary>
		/// The remind-later and skip buttons start visible, while release notes start hidden
		/// because a bool field defaults to false.
		/// </summary>
		private bool showButtonRemindLater = true;
		private bool showButtonSkip = true;
		private bool showReleaseNotes;

		public string Caption { get => caption; set => SetProperty(ref caption, value); }
		public string Message { get => message; set => SetProperty(ref message, value); }
		public string Description { get => description; set => SetProperty(ref description, value); }
		public ImageSource Image { get => image; set => SetProperty(ref image, value); }
		public string ReleaseNotesLabel { get => releaseNotesLabel; set => SetProperty(ref releaseNotesLabel, value); }
		public string ButtonInstallText { get => buttonInstallText; set => SetProperty(ref buttonInstallText, value); }
		public string ButtonRemindLaterText { get => buttonRemindLaterText; set => SetProperty(ref buttonRemindLaterText, value); }
		public string ButtonSkipText { get => buttonSkipText; set => SetProperty(ref buttonSkipText, value); }
		public bool ShowButtonRemindLater { get => showButtonRemindLater; set => SetProperty(ref showButtonRemindLater, value); }
		public bool ShowButtonSkip { get => showButtonSkip; set => SetProperty(ref showButtonSkip, value); }
		public bool ShowReleaseNotes { get => showReleaseNotes; set => SetProperty(ref showReleaseNotes, value); }
	}
}
