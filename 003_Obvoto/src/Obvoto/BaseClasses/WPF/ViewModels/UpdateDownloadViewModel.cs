/*
 * Holds the state that the update download window binds to while the installer downloads. Each
 * setter goes through SetProperty, so a binding is told only when a value actually changes.
 */
using System.Windows.Media;

namespace Obvoto.BaseClasses.WPF.ViewModels
{
	/// <summary>What the update download window shows while the installer downloads.</summary>
	public class UpdateDownloadViewModel : NotifiableData
	{
		private string caption;
		private string message;
		private ImageSource image;
		private int progressPercent;
		private string progressText;
		/// <summary>
		/// The progress is shown from the start, until a caller sets this to false.
		/// </summary>
		private bool showProgress = true;
		private string cancelButtonText;
		private RelayCommand cancelButtonCommand;

		public string Caption { get => caption; set => SetProperty(ref caption, value); }
		public string Message { get => message; set => SetProperty(ref message, value); }
		public ImageSource Image { get => image; set => SetProperty(ref image, value); }
		public int ProgressPercent { get => progressPercent; set => SetProperty(ref progressPercent, value); }
		public string ProgressText { get => progressText; set => SetProperty(ref progressText, value); }
		public bool ShowProgress { get => showProgress; set => SetProperty(ref showProgress, value); }
		public string CancelButtonText { get => cancelButtonText; set => SetProperty(ref cancelButtonText, value); }
		/// <summary>
		/// Replacing the command raises PropertyChanged, so the bound button switches to the new
		/// one. A RelayCommand can always execute.
		/// </summary>
		public RelayCommand CancelButtonCommand { get => cancelButtonCommand; set => SetProperty(ref cancelButtonCommand, value); }
	}
}
