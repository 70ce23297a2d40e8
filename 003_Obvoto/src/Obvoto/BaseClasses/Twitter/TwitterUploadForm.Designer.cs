namespace Obvoto.BaseClasses.Twitter
{
    partial class TwitterUploadForm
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
            this.panelAddAccount = new System.Windows.Forms.Panel();
            this.obvotoButton1 = new Obvoto.BaseClasses.UI.AdvancedTableLayoutPanel();
            this.buttonCancel = new System.Windows.Forms.Button();
            this.textBoxMessage = new System.Windows.Forms.TextBox();
            this.buttonUpload = new System.Windows.Forms.Button();
            this.comboBoxAccessToken = new System.Windows.Forms.ComboBox();
            this.buttonAccountRemove = new System.Windows.Forms.Button();
            this.labelMessage = new System.Windows.Forms.Label();
            this.buttonAccountAdd = new System.Windows.Forms.Button();
            this.labelAccount = new System.Windows.Forms.Label();
            this.comboBoxProvider = new System.Windows.Forms.ComboBox();
            this.labelBlank = new System.Windows.Forms.Label();
            this.labelProvider = new System.Windows.Forms.Label();
            this.labelRemainingChars = new System.Windows.Forms.Label();
            this.pictureBox1 = new System.Windows.Forms.PictureBox();
            this.labelheaderText = new System.Windows.Forms.Label();
            this.checkBoxReUpload = new System.Windows.Forms.CheckBox();
            this.obvotoButton1.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).BeginInit();
            this.pictureBox1.SuspendLayout();
            this.SuspendLayout();
            // 
            // panelAddAccount
            // 
            this.panelAddAccount.BackColor = System.Drawing.SystemColors.Control;
            this.panelAddAccount.Dock = System.Windows.Forms.DockStyle.Fill;
            this.panelAddAccount.Location = new System.Drawing.Point(0, 0);
            this.panelAddAccount.Margin = new System.Windows.Forms.Padding(0);
            this.panelAddAccount.Name = "panelAddAccount";
            this.panelAddAccount.Size = new System.Drawing.Size(555, 355);
            this.panelAddAccount.TabIndex = 1;
            // 
            // obvotoButton1
            // 
            this.obvotoButton1.BackColor = System.Drawing.Color.Transparent;
            this.obvotoButton1.BackgroundImageLayout = System.Windows.Forms.ImageLayout.None;
            this.obvotoButton1.ColumnCount = 9;
            this.obvotoButton1.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Absolute, 10F));
            this.obvotoButton1.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Absolute, 106F));
            this.obvotoButton1.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Absolute, 6F));
            this.obvotoButton1.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Absolute, 211F));
            this.obvotoButton1.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Absolute, 6F));
            this.obvotoButton1.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Absolute, 100F));
            this.obvotoButton1.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Absolute, 6F));
            this.obvotoButton1.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Absolute, 100F));
            this.obvotoButton1.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Absolute, 10F));
            this.obvotoButton1.Controls.Add(this.buttonCancel, 7, 9);
            this.obvotoButton1.Controls.Add(this.textBoxMessage, 3, 6);
            this.obvotoButton1.Controls.Add(this.buttonUpload, 5, 9);
            this.obvotoButton1.Controls.Add(this.comboBoxAccessToken, 3, 2);
            this.obvotoButton1.Controls.Add(this.buttonAccountRemove, 7, 2);
            this.obvotoButton1.Controls.Add(this.labelMessage, 1, 6);
            this.obvotoButton1.Controls.Add(this.buttonAccountAdd, 5, 2);
            this.obvotoButton1.Controls.Add(this.labelAccount, 1, 2);
            this.obvotoButton1.Controls.Add(this.comboBoxProvider, 3, 4);
            this.obvotoButton1.Controls.Add(this.labelBlank, 1, 8);
            this.obvotoButton1.Controls.Add(this.labelProvider, 1, 4);
            this.obvotoButton1.Controls.Add(this.labelRemainingChars, 3, 9);
            this.obvotoButton1.Controls.Add(this.pictureBox1, 0, 0);
            this.obvotoButton1.Controls.Add(this.checkBoxReUpload, 5, 4);
            this.obvotoButton1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.obvotoButton1.Location = new System.Drawing.Point(0, 0);
            this.obvotoButton1.Margin = new System.Windows.Forms.Padding(0);
            this.obvotoButton1.Name = "obvotoButton1";
            this.obvotoButton1.RowCount = 11;
            this.obvotoButton1.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 45F));
            this.obvotoButton1.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 10F));
            this.obvotoButton1.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 23F));
            this.obvotoButton1.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 6F));
            this.obvotoButton1.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 23F));
            this.obvotoButton1.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 6F));
            this.obvotoButton1.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 23F));
            this.obvotoButton1.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 157F));
            this.obvotoButton1.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 7F));
            this.obvotoButton1.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 23F));
            this.obvotoButton1.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 7F));
            this.obvotoButton1.Size = new System.Drawing.Size(555, 330);
            this.obvotoButton1.TabIndex = 0;
            // 
            // buttonCancel
            // 
            this.buttonCancel.AutoSize = true;
            this.buttonCancel.Dock = System.Windows.Forms.DockStyle.Fill;
            this.buttonCancel.Font = new System.Drawing.Font("Microsoft Sans Serif", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.buttonCancel.Location = new System.Drawing.Point(445, 325);
            this.buttonCancel.Margin = new System.Windows.Forms.Padding(0);
            this.buttonCancel.Name = "buttonCancel";
            this.buttonCancel.Size = new System.Drawing.Size(100, 23);
            this.buttonCancel.TabIndex = 12;
            this.buttonCancel.Text = "$BtnCancel$";
            this.buttonCancel.UseVisualStyleBackColor = true;
            this.buttonCancel.Click += new System.EventHandler(this.buttonCancel_Click);
            // 
            // textBoxMessage
            // 
            this.obvotoButton1.SetColumnSpan(this.textBoxMessage, 5);
            this.textBoxMessage.Dock = System.Windows.Forms.DockStyle.Fill;
            this.textBoxMessage.Font = new System.Drawing.Font("Microsoft Sans Serif", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.textBoxMessage.Location = new System.Drawing.Point(122, 138);
            this.textBoxMessage.Margin = new System.Windows.Forms.Padding(0);
            this.textBoxMessage.MaxLength = 140;
            this.textBoxMessage.Multiline = true;
            this.textBoxMessage.Name = "textBoxMessage";
            this.obvotoButton1.SetRowSpan(this.textBoxMessage, 2);
            this.textBoxMessage.Size = new System.Drawing.Size(423, 180);
            this.textBoxMessage.TabIndex = 8;
            this.textBoxMessage.TextChanged += new System.EventHandler(this.textBoxMessage_TextChanged);
            // 
            // buttonUpload
            // 
            this.buttonUpload.AutoSize = true;
            this.buttonUpload.Dock = System.Windows.Forms.DockStyle.Fill;
            this.buttonUpload.Font = new System.Drawing.Font("Microsoft Sans Serif", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.buttonUpload.Location = new System.Drawing.Point(339, 325);
            this.buttonUpload.Margin = new System.Windows.Forms.Padding(0);
            this.buttonUpload.Name = "buttonUpload";
            this.buttonUpload.Size = new System.Drawing.Size(100, 23);
            this.buttonUpload.TabIndex = 11;
            this.buttonUpload.Text = "$BtnUpload$";
            this.buttonUpload.UseVisualStyleBackColor = true;
            this.buttonUpload.Click += new System.EventHandler(this.buttonUpload_Click);
            // 
            // comboBoxAccessToken
            // 
            this.comboBoxAccessToken.Dock = System.Windows.Forms.DockStyle.Fill;
            this.comboBoxAccessToken.DropDownHeight = 200;
            this.comboBoxAccessToken.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.comboBoxAccessToken.Font = new System.Drawing.Font("Microsoft Sans Serif", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.comboBoxAccessToken.FormattingEnabled = true;
            this.comboBoxAccessToken.IntegralHeight = false;
            this.comboBoxAccessToken.Location = new System.Drawing.Point(122, 80);
            this.comboBoxAccessToken.Margin = new System.Windows.Forms.Padding(0);
            this.comboBoxAccessToken.Name = "comboBoxAccessToken";
            this.comboBoxAccessToken.Size = new System.Drawing.Size(211, 23);
            this.comboBoxAccessToken.TabIndex = 1;
            this.comboBoxAccessToken.SelectedIndexChanged += new System.EventHandler(this.comboBoxAccessToken_SelectedIndexChanged);
            // 
            // buttonAccountRemove
            // 
            this.buttonAccountRemove.AutoSize = true;
            this.buttonAccountRemove.Dock = System.Windows.Forms.DockStyle.Fill;
            this.buttonAccountRemove.Font = new System.Drawing.Font("Microsoft Sans Serif", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.buttonAccountRemove.Location = new System.Drawing.Point(445, 80);
            this.buttonAccountRemove.Margin = new System.Windows.Forms.Padding(0);
            this.buttonAccountRemove.Name = "buttonAccountRemove";
            this.buttonAccountRemove.Size = new System.Drawing.Size(100, 23);
            this.buttonAccountRemove.TabIndex = 3;
            this.buttonAccountRemove.Text = "$BtnRemove$";
            this.buttonAccountRemove.UseVisualStyleBackColor = true;
            this.buttonAccountRemove.Click += new System.EventHandler(this.buttonAccountRemove_Click);
            // 
            // labelMessage
            // 
            this.labelMessage.AutoSize = true;
            this.labelMessage.Dock = System.Windows.Forms.DockStyle.Fill;
            this.labelMessage.Font = new System.Drawing.Font("Microsoft Sans Serif", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.labelMessage.Location = new System.Drawing.Point(10, 138);
            this.labelMessage.Margin = new System.Windows.Forms.Padding(0);
            this.labelMessage.Name = "labelMessage";
            this.labelMessage.Size = new System.Drawing.Size(106, 23);
            this.labelMessage.TabIndex = 7;
            this.labelMessage.Text = "$LBLMessage$";
            this.labelMessage.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // buttonAccountAdd
            // 
            this.buttonAccountAdd.AutoSize = true;
            this.buttonAccountAdd.Dock = System.Windows.Forms.DockStyle.Fill;
            this.buttonAccountAdd.Font = new System.Drawing.Font("Microsoft Sans Serif", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.buttonAccountAdd.Location = new System.Drawing.Point(339, 80);
            this.buttonAccountAdd.Margin = new System.Windows.Forms.Padding(0);
            this.buttonAccountAdd.Name = "buttonAccountAdd";
            this.buttonAccountAdd.Size = new System.Drawing.Size(100, 23);
            this.buttonAccountAdd.TabIndex = 2;
            this.buttonAccountAdd.Text = "$BtnAdd$";
            this.buttonAccountAdd.UseVisualStyleBackColor = true;
            this.buttonAccountAdd.Click += new System.EventHandler(this.buttonAccountAdd_Click);
            // 
            // labelAccount
            // 
            this.labelAccount.AutoSize = true;
            this.labelAccount.Dock = System.Windows.Forms.DockStyle.Fill;
            this.labelAccount.Font = new System.Drawing.Font("Microsoft Sans Serif", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.labelAccount.Location = new System.Drawing.Point(10, 80);
            this.labelAccount.Margin = new System.Windows.Forms.Padding(0);
            this.labelAccount.Name = "labelAccount";
            this.labelAccount.Size = new System.Drawing.Size(106, 23);
            this.labelAccount.TabIndex = 0;
            this.labelAccount.Text = "$LBLAccount$";
            this.labelAccount.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // comboBoxProvider
            // 
            this.comboBoxProvider.Dock = System.Windows.Forms.DockStyle.Fill;
            this.comboBoxProvider.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.comboBoxProvider.Font = new System.Drawing.Font("Microsoft Sans Serif", 9F);
            this.comboBoxProvider.FormattingEnabled = true;
            this.comboBoxProvider.Location = new System.Drawing.Point(122, 109);
            this.comboBoxProvider.Margin = new System.Windows.Forms.Padding(0);
            this.comboBoxProvider.Name = "comboBoxProvider";
            this.comboBoxProvider.Size = new System.Drawing.Size(211, 23);
            this.comboBoxProvider.TabIndex = 5;
            this.comboBoxProvider.SelectedIndexChanged += new System.EventHandler(this.comboBoxProvider_SelectedIndexChanged);
            // 
            // labelBlank
            // 
            this.labelBlank.Dock = System.Windows.Forms.DockStyle.Fill;
            this.labelBlank.Font = new System.Drawing.Font("Microsoft Sans Serif", 6.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.labelBlank.Location = new System.Drawing.Point(10, 318);
            this.labelBlank.Margin = new System.Windows.Forms.Padding(0);
            this.labelBlank.Name = "labelBlank";
            this.labelBlank.Size = new System.Drawing.Size(106, 7);
            this.labelBlank.TabIndex = 9;
            this.labelBlank.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // labelProvider
            // 
            this.labelProvider.AutoSize = true;
            this.labelProvider.Dock = System.Windows.Forms.DockStyle.Fill;
            this.labelProvider.Font = new System.Drawing.Font("Microsoft Sans Serif", 9F);
            this.labelProvider.Location = new System.Drawing.Point(13, 109);
            this.labelProvider.Name = "labelProvider";
            this.labelProvider.Size = new System.Drawing.Size(100, 23);
            this.labelProvider.TabIndex = 4;
            this.labelProvider.Text = "$LBLProvider$";
            this.labelProvider.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // labelRemainingChars
            // 
            this.labelRemainingChars.AutoSize = true;
            this.labelRemainingChars.Dock = System.Windows.Forms.DockStyle.Fill;
            this.labelRemainingChars.Font = new System.Drawing.Font("Microsoft Sans Serif", 9F);
            this.labelRemainingChars.Location = new System.Drawing.Point(122, 325);
            this.labelRemainingChars.Margin = new System.Windows.Forms.Padding(0);
            this.labelRemainingChars.Name = "labelRemainingChars";
            this.labelRemainingChars.Size = new System.Drawing.Size(211, 23);
            this.labelRemainingChars.TabIndex = 10;
            this.labelRemainingChars.Text = "$LBLRemainingChars$";
            this.labelRemainingChars.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // pictureBox1
            // 
            this.obvotoButton1.SetColumnSpan(this.pictureBox1, 9);
            this.pictureBox1.Controls.Add(this.labelheaderText);
            this.pictureBox1.Image = global::BaseClasses.Properties.Resources.bus;
            this.pictureBox1.Location = new System.Drawing.Point(0, 0);
            this.pictureBox1.Margin = new System.Windows.Forms.Padding(0);
            this.pictureBox1.Name = "pictureBox1";
            this.pictureBox1.Size = new System.Drawing.Size(555, 45);
            this.pictureBox1.SizeMode = System.Windows.Forms.PictureBoxSizeMode.Zoom;
            this.pictureBox1.TabIndex = 0;
            this.pictureBox1.TabStop = false;
            // 
            // labelheaderText
            // 
            this.labelheaderText.AutoSize = true;
            this.labelheaderText.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.labelheaderText.ForeColor = System.Drawing.Color.White;
            this.labelheaderText.Location = new System.Drawing.Point(135, 12);
            this.labelheaderText.Name = "labelheaderText";
            this.labelheaderText.Size = new System.Drawing.Size(156, 20);
            this.labelheaderText.TabIndex = 0;
            this.labelheaderText.Text = "$LBLHeaderText$";
            // 
            // checkBoxReUpload
            // 
            this.checkBoxReUpload.AutoSize = true;
            this.checkBoxReUpload.Location = new System.Drawing.Point(342, 112);
            this.checkBoxReUpload.Name = "checkBoxReUpload";
            this.checkBoxReUpload.Size = new System.Drawing.Size(86, 17);
            this.checkBoxReUpload.TabIndex = 6;
            this.checkBoxReUpload.Text = "$UIReUpload$";
            this.checkBoxReUpload.UseVisualStyleBackColor = true;
            // 
            // TwitterUploadForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
            this.BackColor = System.Drawing.SystemColors.Control;
            this.ClientSize = new System.Drawing.Size(555, 330);
            this.Controls.Add(this.obvotoButton1);
            this.Controls.Add(this.panelAddAccount);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "TwitterUploadForm";
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.SizeGripStyle = System.Windows.Forms.SizeGripStyle.Hide;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "$FormBroadcastText$";
            this.obvotoButton1.ResumeLayout(false);
            this.obvotoButton1.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).EndInit();
            this.pictureBox1.ResumeLayout(false);
            this.pictureBox1.PerformLayout();
            this.ResumeLayout(false);

        }

        #endregion

        private UI.AdvancedTableLayoutPanel obvotoButton1;
        private System.Windows.Forms.Button buttonCancel;
        private System.Windows.Forms.TextBox textBoxMessage;
        private System.Windows.Forms.Button buttonUpload;
        private System.Windows.Forms.ComboBox comboBoxAccessToken;
        private System.Windows.Forms.Button buttonAccountRemove;
        private System.Windows.Forms.Label labelMessage;
        private System.Windows.Forms.Button buttonAccountAdd;
        private System.Windows.Forms.Label labelAccount;
        private System.Windows.Forms.PictureBox pictureBox1;
        private System.Windows.Forms.Panel panelAddAccount;
        private System.Windows.Forms.ComboBox comboBoxProvider;
        private System.Windows.Forms.Label labelProvider;
        private System.Windows.Forms.Label labelRemainingChars;
        private System.Windows.Forms.Label labelBlank;
        private System.Windows.Forms.Label labelheaderText;
        private System.Windows.Forms.CheckBox checkBoxReUpload;

    }
}
