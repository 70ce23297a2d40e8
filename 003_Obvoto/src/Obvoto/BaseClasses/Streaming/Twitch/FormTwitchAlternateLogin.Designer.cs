namespace Obvoto.BaseClasses.Streaming.Twitch
{
  partial class FormTwitchAlternateLogin
  {
    /// <summary>
    /// Required designer variable.
    /// </summary>
    private System.ComponentModel.IContainer components = null;

    /// <summary>
    /// Clean up any resources being used.
    /// </summary>
    /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
    protected override void Dispose(bool disposing)
    {
      if (disposing && (components != null))
      {
        components.Dispose();
      }
      base.Dispose(disposing);
    }

    #region Windows Form Designer generated code

    /// <summary>
    /// Required method for Designer support - do not modify
    /// the contents of this method with the code editor.
    /// </summary>
    private void InitializeComponent()
    {
      this.panel = new Obvoto.BaseClasses.UI.AdvancedTableLayoutPanel();
      this.buttonMoreInfo = new System.Windows.Forms.Button();
      this.pictureBoxBusy = new System.Windows.Forms.PictureBox();
      this.buttonCancel = new System.Windows.Forms.Button();
      this.panelBackground = new Obvoto.BaseClasses.UI.AdvancedTableLayoutPanel();
      this.labelTwoFactorAuthenticationToken = new System.Windows.Forms.Label();
      this.twoFactorAuthenticationToken = new System.Windows.Forms.TextBox();
      this.passwordBox = new System.Windows.Forms.TextBox();
      this.labelPassword = new System.Windows.Forms.Label();
      this.labelUserName = new System.Windows.Forms.Label();
      this.userNameBox = new System.Windows.Forms.TextBox();
      this.pictureBoxLogo = new System.Windows.Forms.PictureBox();
      this.buttonLogin = new System.Windows.Forms.Button();
      this.panel.SuspendLayout();
      ((System.ComponentModel.ISupportInitialize)(this.pictureBoxBusy)).BeginInit();
      this.panelBackground.SuspendLayout();
      ((System.ComponentModel.ISupportInitialize)(this.pictureBoxLogo)).BeginInit();
      this.SuspendLayout();
      // 
      // panel
      // 
      this.panel.AutoSize = true;
      this.panel.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
      this.panel.BackgroundImageLayout = System.Windows.Forms.ImageLayout.None;
      this.panel.ColumnCount = 6;
      this.panel.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Absolute, 10F));
      this.panel.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100F));
      this.panel.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
      this.panel.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
      this.panel.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
      this.panel.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Absolute, 10F));
      this.panel.Controls.Add(this.buttonMoreInfo, 1, 2);
      this.panel.Controls.Add(this.pictureBoxBusy, 2, 2);
      this.panel.Controls.Add(this.buttonCancel, 4, 2);
      this.panel.Controls.Add(this.panelBackground, 0, 0);
      this.panel.Controls.Add(this.buttonLogin, 3, 2);
      this.panel.Dock = System.Windows.Forms.DockStyle.Fill;
      this.panel.Location = new System.Drawing.Point(0, 0);
      this.panel.Margin = new System.Windows.Forms.Padding(0);
      this.panel.Name = "panel";
      this.panel.RowCount = 4;
      this.panel.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 100F));
      this.panel.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 10F));
      this.panel.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 25F));
      this.panel.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 10F));
      this.panel.Size = new System.Drawing.Size(332, 199);
      this.panel.TabIndex = 2;
      // 
      // buttonMoreInfo
      // 
      this.buttonMoreInfo.Anchor = System.Windows.Forms.AnchorStyles.Left;
      this.buttonMoreInfo.AutoSize = true;
      this.buttonMoreInfo.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
      this.buttonMoreInfo.Font = new System.Drawing.Font("Microsoft Sans Serif", 9F);
      this.buttonMoreInfo.Location = new System.Drawing.Point(10, 164);
      this.buttonMoreInfo.Margin = new System.Windows.Forms.Padding(0);
      this.buttonMoreInfo.MaximumSize = new System.Drawing.Size(500, 25);
      this.buttonMoreInfo.MinimumSize = new System.Drawing.Size(80, 25);
      this.buttonMoreInfo.Name = "buttonMoreInfo";
      this.buttonMoreInfo.Size = new System.Drawing.Size(80, 25);
      this.buttonMoreInfo.TabIndex = 31;
      this.buttonMoreInfo.Text = "help";
      this.buttonMoreInfo.UseMnemonic = false;
      this.buttonMoreInfo.UseVisualStyleBackColor = true;
      this.buttonMoreInfo.Click += new System.EventHandler(this.buttonMoreInfo_Click);
      // 
      // pictureBoxBusy
      // 
      this.pictureBoxBusy.Anchor = System.Windows.Forms.AnchorStyles.Right;
      this.pictureBoxBusy.BackColor = System.Drawing.Color.Transparent;
      this.pictureBoxBusy.Image = global::BaseClasses.Properties.Resources.busy16x16;
      this.pictureBoxBusy.Location = new System.Drawing.Point(138, 169);
      this.pictureBoxBusy.Margin = new System.Windows.Forms.Padding(0, 5, 3, 4);
      this.pictureBoxBusy.Name = "pictureBoxBusy";
      this.pictureBoxBusy.Size = new System.Drawing.Size(16, 16);
      this.pictureBoxBusy.SizeMode = System.Windows.Forms.PictureBoxSizeMode.CenterImage;
      this.pictureBoxBusy.TabIndex = 30;
      this.pictureBoxBusy.TabStop = false;
      this.pictureBoxBusy.Visible = false;
      // 
      // buttonCancel
      // 
      this.buttonCancel.Anchor = System.Windows.Forms.AnchorStyles.Right;
      this.buttonCancel.AutoSize = true;
      this.buttonCancel.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
      this.buttonCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
      this.buttonCancel.Font = new System.Drawing.Font("Microsoft Sans Serif", 9F);
      this.buttonCancel.Location = new System.Drawing.Point(242, 164);
      this.buttonCancel.Margin = new System.Windows.Forms.Padding(0);
      this.buttonCancel.MaximumSize = new System.Drawing.Size(500, 25);
      this.buttonCancel.MinimumSize = new System.Drawing.Size(80, 25);
      this.buttonCancel.Name = "buttonCancel";
      this.buttonCancel.Size = new System.Drawing.Size(80, 25);
      this.buttonCancel.TabIndex = 10;
      this.buttonCancel.Text = "Cancel";
      this.buttonCancel.UseMnemonic = false;
      this.buttonCancel.UseVisualStyleBackColor = true;
      this.buttonCancel.Click += new System.EventHandler(this.buttonCancel_Click);
      // 
      // panelBackground
      // 
      this.panelBackground.AutoSize = true;
      this.panelBackground.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
      this.panelBackground.BackColor = System.Drawing.Color.White;
      this.panelBackground.BackgroundImageLayout = System.Windows.Forms.ImageLayout.None;
      this.panelBackground.ColumnCount = 4;
      this.panel.SetColumnSpan(this.panelBackground, 6);
      this.panelBackground.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Absolute, 10F));
      this.panelBackground.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Absolute, 100F));
      this.panelBackground.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Absolute, 200F));
      this.panelBackground.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Absolute, 22F));
      this.panelBackground.Controls.Add(this.labelTwoFactorAuthenticationToken, 1, 3);
      this.panelBackground.Controls.Add(this.twoFactorAuthenticationToken, 2, 3);
      this.panelBackground.Controls.Add(this.passwordBox, 2, 2);
      this.panelBackground.Controls.Add(this.labelPassword, 1, 2);
      this.panelBackground.Controls.Add(this.labelUserName, 1, 1);
      this.panelBackground.Controls.Add(this.userNameBox, 2, 1);
      this.panelBackground.Controls.Add(this.pictureBoxLogo, 0, 0);
      this.panelBackground.Dock = System.Windows.Forms.DockStyle.Fill;
      this.panelBackground.Location = new System.Drawing.Point(0, 0);
      this.panelBackground.Margin = new System.Windows.Forms.Padding(0);
      this.panelBackground.Name = "panelBackground";
      this.panelBackground.RowCount = 6;
      this.panelBackground.RowStyles.Add(new System.Windows.Forms.RowStyle());
      this.panelBackground.RowStyles.Add(new System.Windows.Forms.RowStyle());
      this.panelBackground.RowStyles.Add(new System.Windows.Forms.RowStyle());
      this.panelBackground.RowStyles.Add(new System.Windows.Forms.RowStyle());
      this.panelBackground.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 10F));
      this.panelBackground.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 20F));
      this.panelBackground.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 20F));
      this.panelBackground.Size = new System.Drawing.Size(332, 154);
      this.panelBackground.TabIndex = 0;
      // 
      // labelTwoFactorAuthenticationToken
      // 
      this.labelTwoFactorAuthenticationToken.AutoSize = true;
      this.labelTwoFactorAuthenticationToken.Dock = System.Windows.Forms.DockStyle.Fill;
      this.labelTwoFactorAuthenticationToken.Location = new System.Drawing.Point(10, 118);
      this.labelTwoFactorAuthenticationToken.Margin = new System.Windows.Forms.Padding(0, 10, 0, 0);
      this.labelTwoFactorAuthenticationToken.Name = "labelTwoFactorAuthenticationToken";
      this.labelTwoFactorAuthenticationToken.Size = new System.Drawing.Size(100, 23);
      this.labelTwoFactorAuthenticationToken.TabIndex = 17;
      this.labelTwoFactorAuthenticationToken.Text = "Authentication Token";
      this.labelTwoFactorAuthenticationToken.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
      // 
      // twoFactorAuthenticationToken
      // 
      this.twoFactorAuthenticationToken.Dock = System.Windows.Forms.DockStyle.Fill;
      this.twoFactorAuthenticationToken.Location = new System.Drawing.Point(113, 118);
      this.twoFactorAuthenticationToken.Margin = new System.Windows.Forms.Padding(3, 10, 0, 0);
      this.twoFactorAuthenticationToken.Name = "twoFactorAuthenticationToken";
      this.twoFactorAuthenticationToken.PasswordChar = '*';
      this.twoFactorAuthenticationToken.Size = new System.Drawing.Size(197, 23);
      this.twoFactorAuthenticationToken.TabIndex = 16;
      this.twoFactorAuthenticationToken.UseSystemPasswordChar = true;
      // 
      // passwordBox
      // 
      this.passwordBox.AutoCompleteSource = System.Windows.Forms.AutoCompleteSource.CustomSource;
      this.passwordBox.Dock = System.Windows.Forms.DockStyle.Fill;
      this.passwordBox.Location = new System.Drawing.Point(113, 85);
      this.passwordBox.Margin = new System.Windows.Forms.Padding(3, 10, 0, 0);
      this.passwordBox.Name = "passwordBox";
      this.passwordBox.PasswordChar = '*';
      this.passwordBox.Size = new System.Drawing.Size(197, 23);
      this.passwordBox.TabIndex = 6;
      this.passwordBox.UseSystemPasswordChar = true;
      this.passwordBox.TextChanged += new System.EventHandler(this.textBox_TextChanged);
      // 
      // labelPassword
      // 
      this.labelPassword.AutoSize = true;
      this.labelPassword.Dock = System.Windows.Forms.DockStyle.Fill;
      this.labelPassword.Location = new System.Drawing.Point(10, 85);
      this.labelPassword.Margin = new System.Windows.Forms.Padding(0, 10, 0, 0);
      this.labelPassword.Name = "labelPassword";
      this.labelPassword.Size = new System.Drawing.Size(100, 23);
      this.labelPassword.TabIndex = 5;
      this.labelPassword.Text = "Password:";
      this.labelPassword.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
      // 
      // labelUserName
      // 
      this.labelUserName.AutoSize = true;
      this.labelUserName.Dock = System.Windows.Forms.DockStyle.Fill;
      this.labelUserName.Location = new System.Drawing.Point(10, 52);
      this.labelUserName.Margin = new System.Windows.Forms.Padding(0, 10, 0, 0);
      this.labelUserName.Name = "labelUserName";
      this.labelUserName.Size = new System.Drawing.Size(100, 23);
      this.labelUserName.TabIndex = 3;
      this.labelUserName.Text = "Username:";
      this.labelUserName.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
      // 
      // userNameBox
      // 
      this.userNameBox.AutoCompleteSource = System.Windows.Forms.AutoCompleteSource.CustomSource;
      this.userNameBox.Dock = System.Windows.Forms.DockStyle.Fill;
      this.userNameBox.Location = new System.Drawing.Point(113, 52);
      this.userNameBox.Margin = new System.Windows.Forms.Padding(3, 10, 0, 0);
      this.userNameBox.Name = "userNameBox";
      this.userNameBox.Size = new System.Drawing.Size(197, 23);
      this.userNameBox.TabIndex = 4;
      this.userNameBox.TextChanged += new System.EventHandler(this.textBox_TextChanged);
      // 
      // pictureBoxLogo
      // 
      this.pictureBoxLogo.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
      this.pictureBoxLogo.BackColor = System.Drawing.Color.White;
      this.panelBackground.SetColumnSpan(this.pictureBoxLogo, 4);
      this.pictureBoxLogo.Image = global::BaseClasses.Properties.Resources.connect_to_twitch;
      this.pictureBoxLogo.Location = new System.Drawing.Point(210, 10);
      this.pictureBoxLogo.Margin = new System.Windows.Forms.Padding(0, 10, 25, 0);
      this.pictureBoxLogo.Name = "pictureBoxLogo";
      this.pictureBoxLogo.Size = new System.Drawing.Size(97, 32);
      this.pictureBoxLogo.SizeMode = System.Windows.Forms.PictureBoxSizeMode.AutoSize;
      this.pictureBoxLogo.TabIndex = 15;
      this.pictureBoxLogo.TabStop = false;
      // 
      // buttonLogin
      // 
      this.buttonLogin.Anchor = System.Windows.Forms.AnchorStyles.Right;
      this.buttonLogin.AutoSize = true;
      this.buttonLogin.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
      this.buttonLogin.DialogResult = System.Windows.Forms.DialogResult.OK;
      this.buttonLogin.Enabled = false;
      this.buttonLogin.Font = new System.Drawing.Font("Microsoft Sans Serif", 9F);
      this.buttonLogin.Location = new System.Drawing.Point(157, 164);
      this.buttonLogin.Margin = new System.Windows.Forms.Padding(0, 0, 5, 0);
      this.buttonLogin.MaximumSize = new System.Drawing.Size(500, 25);
      this.buttonLogin.MinimumSize = new System.Drawing.Size(80, 25);
      this.buttonLogin.Name = "buttonLogin";
      this.buttonLogin.Size = new System.Drawing.Size(80, 25);
      this.buttonLogin.TabIndex = 9;
      this.buttonLogin.Text = "Sign In";
      this.buttonLogin.UseMnemonic = false;
      this.buttonLogin.UseVisualStyleBackColor = true;
      this.buttonLogin.Click += new System.EventHandler(this.buttonAdd_Click);
      // 
      // FormTwitchAlternateLogin
      // 
      this.AcceptButton = this.buttonLogin;
      this.AutoScaleDimensions = new System.Drawing.SizeF(7F, 15F);
      this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
      this.AutoSize = true;
      this.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
      this.CancelButton = this.buttonCancel;
      this.ClientSize = new System.Drawing.Size(332, 199);
      this.Controls.Add(this.panel);
      this.Font = new System.Drawing.Font("Microsoft Sans Serif", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
      this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
      this.MaximizeBox = false;
      this.MinimizeBox = false;
      this.Name = "FormTwitchAlternateLogin";
      this.ShowIcon = false;
      this.ShowInTaskbar = false;
      this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
      this.Text = "Connect to Twitch";
      this.panel.ResumeLayout(false);
      this.panel.PerformLayout();
      ((System.ComponentModel.ISupportInitialize)(this.pictureBoxBusy)).EndInit();
      this.panelBackground.ResumeLayout(false);
      this.panelBackground.PerformLayout();
      ((System.ComponentModel.ISupportInitialize)(this.pictureBoxLogo)).EndInit();
      this.ResumeLayout(false);
      this.PerformLayout();

    }

    #endregion

    private Obvoto.BaseClasses.UI.AdvancedTableLayoutPanel panel;
    private Obvoto.BaseClasses.UI.AdvancedTableLayoutPanel panelBackground;
    private System.Windows.Forms.Button buttonLogin;
    private System.Windows.Forms.Button buttonCancel;
    private System.Windows.Forms.Label labelUserName;
    private System.Windows.Forms.TextBox userNameBox;
    private System.Windows.Forms.TextBox passwordBox;
    private System.Windows.Forms.Label labelPassword;
    private System.Windows.Forms.PictureBox pictureBoxLogo;
    private System.Windows.Forms.Label labelTwoFactorAuthenticationToken;
    private System.Windows.Forms.TextBox twoFactorAuthenticationToken;
    private System.Windows.Forms.PictureBox pictureBoxBusy;
    private System.Windows.Forms.Button buttonMoreInfo;

  }
}
