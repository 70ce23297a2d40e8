namespace BaseClasses.UI
{
	using Obvoto.BaseClasses;
	using Obvoto.BaseClasses.UI;
	using System;
	using System.Collections.Generic;
	using System.ComponentModel;
	using System.Drawing;
	using System.Drawing.Text;
	using System.Globalization;
	using System.Windows;
	using System.Windows.Controls;
	using System.Windows.Media;
	using System.Windows.Media.Imaging;
	using Image = System.Drawing.Image;
	using Color = System.Drawing.Color;
	using Point = System.Windows.Point;

	/// <summary>
	/// Represents a Windows combo box control, with support for images. 
	/// This control uses graphics rendering, so it is not an exact match to Windows' supplied combo box control, but is similar and the same in spirit. 
	/// This user interface component also contains style features that are used in menu node. It contains properties for setting its appearance.
	/// </summary>
	public partial class wpfImageComboBox : System.Windows.Controls.ComboBox, IImageComboBox
	{
		#region variables

        /// <summary>
        /// Flag value indicating whether we are using NativeTextRendering or if we are manually rendering text.
        /// </summary>
        private bool manualTextRendering = false;

		/// <summary>
		/// Text for a separator nodes.
		/// </summary>
		public static string SEPARATOR = "-";

		/// <summary>
		/// Height of a separator.
		/// </summary>
		public static int SEPARATOR_HEIGHT = 10;

		/// <summary>
		/// Default font.
		/// </summary>
		public static System.Drawing.Font defaultFont = new System.Drawing.Font("Microsoft Sans Serif", 13);

		/// <summary>
		/// Stores the font.
		/// </summary>
		private Font font = defaultFont;

		/// <summary>
		/// Image used on the active, left side.
		/// </summary>
		private Image imageLeftActive;

		/// <summary>
		/// Image used on the active, middle side.
		/// </summary>
		private Image imageMiddleActive;

		/// <summary>
		/// Image used on the active, right side.
		/// </summary>
		private Image imageRightActive;

		/// <summary>
		/// Image used on the mouse down, left side.
		/// </summary>
		private Image imageLeftMousedown;

		/// <summary>
		/// Image used on the mouse down, middle side.
		/// </summary>
		private Image imageMiddleMousedown;

		/// <summary>
		/// Image used on the mouse down, right side.
		/// </summary>
		private Image imageRightMousedown;

		/// <summary>
		/// Image used on the disabled, left side.
		/// </summary>
		private Image imageLeftDisabled;

		/// <summary>
		/// Image used on the disabled, middle side.
		/// </summary>
		private Image imageMiddleDisabled;

		/// <summary>
		/// Image used on the disabled, right side.
		/// </summary>
		private Image imageRightDisabled;

		/// <summary>
		/// Image used for the active arrow.
		/// </summary>
		private Image imageArrowActive;

		/// <summary>
		/// Image used for the mouse down arrow.
		/// </summary>
		private Image imageArrowMousedown;

		/// <summary>
		/// Image used for the disabled arrow.
		/// </summary>
		private Image imageArrowDisabled;

		/// <summary>
		/// Image used on the selection, left side.
		/// </summary>
		private Image imageSelectionLeft = null;

		/// <summary>
		/// Image used on the selection, middle side.
		/// </summary>
		private Image imageSelectionMiddle = null;

		/// <summary>
		/// Image used on the selection, right side.
		/// </summary>
		private Image imageSelectionRight = null;

		/// <summary>
		/// Flag indicating whether the text is displayed.
		/// </summary>
		private bool showText = true;

		/// <summary>
		/// The BitmapImage for the left side of a button in active mode.
		/// </summary>
		private System.Windows.Media.Imaging.BitmapImage wpfImageLeftActive;

		/// <summary>
		/// The BitmapImage for the middle side of a button in active mode.
		/// </summary>
		private System.Windows.Media.Imaging.BitmapImage wpfImageMiddleActive;

		/// <summary>
		/// The BitmapImage for the right side of a button in active mode.
		/// </summary>
		private System.Windows.Media.Imaging.BitmapImage wpfImageRightActive;

		/// <summary>
		/// The BitmapImage for the left side of a button in mousedown mode.
		/// </summary>
		private System.Windows.Media.Imaging.BitmapImage wpfImageLeftMousedown;

		/// <summary>
		/// The BitmapImage for the middle side of a button in mousedown mode.
		/// </summary>
		private System.Windows.Media.Imaging.BitmapImage wpfImageMiddleMousedown;

		/// <summary>
		/// The BitmapImage for the right side of a button in mousedown mode.
		/// </summary>
		private System.Windows.Media.Imaging.BitmapImage wpfImageRightMousedown;

		/// <summary>
		/// The BitmapImage for the left side of a button in disabled mode.
		/// </summary>
		private System.Windows.Media.Imaging.BitmapImage wpfImageLeftDisabled;

		/// <summary>
		/// The BitmapImage for the middle side of a button in disabled mode.
		/// </summary>
		private System.Windows.Media.Imaging.BitmapImage wpfImageMiddleDisabled;

		/// <summary>
		/// The BitmapImage for the right side of a button in disabled mode.
		/// </summary>
		private System.Windows.Media.Imaging.BitmapImage wpfImageRightDisabled;

		/// <summary>
		/// The BitmapImage for the active arrow.
		/// </summary>
		private System.Windows.Media.Imaging.BitmapImage wpfImageArrowActive;

		/// <summary>
		/// The BitmapImage for the mouse down arrow.
		/// </summary>
		private System.Windows.Media.Imaging.BitmapImage wpfImageArrowMousedown;

		/// <summary>
		/// The BitmapImage for the disabled arrow.
		/// </summary>
		private System.Windows.Media.Imaging.BitmapImage wpfImageArrowDisabled;

		/// <summary>
		/// Defines the color of the text.
		/// </summary>
		private Color textColor = Color.Black;

		/// <summary>
		/// Defines the color of the text when the control is disabled.
		/// </summary>
		private Color disabledTextColor = Color.DimGray;

		/// <summary>
		/// Defines the color of the selected text.
		/// </summary>
		private Color selectedTextColor = Color.Black;

		/// <summary>
		/// A nothing object for locking.
		/// </summary>
		private object lockIconObject = new object();

		/// <summary>
		/// Offset to the text on the left side.
		/// </summary>
		private int textOffsetLeft = 0;

		/// <summary>
		/// Offset to the text on the right side.
		/// </summary>
		private int textOffsetRight = 0;

		/// <summary>
		/// Offset to the text from the top.
		/// </summary>
		private int textOffsetTop = 0;

		/// <summary>
		/// Offset to the text from the bottom.
		/// </summary>
		private int textOffsetBottom = 0;

		/// <summary>
		/// Offset to the arrow.
		/// </summary>
		private int arrowOffset = 0;

		/// <summary>
		/// Text rendering hint for the node text.
		/// </summary>
		private TextRenderingHint textRenderingHint = TextRenderingHint.AntiAlias;

		/// <summary>
		/// The primary background color that is being striped.
		/// </summary>
		private Color primaryBackColor = Color.White;

		/// <summary>
		/// The secondary background color that is being striped.
		/// </summary>
		private Color secondaryBackColor = Color.White;

		/// <summary>
		/// Color of the border.
		/// </summary>
		private Color borderColor = Color.Black;

		/// <summary>
		/// Height of a node.
		/// </summary>
		private int itemHeight = 18;

		/// <summary>
		/// A dictionary of items and icons.
		/// </summary>
		private Dictionary<object, Image> itemIcons = new Dictionary<object, Image>();

		/// <summary>
		/// A nothing object for locking.
		/// </summary>
		private object lockFontObject = new object();

		/// <summary>
		/// Icon width.
		/// </summary>
		private int iconWidth = 18;

		/// <summary>
		/// A dictionary of items and fonts.
		/// </summary>
		private Dictionary<object, Font> itemFonts = new Dictionary<object, Font>();

		/// <summary>
		/// Flag value indicating whether the dropdown menu is opened.
		/// </summary>
		private bool isDroppedDown = false;

		/// <summary>
		/// Handler for a change of the selected item.
		/// </summary>
		public SelectionChangedDelegate SelectedItemChanged;

		#endregion

		/// <summary>
		/// Gets the combo box location.
		/// </summary>
		public System.Drawing.Point ComboBoxLocation
		{
			get
			{
				return Location;
			}
		}

		/// <summary>
		/// Gets/sets the height.
		/// </summary>
		public int ComboBoxHeight
		{
			get
			{
				// The double Height is truncated to int, so a height of 24.7 reads back as 24.
				return (int)Height;
			}
			set
			{
				Height = value;
			}
		}

		/// <summary>
		/// Gets/sets the width.
		/// </summary>
		public int ComboBoxWidth
		{
			get
			{
				return (int)Width;
			}
			set
			{
				Width = value;
			}
		}

        /// <summary>
        /// Gets/sets the combo box text rendering hint.
        /// </summary>
        public TextRenderingHint ComboBoxTextRenderingHint
        {
            get
            {
                return textRenderingHint;
            }
            set
            {
                textRenderingHint = value;
            }
        }

        /// <summary>
        /// Gets/sets the item icon collection.
        /// </summary>
        public System.Collections.Generic.Dictionary<object, System.Drawing.Image> ComboboxIcons
        {
            get
            {
                return itemIcons;
            }
            set
            {
                itemIcons = value;
            }
        }

        /// <summary>
        /// Gets/sets the component font collection.
        /// </summary>
        public System.Collections.Generic.Dictionary<object, System.Drawing.Font> ComboBoxFonts
        {
            get
            {
                return itemFonts;
            }
            set
            {
                itemFonts = value;
            }
        }

        /// <summary>
        /// Gets/sets the manual text rendering flag.
        /// </summary>
        public bool ManualTextRendering
        {
            get
            {
                return manualTextRendering;
            }
            set
            {
                manualTextRendering = value;
                if (manualTextRendering)
                {
                    // A transparent Foreground hides the base ComboBox's own text, so only the
                    // text drawn in OnRender is visible. Switching back copies TextColor into the
                    // Foreground brush. A later TextColor change reaches Foreground only when this
                    // property or Font is set again.
                    this.Foreground = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Colors.Transparent);
                }
                else
                {
                    var color = System.Windows.Media.Color.FromArgb(textColor.A, textColor.R, textColor.G, textColor.B);
                    this.Foreground = new System.Windows.Media.SolidColorBrush(color);
                }
            }
        }

        /// <summary>
        /// Gets the combo box items.
        /// </summary>
        public Object[] ComboBoxItems
        {
            get
            {
                // The array returned is a snapshot; changing it does not change Items.
                Object[] itemsAsArray = new Object[Items.Count];
                Items.CopyTo(itemsAsArray, 0);
                return itemsAsArray;
            }
        }

        /// <summary>
        /// Gets/sets the combo box selected indes.
        /// </summary>
        public Object ComboBoxSelectedItem
        {
            get
            {
                return SelectedItem;
            }
            set
            {
                SelectedItem = value;
            }
        }

        /// <summary>
        /// Gets/sets the combo box font.
        /// </summary>
        public System.Drawing.Font ComboBoxFont
        {
            get
            {
                return Font;
            }
            set
            {
                Font = value;
            }
        }

		/// <summary>
		/// Flag value indicating whether the control has a right-to-left alignment.
		/// </summary>
		private bool isRightToLeft = false;

		/// <summary>
		/// Gets/sets the combo box isrighttoleft.
		/// </summary>
		public bool ControlIsRightToLeft
		{
			get { return isRightToLeft; }
			set { isRightToLeft = value; }
		}

        /// <summary>
        /// Gets/sets the combo box selected index.
        /// </summary>
        public int ComboBoxSelectedIndex
        {
            get
            {
                return SelectedIndex;
            }
            set
            {
                SelectedIndex = value;
            }
        }

		/// <summary>
		/// Gets/sets the combo box dropped down flag.
		/// </summary>
		public bool ComboBoxDroppedDown
		{
			get
			{
				return DroppedDown;
			}
			set
			{
				DroppedDown = value;
			}
		}

        /// <summary>
        /// Gets/sets the whether this control is enabled.
        /// </summary>
        public bool IsControlEnabled
        {
            get { return IsEnabled; }
            set { IsEnabled = value; }
        }

		#region IImageComboBox Members

		/// <summary>
		/// Returns the form status, whether it's a Windows Form or Web control.
		/// </summary>
		/// <returns>true if the form is a Windows Form, false otherwise.</returns>
		public bool IsFormsControl()
		{
			// Returning false tells IImageComboBox callers this is the WPF implementation, not the
			// forms one.
			return false;
		}

		/// <summary>
		/// Returns whether this control has a parent.
		/// </summary>
		/// <returns>True if there is a parent, false otherwise.</returns>
		public bool HasParent()
		{
			return Parent != null;
		}

		/// <summary>
		/// Suspends layout routines.
		/// </summary>
		public void SuspendLayout()
		{
		}

		/// <summary>
		/// Resumes layout routines.
		/// </summary>
		public void ResumeLayout()
		{
		}

		/// <summary>
		/// Clears all items.
		/// </summary>
		public void ClearItems()
		{
			Items.Clear();
		}

		/// <summary>
		/// Adds an item to the dropdown menu.
		/// </summary>
		/// <param name="item">Item to be added.</param>
		public void AddItem(Object item)
		{
            Items.Add(item);
		}

        /// <summary>
        /// Initializes the control from another implementation of an image combobox.
        /// </summary>
        /// <param name="icombobox">IImageComboBox implementation.</param>
        public void InitFromOtherInterface(IImageComboBox icombobox)
        {
            // The icon and font dictionaries are shared by reference, not copied. Later SetIcon or
            // SetItemFont calls on either control affect both.
            ComboboxIcons = icombobox.ComboboxIcons;
            // Items are cleared first, so the item list matches the source exactly instead of
            // being appended to.
            Items.Clear();
            foreach (var item in icombobox.ComboBoxItems)
            {
                Items.Add(item);
            }
            ComboBoxFonts = icombobox.ComboBoxFonts;
        }

		/// <summary>
		/// Gets the screen point.
		/// </summary>
		/// <returns>Point relative to the screen.</returns>
		public System.Drawing.Point GetScreenPoint()
		{
			if (HasParent())
			{
                // The point is taken relative to the parent and then mapped to the screen through
                // the parent. This requires the parent to be a Visual attached to a presentation
                // source. Coordinates are truncated to whole pixels.
                var point = ((System.Windows.Media.Visual)Parent).PointToScreen(LocationWPF);
				return new System.Drawing.Point((int)point.X, (int)point.Y);
			}
			// Without a parent the result is the screen origin, not the control's real position.
			return new System.Drawing.Point(0, 0);
		}

        /// <summary>
        /// Gets the location.
        /// </summary>
        public System.Windows.Point LocationWPF
        {
            get
            {
                // TranslatePoint from this control's origin into the parent's coordinates gives
                // the control's offset within the parent. A parent that is not a UIElement yields
                // (0, 0).
                if ((Parent != null) && (Parent is System.Windows.UIElement))
                {
                    return this.TranslatePoint(new System.Windows.Point(), ((System.Windows.UIElement)(Parent)));
                }
                return new System.Windows.Point(0, 0);
            }
        }

		/// <summary>
		/// Gets the location.
		/// </summary>
		public System.Drawing.Point Location
		{
			get
			{
				if ((Parent != null) && (Parent is System.Windows.UIElement))
				{
					// Same offset as LocationWPF, truncated to int for the System.Drawing-based
					// interface.
					var point = this.TranslatePoint(new System.Windows.Point(), (System.Windows.UIElement)Parent);
					return new System.Drawing.Point((int)point.X, (int)point.Y);
				}
				return new System.Drawing.Point(0, 0);
			}
		}

		#endregion

		#region App Setters/Getters

		/// <summary>
		/// Gets/sets the font.
		/// </summary>
		public Font Font
		{
			get
			{
                return font;
            }
			set
			{
                // Setting the font re-applies the Foreground rule that ManualTextRendering uses:
                // transparent in manual mode, TextColor otherwise.
                font = value;
                if (manualTextRendering)
                {
                    this.Foreground = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Colors.Transparent);
                }
                else
                {
                    var color = System.Windows.Media.Color.FromArgb(textColor.A, textColor.R, textColor.G, textColor.B);
                    this.Foreground = new System.Windows.Media.SolidColorBrush(color);
                }
			}
		}

		/// <summary>
		/// Gets/sets the image used on the active, left side.
		/// </summary>
		[Category("Images")]
		[Description("Active, left")]
		[DefaultValue(null)]
		public Image ImageLeftActive
		{
			get
			{
				return imageLeftActive;
			}
			set
			{
				// Images are compared by reference, so assigning the same instance again skips the
				// conversion and the redraw. A separate instance with the same pixels is converted
				// anew.
				if (this.imageLeftActive == value)
				{
					return;
				}
				this.imageLeftActive = value;
                // The WPF copy is made once here, so OnRender never converts System.Drawing images
                // while painting. Each state's WPF fields are filled only through these setters.
                this.wpfImageLeftActive = GraphicsHelper.ToWpfBitmap(value);
				Invalidate();
			}
		}

		/// <summary>
		/// Gets/sets the image used on the active, middle side.
		/// </summary>
		[Category("Images")]
		[Description("Active, niddle")]
		[DefaultValue(null)]
		public Image ImageMiddleActive
		{
			get
			{
				return imageMiddleActive;
			}
			set
			{
				if (this.imageMiddleActive == value)
				{
					return;
				}
				this.imageMiddleActive = value;
                this.wpfImageMiddleActive = GraphicsHelper.ToWpfBitmap(value);
				Invalidate();
			}
		}

		/// <summary>
		/// Gets/sets the image used on the active, right side.
		/// </summary>
		[Category("Images")]
		[Description("Active, right")]
		[DefaultValue(null)]
		public Image ImageRightActive
		{
			get
			{
				return imageRightActive;
			}
			set
			{
				if (this.imageRightActive == value)
				{
					return;
				}
				this.imageRightActive = value;
                this.wpfImageRightActive = GraphicsHelper.ToWpfBitmap(value);
				Invalidate();
			}
		}

		/// <summary>
		/// Gets/sets the image used on the mouse down, left side.
		/// </summary>
		[Category("Images")]
		[Description("Mousedown, left")]
		[DefaultValue(null)]
		public Image ImageLeftMousedown
		{
			get
			{
				return imageLeftMousedown;
			}
			set
			{
				if (this.imageLeftMousedown == value)
				{
					return;
				}
				this.imageLeftMousedown = value;
                this.wpfImageLeftMousedown = GraphicsHelper.ToWpfBitmap(value);
				Invalidate();
			}
		}

		/// <summary>
		/// Gets/sets the image used on the mouse down, middle side.
		/// </summary>
		[Category("Images")]
		[Description("Mousedown, middle")]
		[DefaultValue(null)]
		public Image ImageMiddleMousedown
		{
			get
			{
				return imageMiddleMousedown;
			}
			set
			{
				if (this.imageMiddleMousedown == value)
				{
					return;
				}
				this.imageMiddleMousedown = value;
                this.wpfImageMiddleMousedown = GraphicsHelper.ToWpfBitmap(value);
				Invalidate();
			}
		}

		/// <summary>
		/// Gets/sets the image used on the mouse down, right side.
		/// </summary>
		[Category("Images")]
		[Description("Mousedown, right")]
		[DefaultValue(null)]
		public Image ImageRightMousedown
		{
			get
			{
				return imageRightMousedown;
			}
			set
			{
				if (this.imageRightMousedown == value)
				{
					return;
				}
				this.imageRightMousedown = value;
                this.wpfImageRightMousedown = GraphicsHelper.ToWpfBitmap(value);
				Invalidate();
			}
		}

		/// <summary>
		/// Gets/sets the image used on the disabled, left side.
		/// </summary>
		[Category("Images")]
		[Description("Disabled, left")]
		[DefaultValue(null)]
		public Image ImageLeftDisabled
		{
			get
			{
				return imageLeftDisabled;
			}
			set
			{
				if (this.imageLeftDisabled == value)
				{
					return;
				}
				this.imageLeftDisabled = value;
                this.wpfImageLeftDisabled = GraphicsHelper.ToWpfBitmap(value);
				Invalidate();
			}
		}

		/// <summary>
		/// Gets/sets the image used on the disabled, middle side.
		/// </summary>
		[Category("Images")]
		[Description("Disabled, middle")]
		[DefaultValue(null)]
		public Image ImageMiddleDisabled
		{
			get
			{
				return imageMiddleDisabled;
			}
			set
			{
				if (this.imageMiddleDisabled == value)
				{
					return;
				}
				this.imageMiddleDisabled = value;
                this.wpfImageMiddleDisabled = GraphicsHelper.ToWpfBitmap(value);
				Invalidate();
			}
		}

		/// <summary>
		/// Gets/sets the image used on the disabled, right side.
		/// </summary>
		[Category("Images")]
		[Description("Disabled, right")]
		[DefaultValue(null)]
		public Image ImageRightDisabled
		{
			get
			{
				return imageRightDisabled;
			}
			set
			{
				if (this.imageRightDisabled == value)
				{
					return;
				}
				this.imageRightDisabled = value;
                this.wpfImageRightDisabled = GraphicsHelper.ToWpfBitmap(value);
				Invalidate();
			}
		}

		/// <summary>
		/// Gets/sets the image used for the active arrow.
		/// </summary>
		[Category("Images")]
		[Description("Arrow, active")]
		[DefaultValue(null)]
		public Image ImageArrowActive
		{
			get
			{
				return imageArrowActive;
			}
			set
			{
				if (this.imageArrowActive == value)
				{
					return;
				}
				this.imageArrowActive = value;
                this.wpfImageArrowActive = GraphicsHelper.ToWpfBitmap(value);
				Invalidate();
			}
		}

		/// <summary>
		/// Gets/sets the image used for the mouse down arrow.
		/// </summary>
		[Category("Images")]
		[Description("Arrow, Mousedown")]
		[DefaultValue(null)]
		public Image ImageArrowMousedown
		{
			get
			{
				return imageArrowMousedown;
			}
			set
			{
				if (this.imageArrowMousedown == value)
				{
					return;
				}
				this.imageArrowMousedown = value;
                this.wpfImageArrowMousedown = GraphicsHelper.ToWpfBitmap(value);
				Invalidate();
			}
		}

		/// <summary>
		/// Gets/sets the image used for the disabled arrow.
		/// </summary>
		[Category("Images")]
		[Description("Arrow, Disabled")]
		[DefaultValue(null)]
		public Image ImageArrowDisabled
		{
			get
			{
				return imageArrowDisabled;
			}
			set
			{
				if (this.imageArrowDisabled == value)
				{
					return;
				}
				this.imageArrowDisabled = value;
                this.wpfImageArrowDisabled = GraphicsHelper.ToWpfBitmap(value);
				Invalidate();
			}
		}

		/// <summary>
		/// Gets/sets the primary background color, striped in a dropdown.
		/// </summary>
		[Category("Appearance")]
		[Description("Primary color for striped background")]
		public System.Drawing.Color PrimaryBackColor
		{
			get
			{
				return primaryBackColor;
			}
			set
			{
				if (primaryBackColor == value)
				{
					return;
				}
				primaryBackColor = value;
				Invalidate();
			}
		}

		/// <summary>
		/// Gets/sets the secondary background color, striped in a dropdown.
		/// </summary>
		[Category("Appearance")]
		[Description("Secondary color for striped background")]
		public System.Drawing.Color SecondaryBackColor
		{
			get
			{
				return secondaryBackColor;
			}
			set
			{
				if (secondaryBackColor == value)
				{
					return;
				}
				secondaryBackColor = value;
				Invalidate();
			}
		}

		/// <summary>
		/// Gets/sets the border color.
		/// </summary>
		[Category("Appearance")]
		[Description("Border color for dropdown menu")]
		public System.Drawing.Color BorderColor
		{
			get
			{
				return borderColor;
			}
			set
			{
				if (borderColor == value)
				{
					return;
				}
				borderColor = value;
				Invalidate();
			}
		}

		/// <summary>
		/// Gets/sets the image used on the selection, left side.
		/// </summary>
		[Category("Selection")]
		[Description("Left image for selected node")]
		public Image ImageSelectionLeft
		{
			get
			{
				return imageSelectionLeft;
			}
			set
			{
				// Selection images keep no WPF copy, and OnRender in this class never draws them.
				if (this.imageSelectionLeft == value)
				{
					return;
				}
				this.imageSelectionLeft = value;
				Invalidate();
			}
		}

		/// <summary>
		/// Gets/sets the image used on the selection, middle side.
		/// </summary>
		[Category("Selection")]
		[Description("Middle image for selected node")]
		public Image ImageSelectionMiddle
		{
			get
			{
				return imageSelectionMiddle;
			}
			set
			{
				if (this.imageSelectionMiddle == value)
				{
					return;
				}
				this.imageSelectionMiddle = value;
				Invalidate();
			}
		}

		/// <summary>
		/// Gets/sets the image used on the selection, right side.
		/// </summary>
		[Category("Selection")]
		[Description("Right image for selected node")]
		public Image ImageSelectionRight
		{
			get
			{
				return imageSelectionRight;
			}
			set
			{
				if (this.imageSelectionRight == value)
				{
					return;
				}
				this.imageSelectionRight = value;
				Invalidate();
			}
		}

		/// <summary>
		/// Gets/sets the text displayed on the button.
		/// </summary>
		[Category("Text")]
		[Description("Show text on button")]
		[DefaultValue(true)]
		public bool ShowText
		{
			get
			{
				return showText;
			}
			set
			{
                if (showText == value)
				{
					return;
				}
				showText = value;
				Invalidate();
			}
		}

		/// <summary>
		/// Gets/sets the text color.
		/// </summary>
		[Category("Text")]
		[Description("Text color")]
		[DefaultValue(0)]
		public System.Drawing.Color TextColor
		{
			get
			{
				return textColor;
			}
			set
			{
				if (textColor == value)
				{
					return;
				}
				textColor = value;
				Invalidate();
			}
		}

		/// <summary>
		/// Gets/sets the text color, when disabled.
		/// </summary>
		[Category("Text")]
		[Description("Text color")]
		[DefaultValue(0)]
		public System.Drawing.Color DisabledTextColor
		{
			get
			{
				return disabledTextColor;
			}
			set
			{
				if (disabledTextColor == value)
				{
					return;
				}
				disabledTextColor = value;
				Invalidate();
			}
		}

		/// <summary>
		/// Gets/sets the text color when selected.
		/// </summary>
		[Category("Text")]
		[Description("Text color")]
		[DefaultValue(0)]
		public System.Drawing.Color SelectedTextColor
		{
			get
			{
				return selectedTextColor;
			}
			set
			{
				if (selectedTextColor == value)
				{
					return;
				}
				selectedTextColor = value;
				Invalidate();
			}
		}

		/// <summary>
		/// Gets/sets the text offset.
		/// </summary>
		[Category("Text")]
		[Description("Text offset")]
		[DefaultValue(0)]
		public int TextOffsetLeft
		{
			get
			{
				return textOffsetLeft;
			}
			set
			{
				if (textOffsetLeft == value)
				{
					return;
				}
				textOffsetLeft = value;
				Invalidate();
			}
		}

		/// <summary>
		/// Gets/sets the text offset.
		/// </summary>
		[Category("Text")]
		[Description("Text offset")]
		[DefaultValue(0)]
		public int TextOffsetRight
		{
			get
			{
				return textOffsetRight;
			}
			set
			{
				if (textOffsetRight == value)
				{
					return;
				}
				textOffsetRight = value;
				Invalidate();
			}
		}

		/// <summary>
		/// Gets/sets the text offset.
		/// </summary>
		[Category("Text")]
		[Description("Text offset")]
		[DefaultValue(0)]
		public int TextOffsetTop
		{
			get
			{
				return textOffsetTop;
			}
			set
			{
				if (textOffsetTop == value)
				{
					return;
				}
				textOffsetTop = value;
				Invalidate();
			}
		}

		/// <summary>
		/// Gets/sets the text offset.
		/// </summary>
		[Category("Text")]
		[Description("Text offset")]
		[DefaultValue(0)]
		public int TextOffsetBottom
		{
			get
			{
				return textOffsetBottom;
			}
			set
			{
				if (textOffsetBottom == value)
				{
					return;
				}
				textOffsetBottom = value;
				Invalidate();
			}
		}

		/// <summary>
		/// Gets/sets the text rendering hint.
		/// </summary>
		[Category("Text")]
		[Description("Text rendering hint")]
		[DefaultValue(TextRenderingHint.AntiAlias)]
		public TextRenderingHint TextRenderingHint
		{
			get
			{
				return textRenderingHint;
			}
			set
			{
				if (textRenderingHint == value)
				{
					return;
				}
				textRenderingHint = value;
				Invalidate();
			}
		}

		/// <summary>
		/// Gets/sets the arrow offset.
		/// </summary>
		[Category("Arrow")]
		[Description("Offset")]
        [DefaultValue(0)]
        public int ArrowOffset
		{
			get
			{
				return arrowOffset;
			}
			set
			{
				if (value == arrowOffset)
				{
					return;
				}
                arrowOffset = value;
				Invalidate();
			}
		}

		/// <summary>
		/// Gets/sets the width of an icon.
		/// </summary>
		[Category("Icons")]
		[Description("Icon width")]
		[DefaultValue(18)]
		public int IconWidth
		{
			get
			{
				return iconWidth;
			}
			set
			{
				if (value == iconWidth)
				{
					return;
				}
				iconWidth = value;
				Invalidate();
			}
		}

		/// <summary>
		/// Gets/sets the drop down flag.
		/// </summary>
		[Browsable(false)]
		public bool DroppedDown
		{
			get
			{
				return isDroppedDown;
			}
			set
			{
                
			}
		}

        /// <summary>
        /// Gets/sets the height of an item.
        /// </summary>
		[Category("Behavior")]
		[Description("The height, in pixels, of a owner-draw combo box.")]
		[DefaultValue(18)]
		public int ItemHeight
		{
			get
			{
				return itemHeight;
			}
			set
			{
				if (itemHeight == value)
				{
					return;
				}
				itemHeight = value;
				Invalidate();
			}
		}

		#endregion

		#region App Events

		/// <summary>
		/// Raised when the dropdown menu opens.
		/// </summary>
		public event EventHandler OnDropDownOpen;

		/// <summary>
		/// Raised when the dropdown menu closes.
		/// </summary>
		public event EventHandler OnDropDownClose;

		#endregion

		

		#region App Functionality

        /// <summary>
        /// Sets the icon for an item.
        /// </summary>
        /// <param name="item">Node.</param>
        /// <param name="icon">Icon of node.</param>
		public void SetIcon(object item, System.Drawing.Image icon)
		{
            // A null item is ignored here, because a Dictionary cannot hold a null key.
            if (item == null)
            {
                return;
            }

			// Setting an existing key replaces its icon, so each item holds at most one icon. A
			// null icon is stored as a value and GetIcon returns it like a missing entry.
			lock (lockIconObject)
			{
                if (itemIcons.ContainsKey(item))
				{
                    itemIcons[item] = icon;
					return;
				}
                itemIcons.Add(item, icon);
			}
		}

        /// <summary>
        /// Gets the icon for an item.
        /// </summary>
        /// <param name="item">Node.</param>
        /// <returns>Icon of the node.</returns>
		public System.Drawing.Image GetIcon(object item)
		{
			// A null item reaches Dictionary.ContainsKey, which throws ArgumentNullException;
			// SetIcon guards against null, but this method does not.
			lock (lockIconObject)
			{
				if (itemIcons.ContainsKey(item))
				{
                    return itemIcons[item];
				}
			}
			return null;
		}

        /// <summary>
        /// Returns whether icons are set.
        /// </summary>
        /// <returns>True if icons are set, false otherwise.</returns>
		public bool HasIcons()
		{
			lock (lockIconObject)
			{
                // True as soon as any item has an entry, even if that entry's icon is null.
                return itemIcons.Keys.Count > 0;
			}
		}

        /// <summary>
        /// Sets the font for an item.
        /// </summary>
        /// <param name="item">Node.</param>
        /// <param name="font">Font of node.</param>
		public void SetItemFont(object item, System.Drawing.Font font)
		{
            // Null items are ignored for the same reason as in SetIcon. Setting an existing key
            // replaces its font.
            if (item == null)
            {
                return;
            }

			lock (lockFontObject)
			{
                if (itemFonts.ContainsKey(item))
				{
                    itemFonts[item] = font;
					return;
				}
                itemFonts.Add(item, font);
			}
		}

        /// <summary>
        /// Gets the font for an item.
        /// </summary>
        /// <param name="item">Node.</param>
        /// <returns>Font of the node.</returns>
		public System.Drawing.Font GetItemFont(object item)
		{
			// A null item throws ArgumentNullException from ContainsKey. A missing entry returns
			// null, so callers fall back to the control's own Font.
			lock (lockFontObject)
			{
				if (itemFonts.ContainsKey(item))
				{
                    return itemFonts[item];
				}
			}
			return null;
		}

        /// <summary>
        /// Resets all item fonts.
        /// </summary>
		public void ResetItemFonts()
		{
			lock (lockFontObject)
			{
                // Only per-item fonts are removed. The control's own Font is unchanged, and items
                // fall back to it.
                itemFonts.Clear();
			}
		}

		#endregion

        #region WPF

        /// <summary>
        /// Constructor.
        /// </summary>
        public wpfImageComboBox()
        {
            try
            {
                // A failure while loading the XAML is logged and swallowed, so the control is
                // still constructed, with whatever template state was reached.
                this.InitializeComponent();
            }
            catch (Exception e)
            {
                Obvoto.BaseClasses.Common.WriteExceptionToEventLog(e);
            }
        }

        /// <summary>
        /// Paint the image combo box.
        /// </summary>
        /// <param name="drawingContext">Context for the drawing ops</param>
        protected override void OnRender(DrawingContext drawingContext)
        {
            // call the base
            base.OnRender(drawingContext);

            BitmapImage leftImage = null;
            BitmapImage middleImage = null;
            BitmapImage rightImage = null;
            BitmapImage arrowImage = null;
            // disabled
            if (!IsEnabled)
            {
                leftImage = wpfImageLeftDisabled;
                middleImage = wpfImageMiddleDisabled;
                rightImage = wpfImageRightDisabled;
                arrowImage = wpfImageArrowDisabled;
            }
                // mousedown
            else if (isDroppedDown)
            {
                leftImage = wpfImageLeftMousedown;
                middleImage = wpfImageMiddleMousedown;
                rightImage = wpfImageRightMousedown;
                arrowImage = wpfImageArrowMousedown;
            }
                // active
            else
            {
                leftImage = wpfImageLeftActive;
                middleImage = wpfImageMiddleActive;
                rightImage = wpfImageRightActive;
                arrowImage = wpfImageArrowActive;
            }

            // verify the images are otherwise valid
            if (leftImage == null || middleImage == null || rightImage == null || arrowImage == null)
            {
                return;
            }

            // now draw the images
            double imageY = (this.ActualHeight - leftImage.Height) / 2.0;
            Rect leftImageRect = new Rect(0, imageY, leftImage.Width, leftImage.Height);
            // The middle piece is stretched to fill whatever width the two caps leave. Example:
            // Width 200, left cap 10 and right cap 20 give a middle 170 wide at x = 10, with the
            // right cap at x = 180. If the caps together are wider than the control, the width
            // is held at zero.
            Rect middleImageRect = new Rect(leftImage.Width, imageY, Math.Max(0.0, this.ActualWidth - leftImage.Width - rightImage.Width), middleImage.Height);
            Rect rightImageRect = new Rect(leftImage.Width + middleImageRect.Width, imageY, rightImage.Width, rightImage.Height);
            // The arrow starts at the shared imageY and is then shifted horizontally, and
            // vertically centred, within whichever end cap it overlays.
            Rect arrowRect = new Rect(0, imageY, arrowImage.Width, arrowImage.Height);
            // In right-to-left mode the arrow sits over the left cap. ArrowOffset moves it inward
            // from the left edge, and the width difference centres it within the cap. Example: cap
            // 10 wide and arrow 6 wide with offset 0 give X = 2.
            if (ControlIsRightToLeft)
            {
                arrowRect.X = arrowOffset;
                if (leftImage.Width != arrowImage.Width)
                {
                    arrowRect.X += (leftImage.Width - arrowImage.Width) / 2.0;
                }
                if (leftImage.Height != arrowImage.Height)
                {
                    arrowRect.Y += (leftImage.Height - arrowImage.Height) / 2.0; 
                }
            }
            else
            {
                // In left-to-right mode the arrow sits over the right cap, and ArrowOffset moves
                // it leftward. Example: left 10, middle 170, right cap 20, arrow 12 and offset 3
                // give X = 180 - 3 + 4 = 181.
                arrowRect.X = leftImage.Width + middleImageRect.Width - arrowOffset;
                if (rightImage.Width != arrowImage.Width)
                {
                    arrowRect.X += (rightImage.Width - arrowImage.Width) / 2.0;
                }
                if (rightImage.Height != arrowImage.Height)
                {
                    arrowRect.Y += (rightImage.Height - arrowImage.Height) / 2.0;
                }
            }

            // Draw order matters: the arrow is drawn after the right and left caps so it stays on
            // top of them.
            drawingContext.DrawImage(leftImage, leftImageRect);
            drawingContext.DrawImage(middleImage, middleImageRect);
            drawingContext.DrawImage(rightImage, rightImageRect);
            drawingContext.DrawImage(arrowImage, arrowRect);

            // now draw the text, only if necessary
            if (this.SelectedItem != null)
            {
                this.Text = ComboBoxSelectedItem.ToString();
            }
            // Text is drawn here only in manual mode. Otherwise the base ComboBox shows its own
            // text in the Foreground brush.
            if (showText && (this.Text.Length > 0) && manualTextRendering)
            {
                // The initial white is always replaced, because both branches below assign a
                // colour.
                System.Windows.Media.Color color = System.Windows.Media.Colors.White;
                if (this.IsEnabled)
                {
                    color = System.Windows.Media.Color.FromArgb(textColor.A, textColor.R, textColor.G, textColor.B);
                }
                else
                {
                    color = System.Windows.Media.Color.FromArgb(disabledTextColor.A, disabledTextColor.R, disabledTextColor.G, disabledTextColor.B);
                }
                // The font size is converted from points to WPF device-independent units at 96 per
                // inch. Example: the 13 pt default font becomes 13 * 96 / 72 = 17.33. Only the
                // font's name is used, so its style (bold, italic) is not carried over.
                FormattedText ft = new FormattedText(this.Text, CultureInfo.CurrentCulture, 
                    ControlIsRightToLeft ? FlowDirection.RightToLeft : FlowDirection.LeftToRight, 
                    new Typeface(this.Font.Name), this.Font.SizeInPoints * 96.0 / 72.0, 
                    new SolidColorBrush(color));
                ft.TextAlignment = TextAlignment.Left;
                ft.Trimming = TextTrimming.CharacterEllipsis;
                // textOffsetX is the space kept on the left: TextOffsetLeft plus half the left
                // cap's width. Example: a cap 10 wide with offset 2 gives 7.
                int textOffsetX = textOffsetLeft + (int)leftImage.Width / 2;
                // Despite its name, textOffsetY is the horizontal space kept on the right:
                // TextOffsetRight, plus 4, plus the full right cap width, where the arrow usually
                // sits. Example: right cap 20 and offset 0 give 24.
                int textOffsetY = textOffsetRight + 4 + (int)rightImage.Width;
                // The text is centred vertically using whole-number halves. TextOffsetTop and
                // TextOffsetBottom are not used in this calculation.
                int textLocationY = (int)this.ActualHeight / 2 - (int)ft.Height / 2;
                // When the text is wider than the space between the two reserves, MaxTextWidth is
                // capped to that space, and CharacterEllipsis trims it. Example: Width 200 with
                // reserves 7 and 24 caps it at 169.
                if (ft.Width > this.ActualWidth - textOffsetX - textOffsetY)
                {
                    ft.MaxTextWidth = Math.Max(0.0, this.ActualWidth - textOffsetX - textOffsetY);
                }
                Point textLocation;
                if (!ControlIsRightToLeft)
                {
                    textLocation = new Point(textOffsetX, textLocationY);
                }
                else
                {
                    // In right-to-left flow the origin is placed at the right reserve, Width -
                    // textOffsetY, rather than at the left offset.
                    textLocation = new Point((int)this.ActualWidth - textOffsetY, textLocationY);
                }
                drawingContext.DrawText(ft, textLocation);
            }
        }

        #endregion

		#region Control Overrides

        /// <summary>
        /// Shows the dropdown menu.
        /// </summary>
        /// <param name="e">Args of the event.</param>
		protected override void OnDropDownOpened(EventArgs e)
		{
            ShowCustomDropDown();
		}

        /// <summary>
        /// Opens the dropdown menu as a popover.
        /// </summary>
        private void ShowCustomDropDown()
        {
            // This guard prevents a second dropdown from opening while one is already showing for
            // this control.
            if (isDroppedDown)
            {
                return;
            }

            // The hosting window, if it implements IPopOverWithOverrides, is told not to close
            // while the dropdown is open. Every path after this point re-allows closing at the
            // end, so the two calls stay paired.
            IPopOverWithOverrides iPopOver = System.Windows.Window.GetWindow(this) as IPopOverWithOverrides;
            if (iPopOver != null)
            {
                iPopOver.StopPopoverFromClosing();
            }
            this.Focus();
            // isDroppedDown is set and the control redrawn before the menu appears, so the
            // mouse-down skin shows while the list is open.
            isDroppedDown = true;
            Invalidate();
            ImageComboBoxDropDown dropdown = new ImageComboBoxDropDown(this);
            // The dropdown gets its own copy of the item list and the current selection. Changes
            // made to Items while it is open are not reflected in it.
            foreach (object item in this.Items)
            {
                dropdown.AddItem(item);
            }
            dropdown.SelectedItem = this.SelectedItem;
			if (OnDropDownOpen != null)
			{
				OnDropDownOpen(this, new EventArgs());
			}
            // Everything after this call runs once ShowDropDownMenu returns with the chosen item.
            // The dropdown is disposed, and the skin reverts to active.
            object selectedValue = dropdown.ShowDropDownMenu();
            dropdown.Dispose();
            isDroppedDown = false;
            Invalidate();
            // A null result leaves the current selection unchanged, so null can never be chosen as
            // an item through the dropdown.
            if (selectedValue != null)
            {
                SelectedItem = selectedValue;
            }
			// OnDropDownClose is raised after SelectedItem has been updated, so its handlers see
			// the new selection.
			if (OnDropDownClose != null)
			{
				OnDropDownClose(this, new EventArgs());
			}
			this.InvalidateVisual();
            if (iPopOver != null)
            {
                iPopOver.AllowPopoverClosing();
            }
        }

		/// <summary>
		/// Refreshes the control and redraws it.
		/// </summary>
		public void Invalidate()
		{
			// Invalidate maps the forms-style call onto InvalidateVisual, so every appearance
			// setter triggers a WPF re-render.
			this.InvalidateVisual();
		}

		#endregion

        /// <summary>
        /// Delegate for a change of the selected item.
        /// </summary>
        /// <param name="sender">Sender of the event.</param>
        /// <param name="e">Args of the event.</param>
        public delegate void SelectionChangedDelegate(object sender, SelectionChangedEventArgs e);
    }
}
