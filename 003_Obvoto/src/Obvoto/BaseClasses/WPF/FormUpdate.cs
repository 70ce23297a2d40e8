using System;
using System.Drawing;
using System.Windows.Forms;
using Obvoto.BaseClasses.WPF;

namespace Obvoto.BaseClasses.AutoUpdate
{
	/// <summary>
	/// The "new version" dialog under the name AutoUpdate uses: shows the UpdateWindowWPF. Its
	/// texts follow the program's language (Loc).
	/// </summary>
	public class FormUpdate : IDisposable
	{
		public FormUpdate(string language)
		{
		}

		/// <returns>OK to install, Cancel to be reminded later, Ignore to skip the version</returns>
		public DialogResult ShowDialog(string productName, Image icon, string currentVersion, string newVersion, string releaseNotes, AutoUpdateType updateType)
		{
			return UpdateWindowWPF.ShowUpdateWindow(productName, icon, currentVersion, newVersion, releaseNotes, updateType);
		}

		public void Dispose()
		{
		}
	}

	/// <summary>
	/// The installer download dialog under the name AutoUpdate uses: shows the
	/// UpdateDownloadWindowWPF, which downloads the file.
	/// </summary>
	public class FormUpdateDownload : IDisposable
	{
		public FormUpdateDownload(string language)
		{
		}

		/// <returns>OK when the file was downloaded, Abort when the user stopped it, Cancel on failure</returns>
		public DialogResult ShowDialog(string productName, Image icon, string downloadUrl, string filePath)
		{
			return UpdateDownloadWindowWPF.ShowUpdateDownloadWindow(productName, icon, downloadUrl, filePath);
		}

		public void Dispose()
		{
		}
	}
}
