/*
 * Extends upload settings with the shell action and the program path that ShellManager uses. Reset
 * clears the base fields first, then sets no action and no program.
 */
using Obvoto.BaseClasses.Upload;

namespace Obvoto.BaseClasses.Shell {
	public class ShellUploadSettings : UploadSettings	{

		public enum ShellAction { ShellAction_None, ShellAction_OpenApp, ShellAction_OpenDirectory, ShellAction_SelectFile, ShellAction_OpenLink }
		public string			programFilePath;
		public ShellAction		shellAction;

		public override void Reset() {
			base.Reset();
			this.shellAction     = ShellAction.ShellAction_None;
			this.programFilePath = null;
		}

		public ShellUploadSettings() {}

		public ShellUploadSettings(UploadSettings uploadSettings) : base(uploadSettings) {

		}

	}
}
