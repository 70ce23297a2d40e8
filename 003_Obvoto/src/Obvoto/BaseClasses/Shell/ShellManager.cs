/*
 * Carries out a shell action from ShellUploadSettings in place of an upload. It can launch a
 * program with the output files as quoted arguments, open the folder of the first output file,
 * select that file in Explorer, or open a link. The first path or the link becomes uploadUrl,
 * Process.Start runs the command, and OnFinished reports success, or an error if starting fails.
 */
using System;
using Obvoto.BaseClasses.Upload;
using System.IO;
using System.Diagnostics;


namespace Obvoto.BaseClasses.Shell {
	public class ShellManager : UploadManager {

		public ShellManager(int id) : base(id)
		{
			this.showProgress = false;
			this.isSubProcess = true;
			this.watchdogEnabled = false;
		}

		protected override void UploadThread(Object threadUploadSettings) {
			ShellUploadSettings us = (ShellUploadSettings)threadUploadSettings;
			string fileName = null;
			string arguments = null;
			try {
				ShellUploadSettings.ShellAction shellAction = us.shellAction;
				switch (shellAction) {
					case (ShellUploadSettings.ShellAction.ShellAction_OpenApp):
						fileName  = us.programFilePath;
						if (us.outFilePathes.Count > 0)
						{
							uploadUrl = us.outFilePathes[0];
							arguments = "";
							foreach (string url in us.outFilePathes) {
								// Each path is wrapped in its own quotes and separated from the
								// previous one by a space.
								arguments = arguments + (arguments.Length > 0 ? " " : "") + "\"" + url + "\"";
							}
						}
						break;
						
					case (ShellUploadSettings.ShellAction.ShellAction_OpenDirectory):

						if (us.outFilePathes.Count > 0)
						{
							uploadUrl = us.outFilePathes[0];
						}
						// With no output paths, uploadUrl keeps whatever value it already had, so
						// the directory comes from that earlier value.
						fileName  = Path.GetDirectoryName(uploadUrl);
						break;

					case (ShellUploadSettings.ShellAction.ShellAction_SelectFile):

						fileName = "explorer.exe";
						if (us.outFilePathes.Count > 0)
						{
							uploadUrl = us.outFilePathes[0];
							arguments = "/select,";
							// The loop breaks after the first path, so only one file is selected,
							// giving arguments such as /select,"C:\out\a.mp4".
							foreach (string url in us.outFilePathes) {
								arguments = arguments + "\"" + url + "\"";
								break;
							}
						}

						break;

					case (ShellUploadSettings.ShellAction.ShellAction_OpenLink):
	
						fileName = uploadUrl = us.url;
						
						break;

					case (ShellUploadSettings.ShellAction.ShellAction_None):
						if (us.outFilePathes.Count > 0)
						{
							uploadUrl = us.outFilePathes[0];
						}
						break;
				}
			} catch(Exception ex) {
				// Errors while building the command line are only logged, and execution goes on to
				// Process.Start with whatever fileName and arguments were already set.
				Common.WriteExceptionToEventLog(ex);
			}

			// ShellAction_None starts no process and goes straight to a succeeded finish.
			if (us.shellAction != ShellUploadSettings.ShellAction.ShellAction_None)
			{
				// Runing app, open link or folder/directory
				try {
					Process.Start(fileName, arguments);
				}
				catch (Exception ex)
				{
					Common.WriteExceptionToEventLog(ex);
					OnFinished(UploadStatus.Error, ex.Message);
					return;
				}
			}

			OnFinished(UploadStatus.Succeeded, null);
		}

		public override void CancelUpload(string reason) {
			base.CancelUpload(reason);
			StatusMessage = reason;

			OnFinished(UploadStatus.Cancelled, reason);
		}
	}
}
