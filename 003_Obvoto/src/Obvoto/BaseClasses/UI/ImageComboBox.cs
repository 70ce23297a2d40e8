/*
 * Draws a drop-down list control entirely from caller-supplied skin images and colours, and
 * replaces the native list with an ImageComboBoxDropDown menu. A left-button press is intercepted
 * in WndProc: the control marks itself as dropped down and copies its items and selection into a
 * new menu. It then raises OnDropDownOpen, takes the menu's result, applies the choice and raises
 * OnDropDownClose. OnPaint draws the closed control from left, middle and right images for the
 * disabled, pressed or normal state, plus an arrow and the current text; OnDrawItem paints each
 * list row with striped or selection backgrounds. Per-item icons and fonts live in lock-guarded
 * dictionaries keyed by the item object, and most public wrappers simply forward to inherited
 * ComboBox members.
 */
namespace Obvoto.BaseClasses.UI {
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Drawing;
    using System.Drawing.Imaging;
    using System.Drawing.Text;
    using System.Windows.Forms;
    using Obvoto.BaseClasses.Localization;

    /// <summary>
    /// The inherited Items collection is the single item store; the custom menu and the item copy
    /// used for change detection are rebuilt from it on every press.
    /// </summary>
    public class ImageComboBox : ComboBox, IImageComboBox
    {
        private bool manualTextRendering = false;
        public static string SEPARATOR = "---";
        public static int SEPARATOR_HEIGHT = 10;

        /// <summary>
        /// Returns a new array on every read, so a caller can keep it while Items changes; WndProc
        /// keeps one such copy while the menu is open.
        /// </summary>
        public object[] ComboBoxItems
        {
            get
            {
                object[] items = new object[Items.Count];
                Items.CopyTo(items, 0);
                return items;
            }
        }

        public object ComboBoxSelectedItem
        {
            get => SelectedItem;
            set => SelectedItem = value;
        }

        /// <summary>
        /// Location is relative to the parent's client area; GetScreenPoint converts it to screen
        /// coordinates.
        /// </summary>
        public Point ComboBoxLocation
        {
            get => Location;
            set
            {
                Location = value;
            }
        }

        public int ComboBoxHeight
        {
            get => Height;
            set => Height = value;
        }

        public int ComboBoxWidth
        {
            get => Width;
            set => Width = value;
        }

        public bool ManualTextRendering
        {
            get => manualTextRendering;
            set => manualTextRendering = value;
        }

        public Font ComboBoxFont
        {
            get => Font;
            set => Font = value;
        }

        private TextRenderingHint textRenderingHint = TextRenderingHint.AntiAlias;
        /// <summary>
        /// Shares its backing field with the TextRenderingHint property further down, but this
        /// setter does not call Invalidate, so a change appears only at the next repaint.
        /// </summary>
        public TextRenderingHint ComboBoxTextRenderingHint
        {
            get => textRenderingHint;
            set => textRenderingHint = value;
        }

        // Sadly, HasParent is not a property, but a method
        public bool HasParent()
        {
            return Parent != null;
        }

        /// <summary>
        /// Reads true only for RightToLeft.Yes, so Inherit counts as false. The drawing code checks
        /// Loc.IsRightToLeftText, not this property.
        /// </summary>
        public bool ControlIsRightToLeft
        {
            get => RightToLeft == RightToLeft.Yes;
            set => RightToLeft = value ? RightToLeft.Yes : RightToLeft.No;
        }

        /// <summary>
        /// Parent.PointToScreen maps the control's top-left corner from the parent's client
        /// coordinates to the screen. Without a parent there is no reference frame, so (0, 0) is
        /// returned.
        /// </summary>
        public Point GetScreenPoint()
        {
            if (HasParent())
                return Parent.PointToScreen(ComboBoxLocation);
            else
                return new Point(0, 0);
        }

        public void ClearItems()
        {
            Items.Clear();
        }

        public void AddItem(object item)
        {
            Items.Add(item);
        }

        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public int ComboBoxSelectedIndex
        {
            get => SelectedIndex;
            set => SelectedIndex = value;
        }

        /// <summary>
        /// Inside this class DroppedDown names the hiding property further down. Reads therefore
        /// return the flag that is true only while the custom menu is open, and assignments are
        /// discarded.
        /// </summary>
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        [Browsable(false)]
        public bool ComboBoxDroppedDown
        {
            get => DroppedDown;
            set => DroppedDown = value;
        }

        [DefaultValue(true)]
        public bool IsControlEnabled
        {
            get => Enabled;
            set => Enabled = value;
        }

        public bool IsFormsControl() => true;

        #region Fields

        #region Localizable
        /// <summary>
        /// Each state (active, mouse down, disabled) has left, middle and right pieces plus an
        /// arrow. DrawImages draws nothing for a state whose middle piece is null.
        /// </summary>
        private Image imageLeftActive = null;
        private Image imageMiddleActive = null;
        private Image imageRightActive = null;
        private Image imageLeftMousedown = null;
        private Image imageMiddleMousedown = null;
        private Image imageRightMousedown = null;
        private Image imageLeftDisabled = null;
        private Image imageMiddleDisabled = null;
        private Image imageRightDisabled = null;
        private Image imageSelectionLeft = null;
        private Image imageSelectionMiddle = null;
        private Image imageSelectionRight = null;
        private Image imageArrowActive = null;
        private Image imageArrowMousedown = null;
        private Image imageArrowDisabled = null;
        private int textOffsetLeft = 0;
        private int textOffsetRight = 0;
        private int textOffsetTop = 0;
        private int textOffsetBottom = 0;
        private int arrowOffset = 0;
        private bool showText = true;
        private Color textColor = Color.Black;
        private Color selectedTextColor = Color.Black;
        private Color disabledTextColor = Color.DimGray;
        private Color primaryBackColor = Color.White;
        private Color secondaryBackColor = Color.White;
        private Color borderColor = Color.Black;
        private int iconWidth = 18;
        /// <summary>
        /// Exists only while WndProc handles a left-button press: it is created, shown, disposed
        /// and reset to null in that handler. ItemsChangedWhileDropDownOpen closes it through this
        /// field.
        /// </summary>
        private ImageComboBoxDropDown comboBoxDropDown = null;
        /// <summary>
        /// Copy of the items taken when the menu opens and reset to null when it closes; OnPaint
        /// compares its length with the live item count.
        /// </summary>
        private object[] comboBoxItems;
        /// <summary>
        /// True only between opening and closing the custom menu in WndProc. It selects the
        /// mouse-down images and is the value the hiding DroppedDown property reports.
        /// </summary>
        private bool droppedDown = false;
        private int itemHeight = 18;
        /// <summary>
        /// Keyed by the item object itself, so lookups go through the item's Equals and
        /// GetHashCode. Each dictionary has its own lock object, taken by the accessor methods
        /// further down.
        /// </summary>
        private Dictionary<object, Image> icons = new Dictionary<object, Image>();
        private object iconSync = new object();

        private Dictionary<object, Font> customFonts = new Dictionary<object, Font>();
        private object fontSync = new object();

        /// <summary>
        /// Image setters compare references and call Invalidate only when a different image is
        /// assigned, so assigning the same object again causes no repaint.
        /// </summary>
        [DefaultValue(null)]
        [Category("Images")]
        [Description("Active, left")]
        public Image ImageLeftActive
        {
            get => this.imageLeftActive;
            set
            {
                if (this.imageLeftActive != value)
                {
                    this.imageLeftActive = value;
                    Invalidate();
                }
            }
        }

        [DefaultValue(null)]
        [Category("Images")]
        [Description("Active, middle")]
        public Image ImageMiddleActive
        {
            get => this.imageMiddleActive;
            // Besides repainting, this setter sets the native row height to 6 pixels less than the
            // image's height: a 30-pixel-high middle image gives 24-pixel rows. Clearing it to
            // null leaves the row height unchanged.
            set
            {
                if (this.imageMiddleActive != value)
                {
                    this.imageMiddleActive = value;
                    if (imageMiddleActive != null)
                        base.ItemHeight = imageMiddleActive.Height - 6;
                    Invalidate();
                }
            }
        }

        [DefaultValue(null)]
        [Category("Images")]
        [Description("Active, right")]
        public Image ImageRightActive
        {
            get => this.imageRightActive;
            set
            {
                if (this.imageRightActive != value)
                {
                    this.imageRightActive = value;
                    Invalidate();
                }
            }
        }

        [DefaultValue(null)]
        [Category("Images")]
        [Description("Mousedown, left")]
        public Image ImageLeftMousedown
        {
            get => this.imageLeftMousedown;
            set
            {
                if (this.imageLeftMousedown != value)
                {
                    this.imageLeftMousedown = value;
                    Invalidate();
                }
            }
        }

        [DefaultValue(null)]
        [Description("Mousedown, middle")]
        [Category("Images")]
        public Image ImageMiddleMousedown
        {
            get => this.imageMiddleMousedown;
            set
            {
                if (this.imageMiddleMousedown != value)
                {
                    this.imageMiddleMousedown = value;
                    Invalidate();
                }
            }
        }

        [DefaultValue(null)]
        [Category("Images")]
        [Description("Mousedown, right")]
        public Image ImageRightMousedown
        {
            get => this.imageRightMousedown;
            set
            {
                if (this.imageRightMousedown != value)
                {
                    this.imageRightMousedown = value;
                    Invalidate();
                }
            }
        }

        [DefaultValue(null)]
        [Category("Images")]
        [Description("Disabled, left")]
        public Image ImageLeftDisabled
        {
            get => this.imageLeftDisabled;
            set
            {
                if (this.imageLeftDisabled != value)
                {
                    this.imageLeftDisabled = value;
                    Invalidate();
                }
            }
        }

        [DefaultValue(null)]
        [Description("Disabled, middle")]
        [Category("Images")]
        public Image ImageMiddleDisabled
        {
            get => this.imageMiddleDisabled;
            set
            {
                if (this.imageMiddleDisabled != value)
                {
                    this.imageMiddleDisabled = value;
                    Invalidate();
                }
            }
        }

        [DefaultValue(null)]
        [Category("Images")]
        [Description("Disabled, right")]
        public Image ImageRightDisabled
        {
            get => this.imageRightDisabled;
            set
            {
                if (this.imageRightDisabled != value)
                {
                    this.imageRightDisabled = value;
                    Invalidate();
                }
            }
        }

        [DefaultValue(null)]
        [Category("Images")]
        [Description("Arrow Active")]
        public Image ImageArrowActive
        {
            get => this.imageArrowActive;
            set
            {
                if (this.imageArrowActive != value)
                {
                    this.imageArrowActive = value;
                    Invalidate();
                }
            }
        }

        [DefaultValue(null)]
        [Category("Images")]
        [Description("Arrow Mousedown")]
        public Image ImageArrowMousedown
        {
            get => this.imageArrowMousedown;
            set
            {
                if (this.imageArrowMousedown != value)
                {
                    this.imageArrowMousedown = value;
                    Invalidate();
                }
            }
        }

        [DefaultValue(null)]
        [Category("Images")]
        [Description("Arrow Disabled")]
        public Image ImageArrowDisabled
        {
            get => this.imageArrowDisabled;
            set
            {
                if (this.imageArrowDisabled != value)
                {
                    this.imageArrowDisabled = value;
                    Invalidate();
                }
            }
        }

        /// <summary>
        /// Unselected rows alternate by index: even indexes use the primary colour and odd ones the
        /// secondary. With both at the default White, no stripes show.
        /// </summary>
        [Category("Appearance")]
        [DefaultValue(typeof(Color), "White")]
        [Description("Primary color for striped background")]
        public Color PrimaryBackColor
        {
            get => this.primaryBackColor;
            set
            {
                if (this.primaryBackColor == value)
                    return;
                this.primaryBackColor = value;
                Invalidate();
            }
        }

        [DefaultValue(typeof(Color), "White")]
        [Description("Secondary color for striped background")]
        [Category("Appearance")]
        public Color SecondaryBackColor
        {
            get => this.secondaryBackColor;
            set
            {
                if (this.secondaryBackColor == value)
                    return;
                this.secondaryBackColor = value;
                Invalidate();
            }
        }

        [DefaultValue(typeof(Color), "Black")]
        [Category("Appearance")]
        [Description("Border color for dropdown menu")]
        public Color BorderColor
        {
            get => this.borderColor;
            set
            {
                if (this.borderColor == value)
                    return;
                this.borderColor = value;
                Invalidate();
            }
        }

        /// <summary>
        /// Used by OnDrawItem for the selected row. If the middle image is null, the standard
        /// selection background is drawn instead and the left and right pieces are ignored.
        /// </summary>
        [DefaultValue(null)]
        [Category("Selection")]
        [Description("Left image for selected node")]
        public Image ImageSelectionLeft
        {
            get => this.imageSelectionLeft;
            set
            {
                if (this.imageSelectionLeft != value)
                {
                    this.imageSelectionLeft = value;
                    Invalidate();
                }
            }
        }

        [DefaultValue(null)]
        [Category("Selection")]
        [Description("Middle image for selected node")]
        public Image ImageSelectionMiddle
        {
            get => this.imageSelectionMiddle;
            set
            {
                if (this.imageSelectionMiddle != value)
                {
                    this.imageSelectionMiddle = value;
                    Invalidate();
                }
            }
        }

        [DefaultValue(null)]
        [Category("Selection")]
        [Description("Right image for selected node")]
        public Image ImageSelectionRight
        {
            get => this.imageSelectionRight;
            set
            {
                if (this.imageSelectionRight != value)
                {
                    this.imageSelectionRight = value;
                    Invalidate();
                }
            }
        }

        [DefaultValue(true)]
        [Category("Text")]
        [Description("Show text on button")]
        public bool ShowText
        {
            get => this.showText;
            set
            {
                if (this.showText == value)
                    return;
                this.showText = value;
                Invalidate();
            }
        }

        /// <summary>
        /// Used for the closed control's text while enabled and for unselected rows.
        /// DisabledTextColor applies only to the closed text when the control is disabled, and
        /// SelectedTextColor only to the selected row.
        /// </summary>
        [DefaultValue(typeof(Color), "Black")]
        [Category("Text")]
        [Description("Text color")]
        public Color TextColor
        {
            get => this.textColor;
            set
            {
                if (this.textColor == value)
                    return;
                this.textColor = value;
                Invalidate();
            }
        }

        [DefaultValue(typeof(Color), "DimGray")]
        [Category("Text")]
        [Description("Text color")]
        public Color DisabledTextColor
        {
            get => this.disabledTextColor;
            set
            {
                if (this.disabledTextColor == value)
                    return;
                this.disabledTextColor = value;
                Invalidate();
            }
        }

        [DefaultValue(typeof(Color), "Black")]
        [Category("Text")]
        [Description("Text color")]
        public Color SelectedTextColor
        {
            get => this.selectedTextColor;
            set
            {
                if (this.selectedTextColor == value)
                    return;
                this.selectedTextColor = value;
                Invalidate();
            }
        }

        /// <summary>
        /// The four text offsets shrink the rectangle the closed control's text is drawn in. In
        /// list rows they are applied only as a horizontal shift, and only for right-to-left text.
        /// </summary>
        [DefaultValue(0)]
        [Category("Text")]
        [Description("Text offset")]
        public int TextOffsetLeft
        {
            get => this.textOffsetLeft;
            set
            {
                if (this.textOffsetLeft == value)
                    return;
                this.textOffsetLeft = value;
                Invalidate();
            }
        }

        [DefaultValue(0)]
        [Category("Text")]
        [Description("Text offset")]
        public int TextOffsetRight
        {
            get => this.textOffsetRight;
            set
            {
                if (this.textOffsetRight == value)
                    return;
                this.textOffsetRight = value;
                Invalidate();
            }
        }

        [DefaultValue(0)]
        [Category("Text")]
        [Description("Text offset")]
        public int TextOffsetTop
        {
            get => this.textOffsetTop;
            set
            {
                if (this.textOffsetTop == value)
                    return;
                this.textOffsetTop = value;
                Invalidate();
            }
        }

        [DefaultValue(0)]
        [Category("Text")]
        [Description("Text offset")]
        public int TextOffsetBottom
        {
            get => this.textOffsetBottom;
            set
            {
                if (this.textOffsetBottom == value)
                    return;
                this.textOffsetBottom = value;
                Invalidate();
            }
        }

        [DefaultValue(TextRenderingHint.AntiAlias)]
        [Category("Text")]
        [Description("Text rendering hint")]
        public TextRenderingHint TextRenderingHint
        {
            get => this.textRenderingHint;
            set
            {
                if (this.textRenderingHint == value)
                    return;
                this.textRenderingHint = value;
                Invalidate();
            }
        }

        /// <summary>
        /// For left-to-right text the arrow moves this many pixels left from its centred spot over
        /// the right cap. For right-to-left text it moves right from its centred spot over the left
        /// cap.
        /// </summary>
        [DefaultValue(0)]
        [Category("Arrow")]
        [Description("Offset")]
        public int ArrowOffset
        {
            get => this.arrowOffset;
            set
            {
                if (value == arrowOffset)
                    return;
                this.arrowOffset = value;
                Invalidate();
            }
        }

        [DefaultValue(18)]
        [Category("Icons")]
        [Description("Icon width")]
        public int IconWidth
        {
            get => this.iconWidth;
            set
            {
                if (value == iconWidth)
                {
                    return;
                }
                this.iconWidth = value;
                Invalidate();
            }
        }

        /// <summary>
        /// Always reports DropDownList and ignores assignments, keeping the list style the
        /// constructor sets on the base property. It is hidden from the designer, so no value is
        /// serialised.
        /// </summary>
        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public new ComboBoxStyle DropDownStyle
        {
            get => ComboBoxStyle.DropDownList;
            set
            { return; }
        }

        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public new bool DroppedDown
        {
            get => droppedDown;
            set { }
        }

        /// <summary>
        /// Hides ComboBox.ItemHeight: it stores the value and repaints but never passes it to
        /// base.ItemHeight, which is set only by the ImageMiddleActive setter.
        /// </summary>
        [DefaultValue(18)]
        [Category("Behavior")]
        [Description("The height, in pixels, of a owner-draw combo box.")]
        public new int ItemHeight
        {
            get => itemHeight;
            set
            {
                if (itemHeight == value)
                    return;
                itemHeight = value;
                Invalidate();
            }
        }

        #endregion
        #endregion


        #region Internal Methods
        /// <summary>
        /// A null item is ignored, since Dictionary rejects null keys. An existing entry is
        /// overwritten, so each item has at most one icon; a null icon is stored like any other.
        /// </summary>
        public void SetIcon(object item, Image icon)
        {
            if (item == null)
                return;

            lock (iconSync)
            {
                if (icons.ContainsKey(item))
                {
                    icons[item] = icon;
                    return;
                }
                icons.Add(item, icon);
            }
        }

        /// <summary>
        /// The item must not be null, because Dictionary.ContainsKey throws ArgumentNullException
        /// for a null key. An item without an entry yields null.
        /// </summary>
        public Image GetIcon(object item)
        {
            lock (iconSync)
            {
                if (icons.ContainsKey(item))
                    return icons[item];
            }
            return null;
        }

        /// <summary>
        /// True once any item has an entry, even if the stored icon is null.
        /// </summary>
        public bool HasIcons()
        {
            lock (iconSync)
            {
                return icons.Keys.Count > 0;
            }
        }

        /// <summary>
        /// Follows the same rules as SetIcon: null items are skipped, and a second call for the
        /// same item replaces its font.
        /// </summary>
        public void SetItemFont(object item, Font font)
        {
            if (item == null)
                return;

            lock (fontSync)
            {
                if (customFonts.ContainsKey(item))
                {
                    customFonts[item] = font;
                    return;
                }
                customFonts.Add(item, font);
            }
        }

        public Font GetItemFont(object item)
        {
            lock (fontSync)
            {
                if (customFonts.ContainsKey(item))
                    return customFonts[item];
            }
            return null;
        }

        /// <summary>
        /// Clears only the fonts; icons are kept.
        /// </summary>
        public void ResetItemFonts()
        {
            lock (fontSync)
            {
                customFonts.Clear();
            }
        }

        /// <summary>
        /// The setter stores the given dictionary object itself, so SetIcon and GetIcon then read
        /// and write that same object.
        /// </summary>
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        [Browsable(false)]
        public Dictionary<object, Image> ComboboxIcons
        {
            get => this.icons;
            set
            {
                this.icons = value;
            }
        }

        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        [Browsable(false)]
        public Dictionary<object, Font> ComboBoxFonts
        {
            get => this.customFonts;
            set
            {
                this.customFonts = value;
            }
        }

        /// <summary>
        /// The source's icon and font dictionaries are stored directly rather than copied, so later
        /// changes through either object land in the same dictionary when the source exposes its
        /// own. Items, in contrast, are copied. The list is cleared first, so repeated calls do not
        /// duplicate entries.
        /// </summary>
        public void InitFromOtherInterface(IImageComboBox icombobox)
        {
            ComboboxIcons = icombobox.ComboboxIcons;
            Items.Clear();
            Items.AddRange(icombobox.ComboBoxItems);
            ComboBoxFonts = icombobox.ComboBoxFonts;
        }
        #endregion

        #region Constructor
        public ImageComboBox() : base()
        {
            new Obvoto.BaseClasses.Signature.SignatureCheck();

            // OwnerDrawFixed sends the painting of every list row to OnDrawItem, all rows sharing
            // one fixed height.
            DrawMode = DrawMode.OwnerDrawFixed;

            // UserPaint with AllPaintingInWmPaint makes the closed control paint only through
            // OnPaint, and double buffering draws the layered images off-screen before showing
            // them.
            DoubleBuffered = true;
            SetStyle(ControlStyles.SupportsTransparentBackColor, true);
            SetStyle(ControlStyles.OptimizedDoubleBuffer, true);
            SetStyle(ControlStyles.AllPaintingInWmPaint, true);
            SetStyle(ControlStyles.UserPaint, true);

            // The list style comes first: a combo box with an edit field (Mono's default style)
            // refuses a transparent back colour.
            base.DropDownStyle = ComboBoxStyle.DropDownList;
            BackColor = Color.Transparent;
            Margin = new Padding(0);

            ManualTextRendering = true;

            // Takes the localisation's text direction at construction. ControlIsRightToLeft can
            // change RightToLeft later, but the drawing code checks Loc.IsRightToLeftText
            // directly.
            RightToLeft =
                Loc.IsRightToLeftText ?
                    RightToLeft.Yes
                    :
                    RightToLeft.No;
        }
        #endregion

        #region Windows Interop Code
        /// <summary>
        /// Messages are intercepted only while the control is enabled. When it is disabled, every
        /// message, clicks included, reaches the base ComboBox.
        /// </summary>
        protected override void WndProc(ref Message m)
        {
            if (Enabled)
            {
                switch (m.Msg)
                {
                    // A press opens the custom menu instead of the native list and never reaches
                    // base.WndProc. Focus is taken first so the control holds focus while the menu
                    // is shown.
                    case DLL.WM_LBUTTONDOWN:
                        Focus();

                        // Setting the flag and invalidating before the menu is shown queues a
                        // repaint with the mouse-down images.
                        droppedDown = true;
                        Invalidate();

                        comboBoxItems = ComboBoxItems;
                        comboBoxDropDown = new ImageComboBoxDropDown(this);
                        foreach (object obj in Items)
                            comboBoxDropDown.AddItem(obj);
                        comboBoxDropDown.SelectedItem = SelectedItem;

                        // Handlers run after the menu has been filled with the items and
                        // selection, but before it is shown.
                        if (OnDropDownOpen != null)
                            OnDropDownOpen(this, new EventArgs());

                        // The menu is disposed and the state cleared before the result is applied,
                        // so selection-change handlers already see the control as closed.
                        object selectedItem = comboBoxDropDown.ShowDropDownMenu();
                        comboBoxDropDown.Dispose();
                        comboBoxDropDown = null;

                        droppedDown = false;
                        comboBoxItems = null;
                        Invalidate();

                        // A null result leaves the selection unchanged. If the current item is
                        // picked again while a modifier key such as Shift is held, the selection
                        // passes through null first, so the selection really changes even though
                        // the final item is the same.
                        if (selectedItem != null)
                        {
                            if (selectedItem == SelectedItem && ModifierKeys != Keys.None)
                                SelectedItem = null;
                            SelectedItem = selectedItem;
                        }

                        // Raised on every close, whether or not an item was chosen.
                        if (OnDropDownClose != null)
                            OnDropDownClose(this, new EventArgs());
                        return;
                    // Button release and double-click are swallowed so the base class does not
                    // react to the rest of the click.
                    case DLL.WM_LBUTTONUP:
                    case DLL.WM_LBUTTONDBLCLK:
                        return;
                }
            }
            base.WndProc(ref m);
        }
        #endregion

        #region Drawing
        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);

            // Only item counts are compared with the copy taken at opening. Five items then and
            // four now closes the menu, but replacing one item with another keeps the same count
            // and goes unnoticed.
            if (droppedDown && ComboBoxItems.Length != comboBoxItems.Length)
                ItemsChangedWhileDropDownOpen();

            // The disabled state wins over the dropped-down state, which wins over the normal
            // images.
            if (!Enabled)
                DrawImages(e.Graphics, imageLeftDisabled, imageMiddleDisabled, imageRightDisabled, imageArrowDisabled);
            else if (droppedDown)
                DrawImages(e.Graphics, imageLeftMousedown, imageMiddleMousedown, imageRightMousedown, imageArrowMousedown);
            else
                DrawImages(e.Graphics, imageLeftActive, imageMiddleActive, imageRightActive, imageArrowActive);

            // Text is the inherited ComboBox.Text; when it is empty, only the images are drawn.
            if (showText && Text.Length > 0)
            {
                var format = new StringFormat()
                {
                    LineAlignment = StringAlignment.Center,
                    Alignment = StringAlignment.Near,
                    Trimming = StringTrimming.EllipsisCharacter,
                    FormatFlags = StringFormatFlags.NoWrap
                };
                Brush fontbrush = new SolidBrush(Enabled ? textColor : disabledTextColor);

                // Offsets shrink the client rectangle. For example, a width of 120 with left 8 and
                // right 24 gives X 8 and width 88.
                var textRect = ClientRectangle;
                textRect.X += textOffsetLeft;
                textRect.Width -= textOffsetLeft + textOffsetRight;
                textRect.Y += textOffsetTop;
                textRect.Height -= textOffsetTop + textOffsetBottom;
                // For right-to-left text, X moves by the right offset minus the left one and the
                // width stays the same. In the example, X becomes 24, so the larger margin lands
                // on the left side, where the arrow is drawn in this mode.
                if (Loc.IsRightToLeftText)
                {
                    format.FormatFlags |= StringFormatFlags.DirectionRightToLeft;
                    textRect.X -= textOffsetLeft;
                    textRect.X += textOffsetRight;
                }

                // The hint is set on the paint Graphics just before drawing so the configured
                // rendering mode applies to this text.
                e.Graphics.TextRenderingHint = textRenderingHint;
                e.Graphics.DrawString(Text, Font, fontbrush, textRect, format);
                format.Dispose();

                fontbrush.Dispose();
                fontbrush = null;
            }
        }

        protected override void OnDrawItem(DrawItemEventArgs e)
        {
            // The index is -1 when there is no item to draw, for example with an empty list.
            if (e.Index < 0)
                return;

            object item = Items[e.Index];

            if (item == null)
                return;

            bool selected = (e.State & DrawItemState.Selected) > 0;

            if (selected)
            {
                // The middle selection piece fills the row width minus both end caps. A 100-pixel
                // row with 6-pixel caps gives 88. Each helper call's return value is where the
                // next piece starts.
                if (imageSelectionMiddle != null)
                {
                    int backgroundWidth = e.Bounds.Width;
                    if (imageSelectionLeft != null)
                        backgroundWidth -= imageSelectionLeft.Width;
                    if (imageSelectionRight != null)
                        backgroundWidth -= imageSelectionRight.Width;

                    int top = e.Bounds.Top;
                    int x = 0;
                    if (imageSelectionLeft != null)
                        x = GraphicsHelper.DrawImageHorizontal(
                            e.Graphics, imageSelectionLeft,
                            x, top, imageSelectionLeft.Width, 0, false, false);
                    x = GraphicsHelper.DrawImageHorizontal(
                        e.Graphics, imageSelectionMiddle,
                        x, top, backgroundWidth, 0, true, false);
                    if (imageSelectionRight != null)
                        x = GraphicsHelper.DrawImageHorizontal(
                            e.Graphics, imageSelectionRight,
                            x, top, imageSelectionRight.Width, 0, false, false);
                }
                else
                    e.DrawBackground();
            }
            else
            {
                // Even indexes use PrimaryBackColor and odd ones SecondaryBackColor. A fresh brush
                // is created and disposed for every row.
                Brush backgroundbrush = e.Index % 2 == 0 ?
                    new SolidBrush(primaryBackColor)
                    :
                    new SolidBrush(secondaryBackColor);
                e.Graphics.FillRectangle(backgroundbrush, e.Bounds);
                backgroundbrush.Dispose();
                backgroundbrush = null;
            }

            var textFormat = new StringFormat()
            {
                LineAlignment = StringAlignment.Center,
                Alignment = StringAlignment.Near,
                Trimming = StringTrimming.EllipsisCharacter,
                FormatFlags = StringFormatFlags.NoWrap
            };
            Brush fontbrush = new SolidBrush(selected ? selectedTextColor : textColor);
            var textRect = e.Bounds;
            // Inset by 2 pixels on each side so text does not touch the row edges.
            textRect.Inflate(-2, 0);

            e.Graphics.TextRenderingHint = textRenderingHint;
            // ImageComboBoxItem supplies its Text property; any other item is shown through
            // ToString.
            string text = item.ToString();
            if (item is ImageComboBoxItem)
                text = (item as ImageComboBoxItem).Text;
            // Rows get only the horizontal shift used by the closed control. With left 8 and right
            // 24, the text moves 16 pixels right; left-to-right rows ignore the offsets.
            if (Loc.IsRightToLeftText)
            {
                textFormat.FormatFlags |= StringFormatFlags.DirectionRightToLeft;
                textRect.X -= textOffsetLeft;
                textRect.X += textOffsetRight;
            }

            e.Graphics.DrawString(text, Font, fontbrush, textRect, textFormat);
            textFormat.Dispose();

            fontbrush.Dispose();
            fontbrush = null;
        }

        /// <summary>
        /// Draws one state's skin across the full control width: the left cap at its own width, the
        /// stretched middle, then the right cap. The arrow goes over the right cap for
        /// left-to-right text and over the left cap for right-to-left text.
        /// </summary>
        private void DrawImages(Graphics graphics,
            Image imageLeft, Image imageMiddle, Image imageRight, Image imageArrow)
        {
            if (graphics == null)
                return;
            if (imageMiddle == null)
                return;

            // The middle width is the control width minus both caps. A 150-pixel control with caps
            // of 10 and 30 leaves 110.
            int widthDrawer = Width;
            if (imageLeft != null)
                widthDrawer -= imageLeft.Width;
            if (imageRight != null)
                widthDrawer -= imageRight.Width;

            int x = 0;
            if (imageLeft != null)
            {
                x = GraphicsHelper.DrawImageHorizontal(
                    graphics, imageLeft,
                    x, 0, imageLeft.Width, 0, false, false);
                // The arrow starts at ArrowOffset from the left edge, where the left cap begins.
                // It is then centred over the cap by half of each size difference, using integer
                // division.
                if (imageArrow != null && Loc.IsRightToLeftText)
                {
                    var arrowTopLeft = new Point(arrowOffset, 0);
                    if (imageArrow.Width != imageLeft.Width)
                        arrowTopLeft.X += (imageLeft.Width - imageArrow.Width) / 2;
                    if (imageArrow.Height != imageLeft.Height)
                        arrowTopLeft.Y += (imageLeft.Height - imageArrow.Height) / 2;
                    GraphicsHelper.DrawImageHorizontal(
                        graphics, imageArrow,
                        arrowTopLeft.X, arrowTopLeft.Y, imageArrow.Width, 0, false, false);
                }
            }

            x = GraphicsHelper.DrawImageHorizontal(
                graphics, imageMiddle,
                x, 0, widthDrawer, 0, true, false);

            if (imageRight != null)
            {
                x = GraphicsHelper.DrawImageHorizontal(
                    graphics, imageRight,
                    x, 0, imageRight.Width, 0, false, false);
                if (imageArrow != null && !Loc.IsRightToLeftText)
                {
                    // Starts at x minus the cap's width, shifted left by ArrowOffset, then centred
                    // with integer division. A 30×24 cap with a 16×10 arrow adds 7 to both x and
                    // y.
                    var arrowTopLeft = new Point(x - imageRight.Width - arrowOffset, 0);
                    if (imageArrow.Width != imageRight.Width)
                        arrowTopLeft.X += (imageRight.Width - imageArrow.Width) / 2;
                    if (imageArrow.Height != imageRight.Height)
                        arrowTopLeft.Y += (imageRight.Height - imageArrow.Height) / 2;
                    GraphicsHelper.DrawImageHorizontal(
                        graphics, imageArrow,
                        arrowTopLeft.X, arrowTopLeft.Y, imageArrow.Width, 0, false, false);
                }
            }
        }

        public event EventHandler OnDropDownOpen = null;
        public event EventHandler OnDropDownClose = null;
        public event EventHandler OnItemsChangedWhileDropDownOpen = null;
        /// <summary>
        /// Always raises the event first, even when no menu is open, and closes the menu only while
        /// it is shown. OnPaint calls it when the item count changes, and other code may call it
        /// directly after editing the items.
        /// </summary>
        public void ItemsChangedWhileDropDownOpen()
        {
            if (OnItemsChangedWhileDropDownOpen != null)
                OnItemsChangedWhileDropDownOpen(this, EventArgs.Empty);

            if (!droppedDown)
                return;

            if (comboBoxDropDown == null)
                return;

            comboBoxDropDown.Close();
        }
        #endregion

        /// <summary>
        /// These explicit implementations are reachable only through an IImageComboBox reference
        /// and forward to the inherited layout methods.
        /// </summary>
        void IImageComboBox.SuspendLayout()
        {
            SuspendLayout();
        }

        void IImageComboBox.ResumeLayout()
        {
            ResumeLayout();
        }
    }
}
