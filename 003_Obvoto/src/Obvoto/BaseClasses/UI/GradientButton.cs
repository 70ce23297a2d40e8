/*
 * Draws a clickable control with a vertical colour gradient and centred text, with a separate look
 * for pressed, normal and disabled states. Mouse handlers flip a single selected flag, and the
 * colour and selection properties request a repaint, so every visual change flows through OnPaint.
 * In radio mode, pressing the button clears the selected flag on each button in its own attached
 * list. A pressed non-radio button clears itself again on left-button release.
 */
using System.Windows.Forms;
using System.Drawing;
using System;
using System.ComponentModel;
using System.Collections.Generic;
using System.Drawing.Drawing2D;

namespace Obvoto.BaseClasses.UI
{
    public class GradientButton : Control
    {
        #region private members

        private bool isSelected = false;
        private bool isRadio = false;
        private Color startColor = SystemColors.Control;
        private Color endColor = SystemColors.Control;
        private Color selectedColor = Color.Aqua;

        /// <summary>
        /// Buttons whose Selected flag is cleared when this button is pressed in radio mode; each
        /// button keeps its own list, so mutual exclusion needs every member attached to every
        /// other.
        /// </summary>
        private List<GradientButton> groupButtons = new List<GradientButton>();

        #endregion

        #region ctor

        public GradientButton()
        {
            BaseClasses.Signature.SignatureCheck signature = new Obvoto.BaseClasses.Signature.SignatureCheck();

            // ResizeRedraw is needed because the gradients are sized from Height; double buffering
            // plus painting only in WM_PAINT avoids flicker from a separate background erase.
            SetStyle(ControlStyles.ResizeRedraw, true);
            SetStyle(ControlStyles.OptimizedDoubleBuffer, true);
            SetStyle(ControlStyles.AllPaintingInWmPaint, true);
        }

        #endregion

        #region public methods
        /// <summary>
        /// Adding the same button twice only clears it twice, so duplicates do no harm.
        /// </summary>
        public void AttachGroupButton(GradientButton button)
        {
            groupButtons.Add(button);
        }
        #endregion

        #region public properties

        [DefaultValue(typeof(Color), "Control")]
        public Color EndColor
        {
            get { return this.endColor; }
            set
            {
                // Invalidating only on an actual change avoids needless repaints when the same
                // colour is reassigned; the other setters follow the same rule.
                if (this.endColor != value)
                {
                    this.endColor = value;
                    Invalidate();
                }
            }
        }

        [DefaultValue(typeof(Color), "Control")]
        public Color StartColor
        {
            get { return this.startColor; }
            set
            {
                if (this.startColor != value)
                {
                    this.startColor = value;
                    Invalidate();
                }
            }
        }

        [DefaultValue(typeof(Color), "Aqua")]
        public Color ForeColorSelected
        {
            get { return this.selectedColor; }
            set
            {
                if (this.selectedColor != value)
                {
                    this.selectedColor = value;
                    Invalidate();
                }
            }
        }

        [DefaultValue(false)]
        public bool IsRadioButton
        {
            get { return this.isRadio; }
            set
            {
                // No repaint is requested here because radio mode changes only how mouse-up is
                // handled, not how the control is drawn.
                if (this.isRadio != value)
                    this.isRadio = value;
            }
        }

        [DefaultValue(false)]
        public bool Selected
        {
            get { return this.isSelected; }
            set
            {
                if (this.isSelected != value)
                {
                    this.isSelected = value;
                    Invalidate();
                }
            }
        }

        #endregion

        #region protected events

        protected override void OnMouseDown(MouseEventArgs e)
        {
            if (e.Button == MouseButtons.Left)
            {
                isSelected = true;
                Invalidate();
            }

            // This runs for any mouse button, while the selection above is set only for the left
            // button.
            if (this.isRadio)
            {
                // Each button is cleared through the Selected property, so each one repaints
                // itself.
                foreach (GradientButton btn in groupButtons)
                    btn.Selected = false;
            }

            base.OnMouseDown(e);
        }

        protected override void OnMouseUp(MouseEventArgs e)
        {
            // Radio buttons stay selected after release until another button in their group is
            // pressed; ordinary buttons act as momentary pushes.
            if (this.isRadio == false)
            {
                if (e.Button == MouseButtons.Left)
                {
                    isSelected = false;
                    Invalidate();
                }
            }

            base.OnMouseUp(e);
        }

        protected override void OnTextChanged(EventArgs e)
        {
            base.OnTextChanged(e);
            Invalidate();
        }

        
        protected override void OnPaint(PaintEventArgs pe)
        {
            base.OnPaint(pe);
            // Each channel of StartColor is halved with integer division to get a darker shade,
            // e.g. (200, 101, 50) becomes (100, 50, 25).
            Color bottomGradientColor = Color.FromArgb(255, StartColor.R / 2, StartColor.G / 2, StartColor.B / 2);

            Brush textBrush;
            if (this.Enabled && isSelected)
            {
                textBrush = new SolidBrush(selectedColor);


                Brush selectedTopBrush = new SolidBrush(bottomGradientColor);

                System.Drawing.Drawing2D.LinearGradientBrush fillBrush = new System.Drawing.Drawing2D.LinearGradientBrush(
                       new Point(0, 0), new Point(0, 8), bottomGradientColor, EndColor);

                System.Drawing.Drawing2D.LinearGradientBrush reflectionBrush = new System.Drawing.Drawing2D.LinearGradientBrush(
                        new Point(0, 0), new Point(0, this.Height / 2), EndColor, bottomGradientColor);

                Rectangle buttonRect = this.ClientRectangle;
                Rectangle topRect = buttonRect;
                Rectangle reflectionRect = buttonRect;

                // With Height 40, the highlight band covers y 20 to 25 and the reflection starts
                // at y 22, running past the bottom edge where painting is clipped.
                topRect.Y = ClientRectangle.Height / 2;
                topRect.Height = 6;

                reflectionRect.Y = ClientRectangle.Height / 2 + 2;

                // Order matters: the dark base fills everything first, then the band and
                // reflection are painted over it.
                pe.Graphics.FillRectangle(selectedTopBrush, buttonRect); ;
                pe.Graphics.FillRectangle(fillBrush, topRect);
                pe.Graphics.FillRectangle(reflectionBrush, reflectionRect);

                selectedTopBrush.Dispose();
                fillBrush.Dispose();
                reflectionBrush.Dispose();
            }
            else if (this.Enabled == true)
            {
                
                textBrush = new SolidBrush(this.ForeColor);
                System.Drawing.Drawing2D.LinearGradientBrush fillBrush = new System.Drawing.Drawing2D.LinearGradientBrush(
                    new Point(0, 0), new Point(0, this.Height), StartColor, EndColor);

                pe.Graphics.FillRectangle(fillBrush, this.ClientRectangle);
                fillBrush.Dispose();
            }
            else
            {
                // Alpha 80 of 255 draws the text faded while keeping the ForeColor hue.
                textBrush = new SolidBrush(Color.FromArgb(80, ForeColor.R, ForeColor.G, ForeColor.B));

                Rectangle buttonRect = this.ClientRectangle;

                System.Drawing.Drawing2D.LinearGradientBrush fillBrush = new System.Drawing.Drawing2D.LinearGradientBrush(
                    new Point(0, 0), new Point(0, this.Height), StartColor, bottomGradientColor);

                pe.Graphics.FillRectangle(fillBrush, buttonRect); ;
                fillBrush.Dispose();
            }

            SizeF textSize = pe.Graphics.MeasureString(Text, Font);
            // The text is centred by halving the leftover space, e.g. Width 100 and text width 40
            // give X = 30.
            PointF drawPoint = new PointF((Width - textSize.Width) / 2, (Height - textSize.Height) / 2);
            // Shifting the text one pixel right and down gives a pressed look; this also happens
            // when the control is disabled but still selected.
            if (isSelected)
            {
                drawPoint.X += 1;
                drawPoint.Y += 1;
            }
            pe.Graphics.TextRenderingHint = System.Drawing.Text.TextRenderingHint.AntiAlias;
            pe.Graphics.DrawString(Text, Font, textBrush, drawPoint);
            // The text brush is created in one of the three branches above, so it is disposed once
            // here after drawing.
            textBrush.Dispose();
        }

        #endregion
    }
}
