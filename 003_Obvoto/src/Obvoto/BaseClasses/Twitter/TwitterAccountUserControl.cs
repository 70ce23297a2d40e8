/*
 * A user control for signing in to Twitter by PIN: an embedded web browser shows the page from
 * TwitterManager.GetAuthenticationUrl, and a text box collects the PIN for the owning
 * TwitterUploadForm. Each time the control becomes visible it navigates, either directly or
 * through a background worker when NavigateAsync is set. After each navigation the page text is
 * searched with the form's PinSearchPattern so the PIN can be filled in without typing. Enter or
 * Cancel hides the parent control and calls PinEntered with the PIN or null, so ParentUploadForm
 * must be set before either button is clicked.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Text;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using Obvoto.BaseClasses.Localization;

namespace Obvoto.BaseClasses.Twitter
{
	public class TwitterAccountUserControl : UserControl
	{
		private TwitterManager twitterManager;
		private TwitterUploadForm parentUploadForm;
		/// <summary>
		/// When true, the authentication URL is fetched on backgroundWorkerNavigate so the
		/// request-token call runs off the UI thread.
		/// </summary>
		public bool NavigateAsync;
		private LocalizationManager loc = new LocalizationManager(true);
		private System.ComponentModel.IContainer components;
		private System.Windows.Forms.WebBrowser webBrowserTwitter;
		private Obvoto.BaseClasses.UI.AdvancedTableLayoutPanel tableLayoutPanel1;
		private System.Windows.Forms.TextBox textBoxPin;
		private System.Windows.Forms.Button buttonEnterPin;
		private System.Windows.Forms.Label labelPin;
		private System.Windows.Forms.Button buttonCancel;
		private BackgroundWorker backgroundWorkerNavigate;

		public TwitterAccountUserControl(TwitterManager twitterManager)
		{
			new Obvoto.BaseClasses.Signature.SignatureCheck();
			this.twitterManager = twitterManager;
			this.InitializeComponent();
		}

		protected override void OnCreateControl()
		{
			base.OnCreateControl();
			this.loc.LocalizeControls(this);
		}

		protected override void OnVisibleChanged(EventArgs e)
		{
			base.OnVisibleChanged(e);
			// Puts the product name into the localized prompt; if no form is attached yet, the
			// label keeps its designer text.
			if (this.Visible && this.parentUploadForm != null)
			{
				this.labelPin.Text = string.Format(this.loc.GetString(20211), this.parentUploadForm.ProductNameString);
			}
		}

		public TwitterUploadForm ParentUploadForm
		{
			get
			{
				return this.parentUploadForm;
			}
			set
			{
				this.parentUploadForm = value;
			}
		}

		private void webBrowserTwitter_Navigated(object sender, WebBrowserNavigatedEventArgs e)
		{
			if (this.parentUploadForm == null)
			{
				return;
			}
			if (this.parentUploadForm.PinSearchPattern == null)
			{
				return;
			}
			bool flag = false;
			string documentText = this.webBrowserTwitter.DocumentText;
			// The pattern must define at least one capture group, because group 1 is read as the
			// PIN. For example, a pattern "pin: (\d+)" against page text "PIN: 1234567" fills the
			// box with 1234567, matched case-insensitively.
			Regex regex = new Regex(this.parentUploadForm.PinSearchPattern, RegexOptions.IgnoreCase);
			Match match = regex.Match(documentText);
			if (match.Length > 0)
			{
				var group = match.Groups[1];
				if (group.Length > 0)
				{
					this.textBoxPin.Text = group.Captures[0].Value;
					flag = true;
				}
			}
			if (flag)
			{
				// Setting the text already enables the button through TextChanged; this call does
				// it directly as well.
				this.UpdateControls(flag);
			}
		}

		private void buttonEnterPin_Click(object sender, EventArgs e)
		{
			Control parent = base.Parent;
			if (parent != null)
			{
				base.Parent.Visible = false;
			}
			// ParentUploadForm must be non-null here, because the call is not guarded.
			this.ParentUploadForm.PinEntered(this.textBoxPin.Text);
		}

		private void buttonCancel_Click(object sender, EventArgs e)
		{
			Control parent = base.Parent;
			if (parent != null)
			{
				base.Parent.Visible = false;
			}
			// Null tells the form that sign-in was cancelled.
			this.ParentUploadForm.PinEntered(null);
		}

		/// <summary>
		/// Keeps Enter PIN enabled only while the box holds at least one character.
		/// </summary>
		private void textBoxPin_TextChanged(object sender, EventArgs e)
		{
			int len = this.textBoxPin.Text.Length;
			if (len > 0)
			{
				if (!this.buttonEnterPin.Enabled)
				{
					this.buttonEnterPin.Enabled = true;
				}
			}
			else if (this.buttonEnterPin.Enabled)
			{
				this.buttonEnterPin.Enabled = false;
			}
		}

		private void TwitterAccountUserControl_VisibleChanged(object sender, EventArgs e)
		{
			bool visible = base.Visible;
			if (!visible)
			{
				return;
			}
			if (this.NavigateAsync)
			{
				// RunWorkerAsync throws if the worker is still running, so a second show during
				// navigation is ignored.
				if (!this.backgroundWorkerNavigate.IsBusy)
				{
					this.backgroundWorkerNavigate.RunWorkerAsync();
				}
			}
			else
			{
				this.NavigateToTwitter();
			}
		}

		private void UpdateControls(bool authenticated)
		{
			this.buttonEnterPin.Enabled = authenticated;
		}

		private void NavigateToTwitter()
		{
			this.webBrowserTwitter.Navigate(this.twitterManager.GetAuthenticationUrl());
		}

		private void backgroundWorkerNavigate_DoWork(object sender, DoWorkEventArgs e)
		{
			var url = this.twitterManager.GetAuthenticationUrl();
			// WebBrowser must be driven from the thread that owns it, so only the URL fetch runs
			// on the worker.
			this.Invoke((MethodInvoker)delegate { this.webBrowserTwitter.Navigate(url); });
		}

		private void backgroundWorkerNavigate_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
		{
			// Exceptions from DoWork arrive here in e.Error; no message is shown once the control
			// is disposed.
			if (e.Error != null && !this.IsDisposed)
			{
				MessageBox.Show(this, e.Error.Message);
			}
		}

		public void EnableScrollBars(bool enable)
		{
			this.webBrowserTwitter.ScrollBarsEnabled = enable;
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing && this.components != null)
			{
				this.components.Dispose();
			}
			base.Dispose(disposing);
		}

		private void InitializeComponent()
		{
			this.backgroundWorkerNavigate = new BackgroundWorker();
			this.tableLayoutPanel1 = new Obvoto.BaseClasses.UI.AdvancedTableLayoutPanel();
			this.labelPin = new System.Windows.Forms.Label();
			this.webBrowserTwitter = new System.Windows.Forms.WebBrowser();
			this.textBoxPin = new System.Windows.Forms.TextBox();
			this.buttonEnterPin = new System.Windows.Forms.Button();
			this.buttonCancel = new System.Windows.Forms.Button();
			this.tableLayoutPanel1.SuspendLayout();
			this.SuspendLayout();
			this.backgroundWorkerNavigate.DoWork += new DoWorkEventHandler(this.backgroundWorkerNavigate_DoWork);
			this.backgroundWorkerNavigate.RunWorkerCompleted += new RunWorkerCompletedEventHandler(this.backgroundWorkerNavigate_RunWorkerCompleted);
			this.tableLayoutPanel1.BackgroundImageLayout = ImageLayout.None;
			this.tableLayoutPanel1.ColumnCount = 8;
			this.tableLayoutPanel1.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100f));
			this.tableLayoutPanel1.ColumnStyles.Add(new ColumnStyle(SizeType.Absolute, 5f));
			this.tableLayoutPanel1.ColumnStyles.Add(new ColumnStyle(SizeType.Absolute, 100f));
			this.tableLayoutPanel1.ColumnStyles.Add(new ColumnStyle(SizeType.Absolute, 5f));
			this.tableLayoutPanel1.ColumnStyles.Add(new ColumnStyle(SizeType.Absolute, 100f));
			this.tableLayoutPanel1.ColumnStyles.Add(new ColumnStyle(SizeType.Absolute, 5f));
			this.tableLayoutPanel1.ColumnStyles.Add(new ColumnStyle(SizeType.Absolute, 100f));
			this.tableLayoutPanel1.ColumnStyles.Add(new ColumnStyle(SizeType.Absolute, 10f));
			this.tableLayoutPanel1.Controls.Add(this.labelPin, 0, 2);
			this.tableLayoutPanel1.Controls.Add(this.webBrowserTwitter, 0, 0);
			this.tableLayoutPanel1.Controls.Add(this.textBoxPin, 2, 2);
			this.tableLayoutPanel1.Controls.Add(this.buttonEnterPin, 4, 2);
			this.tableLayoutPanel1.Controls.Add(this.buttonCancel, 6, 2);
			this.tableLayoutPanel1.Dock = DockStyle.Fill;
			this.tableLayoutPanel1.Location = new Point(0, 0);
			this.tableLayoutPanel1.Margin = new Padding(0);
			this.tableLayoutPanel1.Name = "tableLayoutPanel1";
			this.tableLayoutPanel1.RowCount = 4;
			this.tableLayoutPanel1.RowStyles.Add(new RowStyle(SizeType.Percent, 100f));
			this.tableLayoutPanel1.RowStyles.Add(new RowStyle(SizeType.Absolute, 10f));
			this.tableLayoutPanel1.RowStyles.Add(new RowStyle(SizeType.Absolute, 23f));
			this.tableLayoutPanel1.RowStyles.Add(new RowStyle(SizeType.Absolute, 10f));
			this.tableLayoutPanel1.Size = new Size(750, 750);
			this.tableLayoutPanel1.TabIndex = 2;
			this.labelPin.AutoEllipsis = true;
			this.labelPin.AutoSize = true;
			this.labelPin.Dock = DockStyle.Fill;
			this.labelPin.Font = new Font("Arial", 9f);
			this.labelPin.ImageAlign = ContentAlignment.MiddleRight;
			this.labelPin.Location = new Point(0, 717);
			this.labelPin.Margin = new Padding(0);
			this.labelPin.Name = "labelPin";
			this.labelPin.Size = new Size(425, 23);
			this.labelPin.TabIndex = 1;
			this.labelPin.Text = "labelPin";
			this.labelPin.TextAlign = ContentAlignment.MiddleRight;
			this.webBrowserTwitter.AllowWebBrowserDrop = false;
			this.webBrowserTwitter.CausesValidation = false;
			this.tableLayoutPanel1.SetColumnSpan(this.webBrowserTwitter, 8);
			this.webBrowserTwitter.Dock = DockStyle.Fill;
			this.webBrowserTwitter.IsWebBrowserContextMenuEnabled = false;
			this.webBrowserTwitter.Location = new Point(0, 0);
			this.webBrowserTwitter.Margin = new Padding(0);
			this.webBrowserTwitter.MinimumSize = new Size(20, 20);
			this.webBrowserTwitter.Name = "webBrowserTwitter";
			this.webBrowserTwitter.ScriptErrorsSuppressed = true;
			this.webBrowserTwitter.Size = new Size(750, 707);
			this.webBrowserTwitter.TabIndex = 0;
			this.webBrowserTwitter.Navigated += new WebBrowserNavigatedEventHandler(this.webBrowserTwitter_Navigated);
			this.textBoxPin.Dock = DockStyle.Fill;
			this.textBoxPin.Location = new Point(430, 718);
			this.textBoxPin.Margin = new Padding(0, 1, 0, 0);
			this.textBoxPin.Name = "textBoxPin";
			this.textBoxPin.Size = new Size(100, 20);
			this.textBoxPin.TabIndex = 2;
			this.textBoxPin.TextChanged += new EventHandler(this.textBoxPin_TextChanged);
			this.buttonEnterPin.Dock = DockStyle.Fill;
			this.buttonEnterPin.Enabled = false;
			this.buttonEnterPin.Location = new Point(535, 717);
			this.buttonEnterPin.Margin = new Padding(0);
			this.buttonEnterPin.Name = "buttonEnterPin";
			this.buttonEnterPin.Size = new Size(100, 23);
			this.buttonEnterPin.TabIndex = 3;
			this.buttonEnterPin.Text = "button1";
			this.buttonEnterPin.UseVisualStyleBackColor = true;
			this.buttonEnterPin.Click += new EventHandler(this.buttonEnterPin_Click);
			this.buttonCancel.Dock = DockStyle.Fill;
			this.buttonCancel.Location = new Point(640, 717);
			this.buttonCancel.Margin = new Padding(0);
			this.buttonCancel.Name = "buttonCancel";
			this.buttonCancel.Size = new Size(100, 23);
			this.buttonCancel.TabIndex = 4;
			this.buttonCancel.Text = "button2";
			this.buttonCancel.UseVisualStyleBackColor = true;
			this.buttonCancel.Click += new EventHandler(this.buttonCancel_Click);
			this.AutoScaleDimensions = new SizeF(6f, 13f);
			this.AutoScaleMode = AutoScaleMode.Font;
			this.Controls.Add(this.tableLayoutPanel1);
			this.Margin = new Padding(0);
			this.Name = "TwitterAccountUserControl";
			this.Size = new Size(750, 750);
			this.VisibleChanged += new EventHandler(this.TwitterAccountUserControl_VisibleChanged);
			this.tableLayoutPanel1.ResumeLayout(false);
			this.tableLayoutPanel1.PerformLayout();
			this.ResumeLayout(false);
		}
	}
}
