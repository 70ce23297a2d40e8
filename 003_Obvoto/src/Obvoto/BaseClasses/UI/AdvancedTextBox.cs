/*
 * Hosts a borderless text box, a rich text box and a label inside a control whose background is
 * built from up to three images. Mode chooses which editor is shown, and SetResizing swaps that
 * editor for the label, which shows the same text. Size changes re-run both UpdateTextBoxRect,
 * which places the children, and UpdateBackgroundImage, which rebuilds a cached background bitmap
 * that the control owns and disposes. The offset and Multiline setters re-run only the layout,
 * while the image and orientation setters mark the bitmap dirty and rebuild it. Text changes from
 * either editor or the label raise the single AdvancedTextChanged event.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

using Obvoto.BaseClasses.Localization;

namespace Obvoto.BaseClasses.UI
{
    public partial class AdvancedTextBox : UserControl
    {
        #region // Properties ---------------------------------------------------------------

        /// <summary>
        /// Background pieces: the middle image is required for anything to be drawn, and the two
        /// end images are used only when both are set.
        /// </summary>
        private Image mImageTopLeft;
        private Image mImageMiddle;
        private Image mImageBottomRight;

        /// <summary>
        /// Pixel insets of the editors from the control's edges, before and after along the width.
        /// They are kept unsigned and cast to int in UpdateTextBoxRect.
        /// </summary>
        private uint mTextOffsetBefore = 5;
        private uint mTextOffsetAfter = 5;
        /// <summary>
        /// Applied to both the top and the bottom, so the editor height shrinks by twice this
        /// value.
        /// </summary>
        private uint mTextOffsetY = 5;

        private bool mMultiline;
        private Orientation mOrientation = Orientation.Vertical;
        private AdvancedTextBoxMode mAdvancedTextBoxMode;
        /// <summary>
        /// The bitmap most recently generated as BackgroundImage; the control disposes it when it
        /// is replaced and in Dispose.
        /// </summary>
        private Bitmap mGeneratedBackground;
        /// <summary>
        /// Forces UpdateBackgroundImage to rebuild even when the current background already matches
        /// the control size; it is set by the image and orientation setters.
        /// </summary>
        private bool mBackgroundImageDirty;

        /// <summary>
        /// Backing delegate for AdvancedTextChanged; it is invoked by the TextChanged handlers of
        /// both editors and the label.
        /// </summary>
        private TextChangedDelegate mAdvancedTextChanged;

        public delegate void TextChangedDelegate(AdvancedTextBox advancedTextBox);
        /// <summary>
        /// Explicit accessors store subscribers in mAdvancedTextChanged, which the handlers below
        /// invoke with this control, not with the child that changed.
        /// </summary>
        public event TextChangedDelegate AdvancedTextChanged
        {
            add { mAdvancedTextChanged += value; }
            remove { mAdvancedTextChanged -= value; }
        }

        #endregion

        #region // Public methods ---------------------------------------------------------------
        /// <summary>
        /// Constructor - Override for base background image handling by designer
        /// </summary>
        public AdvancedTextBox()
        {
            // The instance is created and discarded, so any effect comes only from the
            // SignatureCheck constructor.
            new Obvoto.BaseClasses.Signature.SignatureCheck();

            DoubleBuffered = true;
            SetStyle(ControlStyles.OptimizedDoubleBuffer, true);
            SetStyle(ControlStyles.AllPaintingInWmPaint, true);

            InitializeComponent();

            // remove background image in TextBox mode
            BackgroundImageLayout = ImageLayout.None;

            // Right-to-left layout is taken from Loc once at construction; it later selects the
            // mirrored drawing branch in UpdateBackgroundImage.
            if (Loc.IsRightToLeftText)
                RightToLeft = RightToLeft.Yes;
        }

        /// <summary>
        /// With true, copies the active editor's text into the label and shows the label instead of
        /// the editor; with false, shows the editor again and hides the label, leaving the label
        /// text as it was.
        /// </summary>
        public void SetResizing(bool resizing)
        {
            if (resizing)
            {
                // A mode other than the two listed leaves the label text unchanged.
                switch (mAdvancedTextBoxMode)
                {
                    case AdvancedTextBoxMode.TextBox:
                        labelSpace.Text = textSpace.Text;
                        break;

                    case AdvancedTextBoxMode.RichTextBox:
                        labelSpace.Text = richSpace.Text;
                        break;
                }

                // Enabled state is read from textSpace even in RichTextBox mode; the Enabled
                // property keeps both editors in step, so either one gives the same answer.
                if (!textSpace.Enabled)
                {
                    labelSpace.ForeColor = Color.FromKnownColor(KnownColor.ControlDarkDark);
                }
                else
                {
                    labelSpace.ForeColor = textSpace.ForeColor;
                }
            }

            // Hides or shows only the editor of the current mode, so calling Mode while resizing
            // can leave the label and an editor visible together.
            if (mAdvancedTextBoxMode == AdvancedTextBoxMode.TextBox)
            {
                textSpace.Visible = !resizing;
            }
            else
            {
                richSpace.Visible = !resizing;
            }

            labelSpace.Visible = resizing;
        }

        #endregion

        #region // Control events -------------------------------------------------------------
        /// <summary>
        /// Layout runs before the background rebuild; both depend only on the new size, and the
        /// size mismatch is what lets UpdateBackgroundImage pass its cache check.
        /// </summary>
        protected override void OnSizeChanged(EventArgs e)
        {
            base.OnSizeChanged(e);

            UpdateTextBoxRect();

            UpdateBackgroundImage();
        }
        #endregion
        #region // Events ------------------------------------------------------------------

        /// <summary>
        /// Shared by textSpace and richSpace, so a change in either editor raises the event,
        /// including the editor that is currently hidden.
        /// </summary>
        private void textBox_TextChanged(object sender, EventArgs e)
        {
            if (mAdvancedTextChanged != null)
            {
                mAdvancedTextChanged(this);
            }
        }

        /// <summary>
        /// The label's text changes when SetResizing copies the editor text into it, so the event
        /// can fire during resizing even though the user typed nothing.
        /// </summary>
        private void label_TextChanged(object sender, EventArgs e)
        {
            if (mAdvancedTextChanged != null)
            {
                mAdvancedTextChanged(this);
            }
        }

        #endregion

        #region // Private methods --------------------------------------------------------

        /// <summary>
        /// Places both editors at the same inset rectangle and the label at a slightly different
        /// one. Example for the default 200x30 size with all offsets 5: rect becomes X 5, Y 5,
        /// width 190, height 20. The label then gets X 6, width 188 when multiline, or X 2, width
        /// 196 when single line.
        /// </summary>
        private void UpdateTextBoxRect()
        {
            // Layout the text editing window inside the control

            // Get size of text field
            Rectangle rect = ClientRectangle;

            // Offset text field (horizontal)
            rect.X += (int)mTextOffsetBefore;
            // The two unsigned offsets are summed before the cast to int.
            rect.Width = rect.Width - (int)(mTextOffsetBefore + mTextOffsetAfter);

            // Optional: offset text field (vertical)
            rect.Y += (int)mTextOffsetY;
            rect.Height = rect.Height - (2 * (int)(mTextOffsetY));

            // Apply text field region
            textSpace.Bounds = rect; // copies rect data type
            // Both editors always get the same bounds whichever one is visible, so switching Mode
            // needs no new layout.
            richSpace.Bounds = rect; // copies rect data type

            // Adjust size for specific textbox variants
            if (textSpace.Multiline)
            {
                rect.Inflate(-1, 0);
            }
            else
            {
                rect.Inflate(3, 0);
            }

            labelSpace.Bounds = rect;
        }

        /// <summary>
        /// Rebuilds the background bitmap from the images and orientation, or returns early when
        /// the cached one is still valid. Each GraphicsHelper call returns a coordinate that the
        /// next call uses as its starting position, so the pieces are laid end to end.
        /// </summary>
        private void UpdateBackgroundImage()
        {
            if (BackgroundImage != null)
            {
                // The cache is valid only when the size matches and nothing marked it dirty. With
                // no background yet, the method always rebuilds.
                if (Size == BackgroundImage.Size && !mBackgroundImageDirty)
                {
                    return;
                }
            }

            Bitmap bitmap = new Bitmap(Width, Height);
            Graphics graphics = Graphics.FromImage(bitmap);

            Image imageMid = mImageMiddle;

            // Without a middle image nothing is drawn and the existing background stays in place.
            // The dirty flag stays set, so a later call tries again.
            if (imageMid == null)
            {
                graphics.Dispose();
                bitmap.Dispose();
                return;
            }

            // Three-part drawing needs both end images. With either one missing, the branches
            // below stretch the middle image across the whole length instead.
            if (mImageTopLeft != null && mImageBottomRight != null)
            {
                // The middle span is the height minus both end image heights; for example, a
                // height of 30 with 8-pixel ends leaves 14.
                if (mOrientation == Orientation.Vertical)
                {
                    int y = 0;

                    // Draw top

                    y = GraphicsHelper.DrawImageVertical(graphics,
                                                            mImageTopLeft,
                                                            0,
                                                            y,
                                                            mImageTopLeft.Height,
                                                            0,
                                                            false,
                                                            false,
                                                            1.0f);

                    // Draw middle

                    y = GraphicsHelper.DrawImageVertical(graphics,
                                                            mImageMiddle,
                                                            0,
                                                            y,
                                                            Height - mImageTopLeft.Height - mImageBottomRight.Height,
                                                            0,
                                                            true,
                                                            false,
                                                            1.0f);

                    // Draw bottom

                    y = GraphicsHelper.DrawImageVertical(graphics,
                                                            mImageBottomRight,
                                                            0,
                                                            y,
                                                            mImageBottomRight.Height,
                                                            0,
                                                            false,
                                                            false,
                                                            1.0f);
                }
                else
                {
                    // Left to right, the pieces run top/left image, then middle, then bottom/right
                    // image from x = 0.
                    if (RightToLeft == RightToLeft.No)
                    {
                        int x = 0;

                        // Draw left
                        {
                            x = GraphicsHelper.DrawImageHorizontal(graphics,
                                                                        mImageTopLeft,
                                                                        x,
                                                                        0,
                                                                        mImageTopLeft.Width,
                                                                        0,
                                                                        false,
                                                                        false,
                                                                        1.0f);
                        }

                        // Draw middle

                        x = GraphicsHelper.DrawImageHorizontal(graphics,
                                                                    mImageMiddle,
                                                                    x,
                                                                    0,
                                                                    Width - mImageTopLeft.Width - mImageBottomRight.Width,
                                                                    0,
                                                                    true,
                                                                    false,
                                                                    1.0f);

                        // Draw right

                        x = GraphicsHelper.DrawImageHorizontal(graphics,
                                                                    mImageBottomRight,
                                                                    x,
                                                                    0,
                                                                    mImageBottomRight.Width,
                                                                    0,
                                                                    false,
                                                                    false,
                                                                    1.0f);
                    }
                    else
                    {
                        // Mirrors the x axis, so every piece below is drawn horizontally flipped.
                        // TranslateTransform prepends by default, so each translation is applied
                        // in this mirrored space and adds to the earlier ones. After the first
                        // translation, x maps to ImageBottomRight.Width minus x, which puts the
                        // flipped bottom/right image at the left edge.
                        graphics.ScaleTransform(-1, 1);

                        graphics.TranslateTransform(-1f * mImageBottomRight.Width, 0);
                        int x = 0;
                        x = GraphicsHelper.DrawImageHorizontal(graphics,
                                                                    mImageBottomRight,
                                                                    x,
                                                                    0,
                                                                    mImageBottomRight.Width,
                                                                    0,
                                                                    false,
                                                                    false,
                                                                    1.0f);
                        // These offsets use the x returned by the previous draw, so they stay
                        // correct only while the drawing position and these translations move
                        // together.
                        graphics.TranslateTransform(-1f * (Width - mImageTopLeft.Width - mImageBottomRight.Width + x), 0);
                        x = GraphicsHelper.DrawImageHorizontal(graphics,
                                                                    mImageMiddle,
                                                                    x,
                                                                    0,
                                                                    Width - mImageTopLeft.Width - mImageBottomRight.Width,
                                                                    0,
                                                                    true,
                                                                    false,
                                                                    1.0f);
                        graphics.TranslateTransform(-1f * (x - mImageBottomRight.Width + mImageTopLeft.Width - 1), 0);
                        x = GraphicsHelper.DrawImageHorizontal(graphics,
                                                                    mImageTopLeft,
                                                                    x,
                                                                    0,
                                                                    mImageTopLeft.Width,
                                                                    0,
                                                                    false,
                                                                    false,
                                                                    1.0f);
                        // Returns the graphics object to identity before it is disposed below.
                        graphics.ResetTransform();
                    }
                }
            }
            else if (mOrientation == Orientation.Vertical)
            {
                // With no end images, the middle image alone covers the full height or width.
                GraphicsHelper.DrawImageVertical(graphics,
                                                    mImageMiddle,
                                                    0,
                                                    0,
                                                    Height,
                                                    0,
                                                    true,
                                                    false,
                                                    1.0f);
            }
            else
            {
                GraphicsHelper.DrawImageHorizontal(graphics,
                                                    mImageMiddle,
                                                    0,
                                                    0,
                                                    Width,
                                                    0,
                                                    true,
                                                    false,
                                                    1.0f);
            }

            // The bitmap's size now matches the control, so the size check skips the next call
            // until a resize or a change of images or orientation.
            BackgroundImage = bitmap;
            // The new bitmap is assigned before the old one is disposed, so BackgroundImage never
            // refers to a disposed image.
            if (mGeneratedBackground != null)
                mGeneratedBackground.Dispose();
            mGeneratedBackground = bitmap;
            mBackgroundImageDirty = false;

            // Only the Graphics object is released; the bitmap stays alive as the background until
            // it is replaced or the control is disposed.
            graphics.Dispose();
        }

        /// <summary>
        /// Besides the designer components, releases the generated background bitmap and clears the
        /// field so it is not disposed twice.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (components != null)
                {
                    components.Dispose();
                }
                if (mGeneratedBackground != null)
                {
                    mGeneratedBackground.Dispose();
                    mGeneratedBackground = null;
                }
            }

            base.Dispose(disposing);
        }

        #endregion

        #region // Generic public properties ---------------------------------------------------

        /// <summary>
        /// Hidden from the property grid and from designer serialization because the background is
        /// generated from the image properties and the control size.
        /// </summary>
        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public new Image BackgroundImage
        {
            get { return base.BackgroundImage; }
            set { base.BackgroundImage = value; }
        }

        /// <summary>
        /// Internal text-box control (for more advanced modifications). Text box tavarieties are provided through the AdvancedTextBox control itself.
        /// </summary>
        public TextBox InternalTextBox
        {
            get { return textSpace; }
        }

        [Category("Behavior")]
        [Description("Mode: TextBox supports auto-completion, RichTextBox supports transparent background")]
        [DefaultValue(AdvancedTextBoxMode.TextBox)]
        public AdvancedTextBoxMode Mode
        {
            // Switching mode only changes which editor is visible; text is not copied between
            // them, so text typed into one does not appear in the other unless it is set through
            // TextBoxText.
            get { return mAdvancedTextBoxMode; }
            set
            {
                if (mAdvancedTextBoxMode == value)
                    return;

                mAdvancedTextBoxMode = value;

                textSpace.Visible = mAdvancedTextBoxMode == AdvancedTextBoxMode.TextBox;
                richSpace.Visible = mAdvancedTextBoxMode == AdvancedTextBoxMode.RichTextBox;
            }
        }

        [Category("Behavior")]
        [Description("Controls whether the text of the edit control can span more than one line.")]
        [DefaultValue(false)]
        public bool Multiline
        {
            // The layout is redone because the label's bounds depend on whether the editor is
            // multiline; the background is left as it is.
            get { return mMultiline; }
            set
            {
                if (mMultiline == value)
                    return;

                mMultiline = value;

                textSpace.Multiline = mMultiline;
                richSpace.Multiline = mMultiline;
                UpdateTextBoxRect();
            }
        }

        /// <summary>
        /// Orientation changes which drawing branch runs, so the cached bitmap is marked dirty,
        /// rebuilt and repainted.
        /// </summary>
        [Category("Behavior")]
        [Description("Orientation (Vertical/Horizontal) of TextBox")]
        [DefaultValue(Orientation.Vertical)]
        public Orientation Orientation
        {
            get { return mOrientation; }
            set
            {
                if (mOrientation == value)
                    return;

                mOrientation = value;

                mBackgroundImageDirty = true;
                UpdateBackgroundImage();
                Invalidate();
            }
        }

        /// <summary>
        /// The color is pushed to all three children before the base property, so the label also
        /// matches the new color.
        /// </summary>
        public override Color ForeColor
        {
            get { return base.ForeColor; }
            set
            {
                richSpace.ForeColor = value;

                textSpace.ForeColor = value;
                labelSpace.ForeColor = value;

                base.ForeColor = value;
            }
        }

        /// <summary>
        /// The getter always reads textSpace. After setting Color.Transparent, only richSpace
        /// changes, so the getter still returns the text box's earlier color.
        /// </summary>
        public Color TextBoxBackColor
        {
            get { return textSpace.BackColor; }
            set
            {
                if (value != Color.Transparent)
                {
                    // textbox doesn't support transparency
                    textSpace.BackColor = value;
                }

                richSpace.BackColor = value;
            }
        }

        /// <summary>
        /// Reads from the editor of the current mode but writes to both, which brings the two
        /// editors back in step.
        /// </summary>
        public String TextBoxText
        {
            get
            {
                if (mAdvancedTextBoxMode == AdvancedTextBoxMode.TextBox)
                    return textSpace.Text;
                return richSpace.Text;
            }

            set
            {
                textSpace.Text = value;
                richSpace.Text = value;
            }
        }

        public override Font Font
        {
            get { return base.Font; }
            set
            {
                textSpace.Font = value;//change first to change base text size
                richSpace.Font = value;
                base.Font = value;
                labelSpace.Font = value;
            }
        }

        /// <summary>
        /// Changing an offset re-runs the layout only; an equal value does nothing.
        /// </summary>
        [DefaultValue(typeof(uint), "5")]
        public uint TextOffsetBefore
        {
            get { return mTextOffsetBefore; }
            set
            {
                if (mTextOffsetBefore != value)
                {
                    mTextOffsetBefore = value;
                    UpdateTextBoxRect();
                }
            }
        }

        [DefaultValue(typeof(uint), "5")]
        public uint TextOffsetAfter
        {
            get { return mTextOffsetAfter; }
            set
            {
                if (mTextOffsetAfter != value)
                {
                    mTextOffsetAfter = value;
                    UpdateTextBoxRect();
                }
            }
        }

        [DefaultValue(typeof(uint), "5")]
        public uint TextOffsetY
        {
            get { return mTextOffsetY; }
            set
            {
                if (mTextOffsetY != value)
                {
                    mTextOffsetY = value;
                    UpdateTextBoxRect();
                }
            }
        }

        #endregion
        #region // Unique public properties --------------------------------------------------

        /// <summary>
        /// Hides the base Enabled and changes only the two editors; the user control itself and the
        /// label keep their own state, and the getter reports textSpace.
        /// </summary>
        public new bool Enabled
        {
            get { return textSpace.Enabled; }
            set
            {
                textSpace.Enabled = value;
                richSpace.Enabled = value;
            }
        }

        /// <summary>
        /// Auto-completion settings apply only to textSpace, so they take effect in TextBox mode
        /// only.
        /// </summary>
        [Description("the StringCollection to use when the AutoCompleteSource property is set to CustomSource.")]
        [Category("Misc")]
        public AutoCompleteStringCollection AutoCompleteCustomSource
        {
            get { return textSpace.AutoCompleteCustomSource; }
            set { textSpace.AutoCompleteCustomSource = value; }
        }

        [Category("Misc")]
        [Description("Indicates the text completion behavior of the text box.")]
        public AutoCompleteMode AutoCompleteMode
        {
            get { return textSpace.AutoCompleteMode; }
            set { textSpace.AutoCompleteMode = value; }
        }

        [Description("The autocomplete source, which can be one of the values from AutoCompleteSource enumeration.")]
        [Category("Misc")]
        public AutoCompleteSource AutoCompleteSource
        {
            get { return textSpace.AutoCompleteSource; }
            set { textSpace.AutoCompleteSource = value; }
        }

        #endregion

        #region // Unique public properties --------------------------------------------------
        #region // Images -----------------------------------------------------------------

        /// <summary>
        /// Each image setter ignores the same reference, then marks the background dirty, rebuilds
        /// it and repaints; ImageMiddle and ImageBottomRight follow the same pattern.
        /// </summary>
        [Category("Images")]
        [DefaultValue(null)]
        [Description("Top/Left image")]
        public Image ImageTopLeft
        {
            get { return mImageTopLeft; }
            set
            {
                if (mImageTopLeft == value)
                    return;

                mImageTopLeft = value;

                mBackgroundImageDirty = true;
                UpdateBackgroundImage();

                Invalidate();
            }
        }

        [Category("Images")]
        [DefaultValue(null)]
        [Description("Middle image")]
        public Image ImageMiddle
        {
            get { return mImageMiddle; }
            set
            {
                if (mImageMiddle == value)
                    return;

                mImageMiddle = value;

                mBackgroundImageDirty = true;
                UpdateBackgroundImage();

                Invalidate();
            }
        }

        [Category("Images")]
        [DefaultValue(null)]
        [Description("Bottom/Right image")]
        public Image ImageBottomRight
        {
            get { return mImageBottomRight; }
            set
            {
                if (mImageBottomRight == value)
                    return;

                mImageBottomRight = value;

                mBackgroundImageDirty = true;
                UpdateBackgroundImage();

                Invalidate();
            }
        }

        #endregion
        #endregion
    }
}
