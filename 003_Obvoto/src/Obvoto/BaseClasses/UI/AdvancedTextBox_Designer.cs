/*
 * Creates the text box, label and rich text box, wires their TextChanged handlers, and leaves only
 * the text box visible in a 200x30 control.
 */
using System.Windows.Forms;

namespace Obvoto.BaseClasses.UI
{
    public partial class AdvancedTextBox : UserControl
    {
        #region // Windows Form Designer generated code -------------------------------------

        private System.ComponentModel.IContainer components = null;
        private AdvancedRichTextBox richSpace;
        private TextBox textSpace;
        private Label labelSpace;

        private void InitializeComponent()
        {
            // Create controls

            textSpace = new TextBox();
            labelSpace = new Label();
            richSpace = new AdvancedRichTextBox();

            SuspendLayout();
            {
                // TextBox

                this.textSpace.BorderStyle = BorderStyle.None;
                this.textSpace.Location = new System.Drawing.Point(5, 5);
                this.textSpace.Margin = new System.Windows.Forms.Padding(0, 0, 0, 0);
                this.textSpace.Name = "textEdit";
                this.textSpace.ShortcutsEnabled = false;
                this.textSpace.Size = new System.Drawing.Size(71, 13);
                this.textSpace.TabIndex = 0;
                this.textSpace.TextChanged += new System.EventHandler(this.textBox_TextChanged);
                this.textSpace.ShortcutsEnabled = true;

                // labelSpace

                this.labelSpace.BackColor = System.Drawing.Color.Transparent;
                this.labelSpace.Location = new System.Drawing.Point(76, 5);
                this.labelSpace.Margin = new System.Windows.Forms.Padding(0, 0, 0, 0);
                this.labelSpace.Name = "labelEdit";
                this.labelSpace.Size = new System.Drawing.Size(49, 23);
                this.labelSpace.TabIndex = 1;
                this.labelSpace.Text = "labelEdit";
                this.labelSpace.UseMnemonic = false;
                this.labelSpace.Visible = false;
                this.labelSpace.TextChanged += new System.EventHandler(this.label_TextChanged);

                // richTextBox

                this.richSpace.BorderStyle = BorderStyle.None;
                this.richSpace.DetectUrls = false;
                this.richSpace.Location = new System.Drawing.Point(116, 5);
                this.richSpace.Margin = new System.Windows.Forms.Padding(0);
                this.richSpace.Multiline = false;
                this.richSpace.Name = "richEdit";
                this.richSpace.ScrollBars = RichTextBoxScrollBars.None;
                this.richSpace.ShortcutsEnabled = false;
                this.richSpace.Size = new System.Drawing.Size(74, 25);
                this.richSpace.TabIndex = 0;
                this.richSpace.Text = "";
                this.richSpace.Visible = false;
                this.richSpace.TextChanged += new System.EventHandler(this.textBox_TextChanged);

                // AdvancedTextBox

                this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
                this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
                this.BackColor = System.Drawing.SystemColors.Control;
                this.Controls.Add(labelSpace);
                this.Controls.Add(richSpace);
                this.Controls.Add(textSpace);                
                
                this.Name = "AdvancedTextBox";
                this.Size = new System.Drawing.Size(200, 30);
            }
            ResumeLayout(false);
            PerformLayout();
        }

        #endregion
    }
}
