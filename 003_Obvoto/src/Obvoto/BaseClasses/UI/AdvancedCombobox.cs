/*
 * Draws a combo box whose items can carry icons, painting both the closed box and each drop-down
 * entry itself. The mouse overrides track a hover or pressed look in cbState and call Invalidate,
 * and OnPaint turns that state into a themed button background, a drop-down arrow, and the
 * selected item's icon and text. OnDrawItem paints each list entry. Both paint paths call
 * HasIcons, so text is indented only when at least one item has an icon. Items whose type is not
 * exactly AdvancedComboBoxItem get no custom drawing.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.Windows.Forms.VisualStyles;

namespace Obvoto.BaseClasses.UI {
    /// <summary>
    /// Combobox that can contain items with icons. It also holds to the standard Windows theme painting.
    /// </summary>
    public class AdvancedComboBox : ComboBox
    {
        /// <summary>
        /// State shared by the mouse handlers and OnPaint; it starts as Normal.
        /// </summary>
        private ComboBoxState cbState = ComboBoxState.Normal;

        public AdvancedComboBox() {
            new Obvoto.BaseClasses.Signature.SignatureCheck();
            // OwnerDrawFixed makes the control raise OnDrawItem for every list entry at a single
            // height, while UserPaint sends painting of the closed box through OnPaint.
            DrawMode = DrawMode.OwnerDrawFixed;
            DoubleBuffered = true;
            FlatStyle = FlatStyle.System;
            SetStyle(ControlStyles.UserPaint |
              ControlStyles.SupportsTransparentBackColor |
              ControlStyles.AllPaintingInWmPaint |
              ControlStyles.OptimizedDoubleBuffer, true);
        }

        protected override void OnMouseEnter(EventArgs e) {
            base.OnMouseEnter(e);
            // A Pressed state is left alone, so re-entering during a held drag keeps the pressed
            // look.
            if (cbState != ComboBoxState.Hot && cbState != ComboBoxState.Pressed) {
                cbState = ComboBoxState.Hot;
                Invalidate();
            }
        }

        protected override void OnMouseLeave(EventArgs e) {
            base.OnMouseLeave(e);

            if (cbState != ComboBoxState.Normal) {
                cbState = ComboBoxState.Normal;
                Invalidate();
            }
        }

        protected override void OnMouseDown(MouseEventArgs e) {
            base.OnMouseDown(e);

            if (e.Button != MouseButtons.Left) {
                return;
            }

            if (cbState != ComboBoxState.Pressed) {
                cbState = ComboBoxState.Pressed;
                Invalidate();
            }
        }

        protected override void OnMouseUp(MouseEventArgs e) {
            base.OnMouseUp(e);

            if (e.Button != MouseButtons.Left) {
                return;
            }

            // Pressed falls back to Normal, and OnMouseEnter then turns Normal into Hot and
            // repaints; that call also raises the MouseEnter event.
            if (cbState == ComboBoxState.Pressed) {
                cbState = ComboBoxState.Normal;
            }
            OnMouseEnter(e);
        }

        protected override void OnMouseMove(MouseEventArgs e) {
            base.OnMouseMove(e);

            // Only a drag with the left button held that leaves the client area while pressed
            // resets the look, through OnMouseLeave, which also raises MouseLeave.
            if ((e.Button & MouseButtons.Left) != MouseButtons.Left) {
                return;
            }

            if (ClientRectangle.Contains(e.Location)) {
                return;
            }

            if (cbState == ComboBoxState.Pressed) {
                OnMouseLeave(e);
            }

        }

        protected override void OnDrawItem(DrawItemEventArgs e) {
            // The exact type comparison excludes subclasses, and an index of -1 means there is no
            // item to draw.
            if (e.Index >= 0 && typeof(AdvancedComboBoxItem) == Items[e.Index].GetType()) {
                AdvancedComboBoxItem ai = (AdvancedComboBoxItem)Items[e.Index];

                if (ai.Enabled) {
                    // Disabled items skip the background, so they never show the selection
                    // highlight.
                    e.DrawBackground();
                }

                if (ai.Icon != null) {
                    // The same offset centres the icon vertically and insets it horizontally: a
                    // row 20 high with a 16-high icon gives w = 2, so the icon sits at (X+2, Y+2).
                    int w = (e.Bounds.Height - ai.Icon.Height) / 2;
                    e.Graphics.DrawIcon(
                      ai.Icon,
                      e.Bounds.Location.X + w,
                      e.Bounds.Location.Y + w);
                }

                Rectangle boundary = e.Bounds;
                // Text moves right by one row height whenever any item has an icon, so entries
                // without one still line up with those that have one.
                if (HasIcons()) {
                    boundary.X += e.Bounds.Height;
                    boundary.Width -= e.Bounds.Height;
                }

                StringFormat sf = new StringFormat();
                sf.Trimming = StringTrimming.EllipsisCharacter;
                sf.FormatFlags = StringFormatFlags.LineLimit;
                sf.LineAlignment = StringAlignment.Center;

                var brush = ai.Enabled ? new SolidBrush(e.ForeColor) : Brushes.LightSlateGray;
                e.Graphics.DrawString(
                      ai.Text,
                      e.Font,
                      brush,
                      boundary,
                      sf);
                sf.Dispose();

                // The brush is disposed only here because the enabled branch created it;
                // LightSlateGray is a shared system brush.
                if (ai.Enabled) {
                    e.DrawFocusRectangle();
                    brush.Dispose();
                }
            }
            base.OnDrawItem(e);
        }

        protected override void OnPaint(PaintEventArgs e) {
            base.OnPaint(e);

            Rectangle baseRect = ClientRectangle;

            int penWidth = 1;
            int offset = 1;

            Rectangle backgroundRect = baseRect;

            // Inflate(1, 1) grows each side by a pixel: a 100x21 client area becomes a 102x23
            // rectangle at (-1, -1).
            backgroundRect.Inflate(penWidth, offset);

            PushButtonState pbState = PushButtonState.Normal;

            // A disabled control overrides any tracked mouse state.
            if (!Enabled) {
                pbState = PushButtonState.Disabled;
            } else if (cbState == ComboBoxState.Disabled) {
                pbState = PushButtonState.Disabled;
            } else if (cbState == ComboBoxState.Pressed) {
                pbState = PushButtonState.Pressed;
            } else if (cbState == ComboBoxState.Hot) {
                pbState = PushButtonState.Hot;
            }

            ButtonRenderer.DrawButton(e.Graphics, backgroundRect, pbState);

            // With a scroll bar width of 17 and a client right edge of 120, the arrow strip starts
            // at x = 105, is 13 wide and ends at 118.
            Rectangle buttonRect =
              new Rectangle(
                ClientRectangle.Right - SystemInformation.VerticalScrollBarWidth + 2,
                ClientRectangle.Top,
                SystemInformation.VerticalScrollBarWidth - 4,
                ClientRectangle.Height
              );

            bool success = false;
            try {
                // If creating or drawing with the renderer throws, for example when visual styles
                // are not enabled, success stays false and DrawArrow draws the arrow instead.
                var visualRenderer = new VisualStyleRenderer(fi.bra(8846), 7, 1);
                visualRenderer.DrawBackground(e.Graphics, buttonRect);
                success = true;
            } catch (Exception) {
            }
            if (!success) 
            {
                DrawArrow(e.Graphics, buttonRect);
            }

            if (SelectedIndex >= 0 && typeof(AdvancedComboBoxItem) == Items[SelectedIndex].GetType()) {
                AdvancedComboBoxItem ai = (AdvancedComboBoxItem)Items[SelectedIndex];
                int height = GetItemHeight(SelectedIndex);

                int width = height;
                if (ai.Icon != null) {
                    // The icon is scaled to the item height and keeps its aspect ratio: a 32x32
                    // icon in a 16-high item gives a width of 16. Without an icon, the area is a
                    // square of the item height.
                    width = ai.Icon.Width * height / ai.Icon.Height;
                }

                int x = ClientRectangle.Left + 2;
                int y = (ClientRectangle.Height - height) / 2;

                Rectangle imageRect = new Rectangle(x, y, width, height);
                // Shrinks the image area by one pixel on each side.
                imageRect.Inflate(-1, -1);

                if (ai.Icon != null) {
                    e.Graphics.DrawIcon(ai.Icon, imageRect);
                }

                // The text moves past the image area even when the selected item has no icon, as
                // long as any item has one, which matches the list layout.
                if (HasIcons()) {
                    x = imageRect.Right;
                }

                // The text width runs up to the left edge of the arrow strip.
                RectangleF textRect =
                    new RectangleF(
                      x,
                      y,
                      buttonRect.Left - x,
                      Height);

                StringFormat sf = new StringFormat();
                sf.Trimming = StringTrimming.EllipsisCharacter;
                sf.FormatFlags = StringFormatFlags.LineLimit;

                var textBrush = new SolidBrush(ForeColor);
                e.Graphics.DrawString(ai.Text, Font, textBrush, textRect, sf);
                textBrush.Dispose();
                sf.Dispose();
            }
        } 

        /// <summary>
        /// Walks the whole item list on every call, and it is called for each drawn entry as well
        /// as from OnPaint.
        /// </summary>
        private bool HasIcons() {
            // Items that are not an AdvancedComboBoxItem are skipped. An empty list returns false.
            foreach (object o in Items) {
                AdvancedComboBoxItem item = o as AdvancedComboBoxItem;
                if (item != null && item.Icon != null) {
                    return true;
                }
            }

            return false;
        }

        private void DrawArrow(Graphics g, Rectangle rect) {
            // A downward triangle: for a 13x21 strip at (105, 0), b1 = (108, 8), b2 = (115, 8) and
            // the apex b3 = (111, 12).
            Point b1 = new Point(rect.X + 3, rect.Y + rect.Height / 2 - 2);
            Point b2 = new Point(rect.X + rect.Width - 3, rect.Y + rect.Height / 2 - 2);
            Point b3 = new Point(rect.X + rect.Width / 2, rect.Y + rect.Height / 2 + 2);

            g.FillPolygon(
              SystemBrushes.ControlText,
              new Point[] { b1, b2, b3 } );
        }
    }
}
