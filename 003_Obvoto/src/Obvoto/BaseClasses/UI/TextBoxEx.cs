/*
 * A TextBox that draws SuggestionText in SuggestionColor while its own Text is empty.
 * UpdateUserPaint turns the UserPaint style on only when Text is empty and SuggestionText is not,
 * and off otherwise. It runs when the control is created, when Text changes and when
 * SuggestionText changes. While UserPaint is on, OnPaint draws the suggestion with alignment flags
 * taken from TextAlign, RightToLeft and Multiline.
 */
namespace Obvoto.BaseClasses.UI
{
    using Obvoto.BaseClasses.Signature;
    using System;
    using System.ComponentModel;
    using System.Drawing;
    using System.Windows.Forms;

    public class TextBoxEx : TextBox
    {
        /// <summary>
        /// True only while the UserPaint style is set and the suggestion is being drawn by OnPaint.
        /// </summary>
        private bool userPaint;
        private string suggestionText = "";
        private Color suggestionColor = Color.Gray;

        public TextBoxEx()
        {
            SignatureCheck check = new SignatureCheck();
        }

        protected override void OnCreateControl()
        {
            base.OnCreateControl();
            this.UpdateUserPaint();
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            Graphics graphics = e.Graphics;
            if (graphics != null && this.userPaint)
            {
                // The flags follow the box's own layout: a right-aligned, single-line box gets
                // Right, VerticalCenter and SingleLine added to TextBoxControl.
                TextFormatFlags flags = TextFormatFlags.TextBoxControl;
                switch (this.TextAlign)
                {
                    case HorizontalAlignment.Left:
                        flags |= TextFormatFlags.Default;
                        break;

                    case HorizontalAlignment.Center:
                        flags |= TextFormatFlags.HorizontalCenter;
                        break;

                    case HorizontalAlignment.Right:
                        flags |= TextFormatFlags.Right;
                        break;
                }
                flags |= TextFormatFlags.VerticalCenter;
                if (RightToLeft.Yes == this.RightToLeft)
                {
                    flags |= TextFormatFlags.RightToLeft;
                }
                if (!this.Multiline)
                {
                    flags |= TextFormatFlags.SingleLine;
                }
                Rectangle clientRectangle = base.ClientRectangle;
                // Moves the drawing rectangle two pixels left of the client area's left edge.
                clientRectangle.X -= 2;
                TextRenderer.DrawText(e.Graphics, this.SuggestionText, this.Font, clientRectangle, this.suggestionColor, base.BackColor, flags);
            }
            // Called after drawing, so handlers of the Paint event draw over the suggestion.
            base.OnPaint(e);
        }

        protected override bool ProcessCmdKey(ref Message msg, Keys keyData)
        {
            // For a read-only box, returning false skips the base handling of these four Ctrl
            // chords.
            if (this.ReadOnly)
            {
                switch (keyData)
                {
                    case (Keys.R | Keys.Control):
                    case (Keys.L | Keys.Control):
                    case (Keys.E | Keys.Control):
                    case (Keys.J | Keys.Control):
                        return false;
                }
            }
            return base.ProcessCmdKey(ref msg, keyData);
        }

        protected override void OnTextChanged(EventArgs e)
        {
            base.OnTextChanged(e);
            this.UpdateUserPaint();
        }

        private void UpdateUserPaint()
        {
            // Before the handle exists this returns early; the call in OnCreateControl brings the
            // style up to date once the control is created.
            if (!base.Created)
            {
                return;
            }
            bool paint = string.IsNullOrEmpty(this.Text) && !string.IsNullOrEmpty(this.SuggestionText);
            // Leaving early when the mode is unchanged avoids resetting the style and repainting
            // on every keystroke.
            if (paint == this.userPaint)
            {
                return;
            }
            this.userPaint = paint;
            this.SetStyle(ControlStyles.UserPaint, this.userPaint);
            this.Invalidate();
        }

        [DefaultValue(""), Description("Suggestion text"), Category("Suggestions")]
        public string SuggestionText
        {
            get
            {
                return this.suggestionText;
            }
            set
            {
                if (this.suggestionText != value)
                {
                    this.suggestionText = value;
                    this.UpdateUserPaint();
                    // Covers a change from one non-empty suggestion to another, for example "A" to
                    // "B", which leaves the mode unchanged, so UpdateUserPaint does not repaint.
                    if (this.userPaint)
                    {
                        this.Invalidate();
                    }
                }
            }
        }

        [DefaultValue(typeof(Color), "Gray"), Description("Suggestion text color"), Category("Suggestions")]
        public Color SuggestionColor
        {
            get
            {
                return this.suggestionColor;
            }
            set
            {
                this.suggestionColor = value;
                // A new color repaints only while the suggestion is on screen.
                if (this.userPaint)
                {
                    this.Invalidate();
                }
            }
        }
    }
}
