/*
 * Provides a sign-in panel hosted by a YouTubeUploadForm, where the user enters a username and
 * password and ticks a terms box. The sign-in button stays enabled only while all three inputs are
 * present. Signing in checks the credentials through the IYouTubeManager and fetches a display
 * name. It then appends a new account to the form's list and either closes the form, when it is
 * for streaming, or selects the account and hides the containing panel. The host must set
 * ParentUploadForm and YouTubeManager before the user clicks sign in.
 */
namespace Obvoto.BaseClasses.YouTube
{
    using Obvoto.BaseClasses.Localization;
    using Obvoto.BaseClasses.UI;
    using System;
    using System.ComponentModel;
    using System.Diagnostics;
    using System.Drawing;
    using System.Windows.Forms;
    using System.Collections.Generic;
    using Obvoto.BaseClasses.Signature;

    public class YouTubeAccountUserControl : UserControl
    {
        /// <summary>
        /// Used both to translate the child controls and to fetch the message and link strings.
        /// </summary>
        private LocalizationManager m_Localizer = new LocalizationManager(true);
        /// <summary>
        /// Host form whose account list is read and replaced on sign-in; while it is null, the
        /// sign-in and cancel handlers do nothing beyond hiding the parent.
        /// </summary>
        private YouTubeUploadForm m_ParentUploadForm;
        /// <summary>
        /// Validates credentials and looks up the display name; while it is null, every sign-in
        /// attempt shows the invalid-credentials message.
        /// </summary>
        private IYouTubeManager m_YouTubeManager;
        private IContainer components;
        private Label m_Label1;
        private Label m_Label2;
        private Label m_Label3;
        private Label m_Label4;
        private TextBox m_UsernameTextBox;
        private TextBox m_PasswordTextBox;
        private Label m_TermsOfUseLabel;
        private Button m_SignupButton;
        private Button m_CancelButton;
        private Button m_SingInButton;
        private CheckBox m_TermsOfUseCheckbox;
        private LinkLabel m_TermsOfUseLinkLabel;
        private AdvancedTableLayoutPanel advancedTableLayoutPanel1;

        public YouTubeAccountUserControl()
        {
            new SignatureCheck();
            this.InitializeComponent();
        }

        public YouTubeUploadForm ParentUploadForm
        {
            get
            {
                return this.m_ParentUploadForm;
            }
            set
            {
                this.m_ParentUploadForm = value;
            }
        }

        public IYouTubeManager YouTubeManager
        {
            get
            {
                return this.m_YouTubeManager;
            }
            set
            {
                this.m_YouTubeManager = value;
            }
        }

        protected override void OnCreateControl()
        {
            base.OnCreateControl();

            this.m_Localizer.LocalizeControls(this);

            string seedlinkText = this.m_Localizer.GetString("SeedLinkText");
            int index = this.m_TermsOfUseLinkLabel.Text.IndexOf(seedlinkText);
            int length = seedlinkText.Length;
            this.m_TermsOfUseLinkLabel.LinkArea = new LinkArea(index, length);
        }

        /// <summary>
        /// Each time the panel is shown, the previous entry and the terms acceptance are cleared,
        /// so the button is recomputed and starts disabled.
        /// </summary>
        protected override void OnVisibleChanged(EventArgs e)
        {
            base.OnVisibleChanged(e);

            if (this.Visible)
            {
                this.m_UsernameTextBox.Text = "";
                this.m_PasswordTextBox.Text = "";
                this.m_TermsOfUseCheckbox.Checked = false;
                this.m_UsernameTextBox.Focus();
                this.UpdateSignInButton();
            }
        }

        /// <summary>
        /// All three input handlers route to UpdateSignInButton, so the button state follows every
        /// edit.
        /// </summary>
        private void UsernameTextBox_TextChanged(object sender, EventArgs e)
        {
            this.UpdateSignInButton();
        }

        private void PasswordTextBox_TextChanged(object sender, EventArgs e)
        {
            this.UpdateSignInButton();
        }

        private void TermsOfUseCheckbox_CheckedChanged(object sender, EventArgs e)
        {
            this.UpdateSignInButton();
        }

        private void TermsOfUseLinkLabel_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            // Launch the terms of use website
            try
            {
                System.Diagnostics.Process.Start(YouTubeUploadForm.YOUTUBE_TERMS_OF_USE_LINK);
            }
            catch
            {
                // Consume any exceptions while launching the website
            }
        }

        private void SignupButton_Click(object sender, EventArgs e)
        {
            // Launch the YouTube to sign up for an account
            try
            {
                System.Diagnostics.Process.Start(YouTubeUploadForm.YOUTUBE_SIGNUP_LINK);
            }
            catch
            {
                // Consume any exceptions while launching the website
            }
        }

        /// <summary>
        /// Credentials are validated before the display name is fetched and before anything is
        /// stored, so a rejected login never adds an account.
        /// </summary>
        private void SignInButton_Click(object sender, EventArgs e)
        {
            // Get values from the UI
            string username = this.m_UsernameTextBox.Text;
            string password = this.m_PasswordTextBox.Text;

            // Validate accounts
            if (this.ParentUploadForm == null)
                return;
            if (this.ParentUploadForm.YouTubeAccounts == null)
                return;

            // Make sure we can log in with the new user account
            bool success = false;
            if (this.YouTubeManager != null)
                success = this.YouTubeManager.ValidateLogin(username, password);
            if (success == false)
            {
                AdvancedMessageBox.Show("", this.m_Localizer.GetString("InvalidUsernameAndPasswordMessage"), this.m_Localizer.GetString("LogInButtonText"), this.m_Localizer.GetString("CloseButtonText"), MessageBoxIcon.Error);
                return;
            }

            // Get YouTube username/alias
            string displayName = this.YouTubeManager.GetYouTubeUsername(username, password);

            // Save settings
            List<Common.UserAccount> accounts = this.ParentUploadForm.YouTubeAccounts;
            if (accounts == null)
                accounts = new List<Common.UserAccount>();
            // Accounts are appended without looking for an existing entry with the same username,
            // so signing in twice with one username adds two entries.
            accounts.Add(new Common.UserAccount(username, password, displayName));
            this.ParentUploadForm.YouTubeAccounts = accounts;

            // If we were called from the stream picker, as soon as the user makes a successful login
            // we should close the dialog and just continue
            if (this.ParentUploadForm != null && this.ParentUploadForm.ForStreaming == true)
            {
                // The new account is already stored in the form's list at this point, so a caller
                // resuming after OK can read it from there.
                this.ParentUploadForm.DialogResult = DialogResult.OK;
                this.ParentUploadForm.Close();
                return;
            }

            // Update account selection
            if (this.ParentUploadForm != null)
            {
                this.ParentUploadForm.SelectedAccount = username;
                this.ParentUploadForm.UpdateAccounts();
            }

            // Hides the container that holds this control, not just the control itself.
            if (this.Parent != null)
                this.Parent.Visible = false;
        }

        private void CancelButton_Click(object sender, EventArgs e)
        {
            // We have no current YouTube account, so we cannot cancel adding one without shutting
            // down the dialog altogether and returning a error to the calling code indicating a 
            // lack of YouTube accounts
            if (this.ParentUploadForm != null && this.ParentUploadForm.YouTubeAccounts.Count == 0)
            {
                this.ParentUploadForm.DialogResult = DialogResult.Cancel;
                this.ParentUploadForm.Close();
                return;
            }

            if (this.Parent != null)
                this.Parent.Visible = false;
        }

        /// <summary>
        /// Requires at least one character in each box and the terms box to be ticked. For example,
        /// username "a", an empty password and a ticked box leave the button disabled. Whitespace
        /// counts as input.
        /// </summary>
        private void UpdateSignInButton()
        {
            // Determine if we have enough input to enable the SignIn button
            bool enabled = true;

            // Check username length
            int usernameLength = this.m_UsernameTextBox.Text.Length;
            if (usernameLength <= 0)
                enabled = false;

            // Check password length
            int passwordLength = this.m_PasswordTextBox.Text.Length;
            if (passwordLength <= 0)
                enabled = false;

            // Check Terms of Use acceptance
            if (this.m_TermsOfUseCheckbox.Checked == false)
                enabled = false;

            // Enable/disable sign in button
            if (this.m_SingInButton.Enabled != enabled)
                this.m_SingInButton.Enabled = enabled;
        }

        /// <summary>
        /// components is disposed only on the disposing path; the base class is disposed in both
        /// cases.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (this.components != null))
            {
                this.components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Lays out every child in a fixed-size table of 10 columns and 17 rows and wires the event
        /// handlers, so renaming a handler needs the matching subscription here changed. The link
        /// area set here is replaced by OnCreateControl.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(YouTubeAccountUserControl));
            this.advancedTableLayoutPanel1 = new Obvoto.BaseClasses.UI.AdvancedTableLayoutPanel();
            this.m_CancelButton = new System.Windows.Forms.Button();
            this.m_SignupButton = new System.Windows.Forms.Button();
            this.m_TermsOfUseLinkLabel = new System.Windows.Forms.LinkLabel();
            this.m_TermsOfUseLabel = new System.Windows.Forms.Label();
            this.m_SingInButton = new System.Windows.Forms.Button();
            this.m_PasswordTextBox = new System.Windows.Forms.TextBox();
            this.m_TermsOfUseCheckbox = new System.Windows.Forms.CheckBox();
            this.m_UsernameTextBox = new System.Windows.Forms.TextBox();
            this.m_Label1 = new System.Windows.Forms.Label();
            this.m_Label2 = new System.Windows.Forms.Label();
            this.m_Label3 = new System.Windows.Forms.Label();
            this.m_Label4 = new System.Windows.Forms.Label();
            this.advancedTableLayoutPanel1.SuspendLayout();
            this.SuspendLayout();
            // 
            // advancedTableLayoutPanel1
            // 
            this.advancedTableLayoutPanel1.BackColor = System.Drawing.Color.Transparent;
            this.advancedTableLayoutPanel1.BackgroundImageLayout = System.Windows.Forms.ImageLayout.None;
            this.advancedTableLayoutPanel1.ColumnCount = 10;
            this.advancedTableLayoutPanel1.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Absolute, 12F));
            this.advancedTableLayoutPanel1.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Absolute, 15F));
            this.advancedTableLayoutPanel1.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Absolute, 220F));
            this.advancedTableLayoutPanel1.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Absolute, 6F));
            this.advancedTableLayoutPanel1.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Absolute, 80F));
            this.advancedTableLayoutPanel1.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Absolute, 6F));
            this.advancedTableLayoutPanel1.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Absolute, 100F));
            this.advancedTableLayoutPanel1.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Absolute, 6F));
            this.advancedTableLayoutPanel1.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Absolute, 100F));
            this.advancedTableLayoutPanel1.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Absolute, 10F));
            this.advancedTableLayoutPanel1.Controls.Add(this.m_CancelButton, 8, 15);
            this.advancedTableLayoutPanel1.Controls.Add(this.m_SignupButton, 6, 10);
            this.advancedTableLayoutPanel1.Controls.Add(this.m_TermsOfUseLinkLabel, 2, 13);
            this.advancedTableLayoutPanel1.Controls.Add(this.m_TermsOfUseLabel, 1, 9);
            this.advancedTableLayoutPanel1.Controls.Add(this.m_SingInButton, 6, 15);
            this.advancedTableLayoutPanel1.Controls.Add(this.m_PasswordTextBox, 4, 7);
            this.advancedTableLayoutPanel1.Controls.Add(this.m_TermsOfUseCheckbox, 1, 13);
            this.advancedTableLayoutPanel1.Controls.Add(this.m_UsernameTextBox, 4, 5);
            this.advancedTableLayoutPanel1.Controls.Add(this.m_Label1, 1, 1);
            this.advancedTableLayoutPanel1.Controls.Add(this.m_Label2, 1, 7);
            this.advancedTableLayoutPanel1.Controls.Add(this.m_Label3, 1, 3);
            this.advancedTableLayoutPanel1.Controls.Add(this.m_Label4, 1, 5);
            this.advancedTableLayoutPanel1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.advancedTableLayoutPanel1.ImageLeftOrTop = null;
            this.advancedTableLayoutPanel1.ImageMiddle = null;
            this.advancedTableLayoutPanel1.ImageRightOrBottom = null;
            this.advancedTableLayoutPanel1.Location = new System.Drawing.Point(0, 0);
            this.advancedTableLayoutPanel1.Margin = new System.Windows.Forms.Padding(0);
            this.advancedTableLayoutPanel1.Name = "advancedTableLayoutPanel1";
            this.advancedTableLayoutPanel1.Orientation = System.Windows.Forms.Orientation.Horizontal;
            this.advancedTableLayoutPanel1.RowCount = 17;
            this.advancedTableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 10F));
            this.advancedTableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 17F));
            this.advancedTableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 6F));
            this.advancedTableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 37F));
            this.advancedTableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 24F));
            this.advancedTableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 23F));
            this.advancedTableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 6F));
            this.advancedTableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 23F));
            this.advancedTableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 24F));
            this.advancedTableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 11F));
            this.advancedTableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 23F));
            this.advancedTableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 11F));
            this.advancedTableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 24F));
            this.advancedTableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 15F));
            this.advancedTableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 51F));
            this.advancedTableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 23F));
            this.advancedTableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 10F));
            this.advancedTableLayoutPanel1.Size = new System.Drawing.Size(555, 335);
            this.advancedTableLayoutPanel1.TabIndex = 0;
            // 
            // m_SignupButton
            // 
            this.m_SignupButton.AutoSize = true;
            this.advancedTableLayoutPanel1.SetColumnSpan(this.m_SignupButton, 3);
            this.m_SignupButton.Dock = System.Windows.Forms.DockStyle.Fill;
            this.m_SignupButton.Font = new System.Drawing.Font("Tahoma", 9F);
            this.m_SignupButton.Location = new System.Drawing.Point(339, 181);
            this.m_SignupButton.Margin = new System.Windows.Forms.Padding(0);
            this.m_SignupButton.Name = "m_SignupButton";
            this.m_SignupButton.Size = new System.Drawing.Size(206, 23);
            this.m_SignupButton.TabIndex = 7;
            this.m_SignupButton.Text = "&Sign up for YouTube...";
            this.m_SignupButton.UseVisualStyleBackColor = true;
            this.m_SignupButton.Click += new System.EventHandler(this.SignupButton_Click);
            // 
            // m_TermsOfUseLinkLabel
            // 
            this.m_TermsOfUseLinkLabel.AutoSize = true;
            this.advancedTableLayoutPanel1.SetColumnSpan(this.m_TermsOfUseLinkLabel, 7);
            this.m_TermsOfUseLinkLabel.Dock = System.Windows.Forms.DockStyle.Fill;
            this.m_TermsOfUseLinkLabel.Font = new System.Drawing.Font("Tahoma", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.m_TermsOfUseLinkLabel.LinkArea = new System.Windows.Forms.LinkArea(26, 22);
            this.m_TermsOfUseLinkLabel.Location = new System.Drawing.Point(27, 239);
            this.m_TermsOfUseLinkLabel.Margin = new System.Windows.Forms.Padding(0);
            this.m_TermsOfUseLinkLabel.Name = "m_TermsOfUseLinkLabel";
            this.m_TermsOfUseLinkLabel.Size = new System.Drawing.Size(518, 15);
            this.m_TermsOfUseLinkLabel.TabIndex = 9;
            this.m_TermsOfUseLinkLabel.TabStop = true;
            this.m_TermsOfUseLinkLabel.Text = "<seedlink>I have read and agree to the YouTube Terms of Service.</seedlink>";
            this.m_TermsOfUseLinkLabel.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.m_TermsOfUseLinkLabel.UseCompatibleTextRendering = true;
            this.m_TermsOfUseLinkLabel.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.TermsOfUseLinkLabel_LinkClicked);
            // 
            // m_TermsOfUseLabel
            // 
            this.m_TermsOfUseLabel.AutoSize = true;
            this.advancedTableLayoutPanel1.SetColumnSpan(this.m_TermsOfUseLabel, 4);
            this.m_TermsOfUseLabel.Dock = System.Windows.Forms.DockStyle.Fill;
            this.m_TermsOfUseLabel.Font = new System.Drawing.Font("Tahoma", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.m_TermsOfUseLabel.Location = new System.Drawing.Point(12, 170);
            this.m_TermsOfUseLabel.Margin = new System.Windows.Forms.Padding(0);
            this.m_TermsOfUseLabel.Name = "m_TermsOfUseLabel";
            this.advancedTableLayoutPanel1.SetRowSpan(this.m_TermsOfUseLabel, 3);
            this.m_TermsOfUseLabel.Size = new System.Drawing.Size(321, 45);
            this.m_TermsOfUseLabel.TabIndex = 6;
            this.m_TermsOfUseLabel.Text = "If you do not already have a YouTube account, you can uploaded videos as a guest " +
                "without one. YouTube requires that you read and agree to the following:";
            this.m_TermsOfUseLabel.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // m_SingInButton
            // 
            this.m_SingInButton.AutoSize = true;
            this.m_SingInButton.Dock = System.Windows.Forms.DockStyle.Fill;
            this.m_SingInButton.Font = new System.Drawing.Font("Tahoma", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.m_SingInButton.Location = new System.Drawing.Point(339, 305);
            this.m_SingInButton.Margin = new System.Windows.Forms.Padding(0);
            this.m_SingInButton.Name = "m_SingInButton";
            this.m_SingInButton.Size = new System.Drawing.Size(100, 23);
            this.m_SingInButton.TabIndex = 10;
            this.m_SingInButton.Text = "S&ign in";
            this.m_SingInButton.UseVisualStyleBackColor = true;
            this.m_SingInButton.Click += new System.EventHandler(this.SignInButton_Click);
            // 
            // m_CancelButton
            // 
            this.m_CancelButton.AutoSize = true;
            this.m_CancelButton.Dock = System.Windows.Forms.DockStyle.Fill;
            this.m_CancelButton.Font = new System.Drawing.Font("Tahoma", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.m_CancelButton.Location = new System.Drawing.Point(445, 305);
            this.m_CancelButton.Margin = new System.Windows.Forms.Padding(0);
            this.m_CancelButton.Name = "m_CancelButton";
            this.m_CancelButton.Size = new System.Drawing.Size(100, 23);
            this.m_CancelButton.TabIndex = 11;
            this.m_CancelButton.Text = "Cancel";
            this.m_CancelButton.UseVisualStyleBackColor = true;
            this.m_CancelButton.Click += new System.EventHandler(this.CancelButton_Click);
            // 
            // m_PasswordTextBox
            // 
            this.advancedTableLayoutPanel1.SetColumnSpan(this.m_PasswordTextBox, 5);
            this.m_PasswordTextBox.Dock = System.Windows.Forms.DockStyle.Fill;
            this.m_PasswordTextBox.Font = new System.Drawing.Font("Tahoma", 9F);
            this.m_PasswordTextBox.Location = new System.Drawing.Point(253, 123);
            this.m_PasswordTextBox.Margin = new System.Windows.Forms.Padding(0);
            this.m_PasswordTextBox.Name = "m_PasswordTextBox";
            this.m_PasswordTextBox.Size = new System.Drawing.Size(292, 23);
            this.m_PasswordTextBox.TabIndex = 5;
            this.m_PasswordTextBox.UseSystemPasswordChar = true;
            this.m_PasswordTextBox.TextChanged += new System.EventHandler(this.PasswordTextBox_TextChanged);
            // 
            // m_TermsOfUseCheckbox
            // 
            this.m_TermsOfUseCheckbox.AutoSize = true;
            this.m_TermsOfUseCheckbox.Dock = System.Windows.Forms.DockStyle.Fill;
            this.m_TermsOfUseCheckbox.Font = new System.Drawing.Font("Tahoma", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.m_TermsOfUseCheckbox.Location = new System.Drawing.Point(12, 239);
            this.m_TermsOfUseCheckbox.Margin = new System.Windows.Forms.Padding(0);
            this.m_TermsOfUseCheckbox.Name = "m_TermsOfUseCheckbox";
            this.m_TermsOfUseCheckbox.Size = new System.Drawing.Size(15, 15);
            this.m_TermsOfUseCheckbox.TabIndex = 8;
            this.m_TermsOfUseCheckbox.UseVisualStyleBackColor = true;
            this.m_TermsOfUseCheckbox.CheckedChanged += new System.EventHandler(this.TermsOfUseCheckbox_CheckedChanged);
            // 
            // m_UsernameTextBox
            // 
            this.advancedTableLayoutPanel1.SetColumnSpan(this.m_UsernameTextBox, 5);
            this.m_UsernameTextBox.Dock = System.Windows.Forms.DockStyle.Fill;
            this.m_UsernameTextBox.Font = new System.Drawing.Font("Tahoma", 9F);
            this.m_UsernameTextBox.Location = new System.Drawing.Point(253, 94);
            this.m_UsernameTextBox.Margin = new System.Windows.Forms.Padding(0);
            this.m_UsernameTextBox.Name = "m_UsernameTextBox";
            this.m_UsernameTextBox.Size = new System.Drawing.Size(292, 23);
            this.m_UsernameTextBox.TabIndex = 3;
            this.m_UsernameTextBox.TextChanged += new System.EventHandler(this.UsernameTextBox_TextChanged);
            // 
            // m_Label1
            // 
            this.m_Label1.AutoSize = true;
            this.advancedTableLayoutPanel1.SetColumnSpan(this.m_Label1, 8);
            this.m_Label1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.m_Label1.Font = new System.Drawing.Font("Tahoma", 9.75F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.m_Label1.Location = new System.Drawing.Point(12, 10);
            this.m_Label1.Margin = new System.Windows.Forms.Padding(0);
            this.m_Label1.Name = "m_Label1";
            this.m_Label1.Size = new System.Drawing.Size(533, 17);
            this.m_Label1.TabIndex = 0;
            this.m_Label1.Text = "To upload to your account, enter your YouTube username and password:";
            // 
            // m_Label2
            // 
            this.m_Label2.AutoSize = true;
            this.advancedTableLayoutPanel1.SetColumnSpan(this.m_Label2, 2);
            this.m_Label2.Dock = System.Windows.Forms.DockStyle.Fill;
            this.m_Label2.Font = new System.Drawing.Font("Tahoma", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.m_Label2.Location = new System.Drawing.Point(12, 123);
            this.m_Label2.Margin = new System.Windows.Forms.Padding(0);
            this.m_Label2.Name = "m_Label2";
            this.m_Label2.Size = new System.Drawing.Size(235, 23);
            this.m_Label2.TabIndex = 4;
            this.m_Label2.Text = "Password:";
            this.m_Label2.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // m_Label3
            // 
            this.m_Label3.AutoSize = true;
            this.advancedTableLayoutPanel1.SetColumnSpan(this.m_Label3, 8);
            this.m_Label3.Dock = System.Windows.Forms.DockStyle.Fill;
            this.m_Label3.Font = new System.Drawing.Font("Tahoma", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.m_Label3.Location = new System.Drawing.Point(12, 33);
            this.m_Label3.Margin = new System.Windows.Forms.Padding(0);
            this.m_Label3.Name = "m_Label3";
            this.m_Label3.Size = new System.Drawing.Size(533, 37);
            this.m_Label3.TabIndex = 1;
            this.m_Label3.Text = resources.GetString("m_Label3.Text");
            this.m_Label3.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // m_Label4
            // 
            this.m_Label4.AutoSize = true;
            this.advancedTableLayoutPanel1.SetColumnSpan(this.m_Label4, 2);
            this.m_Label4.Dock = System.Windows.Forms.DockStyle.Fill;
            this.m_Label4.Font = new System.Drawing.Font("Tahoma", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.m_Label4.Location = new System.Drawing.Point(12, 94);
            this.m_Label4.Margin = new System.Windows.Forms.Padding(0);
            this.m_Label4.Name = "m_Label4";
            this.m_Label4.Size = new System.Drawing.Size(235, 23);
            this.m_Label4.TabIndex = 2;
            this.m_Label4.Text = "Username:";
            this.m_Label4.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // YouTubeAccountUserControl
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
            this.BackColor = System.Drawing.SystemColors.Control;
            this.Controls.Add(this.advancedTableLayoutPanel1);
            this.Margin = new System.Windows.Forms.Padding(0);
            this.Name = "YouTubeAccountUserControl";
            this.Size = new System.Drawing.Size(555, 335);
            this.advancedTableLayoutPanel1.ResumeLayout(false);
            this.advancedTableLayoutPanel1.PerformLayout();
            this.ResumeLayout(false);

        }

    }
}
