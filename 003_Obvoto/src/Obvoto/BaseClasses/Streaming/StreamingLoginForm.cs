/*
 * Shows a modal dialog that hosts a WebBrowser for signing in to, or out of, a streaming service
 * through a StreamingManager. When the control is created, it navigates to the logout URL if one
 * is set, and to the manager's authorisation URL otherwise. Every completed navigation is handed
 * to the manager, which gets two callbacks: one ends the dialog with OK, the other with Cancel.
 * Closing the form with any result other than OK runs Cancelled. LogoutUrl and Cancelled must
 * therefore be set before the form is shown, as StreamingManager.ShowLoginForm does.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.Windows.Forms;
using Obvoto.BaseClasses.Localization;
using Obvoto.BaseClasses.Signature;

namespace Obvoto.BaseClasses.Streaming
{
	public class StreamingLoginForm : Form
	{
		/// <summary>
		/// Runs on every close whose result is not OK, including when the user closes the window
		/// directly.
		/// </summary>
		public VoidDelegate Cancelled;

		private LocalizationManager localization_manager = new LocalizationManager(true);

		private StreamingManager streamingManager = null;

		private IContainer components = null;

		private WebBrowser webBrowser;

		public string ProductNameString
		{
			get
			{
				return this.Text;
			}
			set
			{
				this.Text = value;
			}
		}

		public string LogoutUrl { get; set; }

		public StreamingLoginForm(StreamingManager manager)
		{
			// The form mirrors its layout when the localization manager reports right-to-left
			// text.
			if (this.localization_manager.IsRightToLeftText)
			{
				this.RightToLeft = RightToLeft.Yes;
				this.RightToLeftLayout = true;
			}
			new SignatureCheck();
			this.streamingManager = manager;
			// This runs after InitializeComponent so that the manager's LoginFormSize replaces the
			// designer size of 644x422.
			this.InitializeComponent();
			bool flag = this.streamingManager != null;
			if (flag)
			{
				this.ClientSize = this.streamingManager.LoginFormSize;
			}
		}

		protected override void OnCreateControl()
		{
			base.OnCreateControl();
			// Both browser-session options are applied before the first Navigate call, so that
			// they affect the sign-in page load.
			bool endBrowserSession = this.streamingManager != null && this.streamingManager.EndBrowserSession;
			if (endBrowserSession)
			{
				Win32.InternetSetOption(IntPtr.Zero, 42, IntPtr.Zero, 0);
			}
			bool suppressCookiePersist = this.streamingManager != null && this.streamingManager.SuppressCookiePersist;
			if (suppressCookiePersist)
			{
				Win32.SuppressCookiePersist();
			}
			this.CenterToScreen();
			this.BringToFront();
			// An empty LogoutUrl means a sign-in. A non-empty one means a sign-out, which loads
			// that URL instead of the authorisation URL.
			bool flag5 = string.IsNullOrEmpty(this.LogoutUrl) && this.streamingManager != null;
			if (flag5)
			{
				Log.Instance.TraceLine(TraceLevel.Info, "Loading: " + this.streamingManager.AuthorisationUrl);
				this.webBrowser.Navigate(this.streamingManager.AuthorisationUrl);
			}
			else
			{
				Log.Instance.TraceLine(TraceLevel.Info, "Loading: " + this.LogoutUrl);
				this.webBrowser.Navigate(this.LogoutUrl);
			}
		}

		protected override void OnFormClosing(FormClosingEventArgs e)
		{
			base.OnFormClosing(e);
			// Base handling runs first. Cancelled then fires for any non-OK result, such as Cancel
			// from the manager's cancel callback or the window being closed.
			bool flag = this.DialogResult != DialogResult.OK && this.Cancelled != null;
			if (flag)
			{
				this.Cancelled();
			}
		}

		private void webBrowser_Navigated(object sender, WebBrowserNavigatedEventArgs e)
		{
			bool flag = this.streamingManager != null && this.webBrowser != null;
			if (flag)
			{
				// Each callback sets DialogResult first, so that OnFormClosing can tell OK from
				// Cancel. Close is posted with BeginInvoke, so it runs only after this Navigated
				// handler has returned.
				this.streamingManager.HandleWebbrowserNavigated(e.Url, this.webBrowser, this.LogoutUrl, delegate
				{
					base.DialogResult = DialogResult.OK;
					base.BeginInvoke(new MethodInvoker(delegate()
					{
						this.Close();
					}));
				}, delegate
				{
					base.DialogResult = DialogResult.Cancel;
					base.BeginInvoke(new MethodInvoker(delegate()
					{
						this.Close();
					}));
				});
			}
		}

		protected override void Dispose(bool disposing)
		{
			bool flag = disposing && this.components != null;
			if (flag)
			{
				this.components.Dispose();
			}
			base.Dispose(disposing);
		}

		/// <summary>
		/// Sets up the designer layout: a browser fills the form, its context menu is disabled and
		/// script errors are suppressed. The form is a fixed dialog that does not appear in the
		/// taskbar.
		/// </summary>
		private void InitializeComponent()
		{
			this.webBrowser = new WebBrowser();
			base.SuspendLayout();
			this.webBrowser.Dock = DockStyle.Fill;
			this.webBrowser.IsWebBrowserContextMenuEnabled = false;
			this.webBrowser.Location = new Point(0, 0);
			this.webBrowser.Margin = new Padding(0);
			this.webBrowser.Name = "webBrowser";
			this.webBrowser.ScriptErrorsSuppressed = true;
			this.webBrowser.Size = new Size(644, 422);
			this.webBrowser.TabIndex = 0;
			this.webBrowser.Navigated += new WebBrowserNavigatedEventHandler(this.webBrowser_Navigated);
			this.AutoScaleDimensions = new SizeF(96f, 96f);
			this.AutoScaleMode = AutoScaleMode.Dpi;
			base.ClientSize = new Size(644, 422);
			base.Controls.Add(this.webBrowser);
			base.FormBorderStyle = FormBorderStyle.FixedDialog;
			base.MaximizeBox = false;
			base.MinimizeBox = false;
			base.Name = "Login";
			base.ShowIcon = false;
			base.ShowInTaskbar = false;
			base.SizeGripStyle = SizeGripStyle.Hide;
			base.StartPosition = FormStartPosition.CenterParent;
			this.Text = "Login";
			base.ResumeLayout(false);
		}
	}
}
