/*
 * Draws a tree in a child panel that is as tall as all visible rows and slides up and down inside
 * the control, with a separate scroll bar linked to that panel. Many TreeView features are pinned
 * to fixed values, so the custom drawing has one layout to follow: rows of ItemHeight pixels, in
 * the order GetVisibleNodes returns. Expand, collapse, select and resize events call UpdatePanel
 * to resize the panel, and panel_Paint draws each row through DrawNode. Mouse clicks on the panel
 * are mapped back to nodes by dividing their Y position by ItemHeight.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Text;
using System.Windows.Forms;
using Obvoto.BaseClasses.Signature;

namespace Obvoto.BaseClasses.UI
{
	public class AdvancedTreeView : TreeView
	{
		/// <summary>
		/// Child control that receives all row drawing and mouse input; its Top becomes negative as
		/// the tree is scrolled down, and OnAfterSelect and UpdatePanel move it directly.
		/// </summary>
		private AdvancedTreeViewScrollPanel panel = new AdvancedTreeViewScrollPanel();

		/// <summary>
		/// Scroll bar tied to panel in OnCreateControl; the ScrollBar image properties below
		/// forward to it.
		/// </summary>
		private AdvancedVScrollBar panelScroll = new AdvancedVScrollBar();

		/// <summary>
		/// Even rows use primaryBackColor and odd rows secondaryBackColor, both in DrawNode and in
		/// the stripes painted below the panel.
		/// </summary>
		private Color primaryBackColor = Color.FromKnownColor(KnownColor.Control);

		private Color secondaryBackColor = Color.FromKnownColor(KnownColor.Control);

		/// <summary>
		/// The three selection images are drawn only when all of them are set; if any is missing, a
		/// selected row gets the normal stripe instead.
		/// </summary>
		private Image selectionLeft;

		private Image selectionMiddle;

		private Image selectionRight;

		private Color selectedForeColor = Color.Black;

		private Image nodeIcon;

		private Image nodeOpenIcon;

		/// <summary>
		/// The offsets here and below are gaps in pixels that DrawNode adds to x before the node
		/// icon, the expander and the text.
		/// </summary>
		private int nodeIconOffset = 1;

		private Image iconPlus;

		private Image iconMinus;

		private int iconOffset = 1;

		private int textOffset = 1;

		private TextRenderingHint textRenderingHint = TextRenderingHint.AntiAlias;

		/// <summary>
		/// Hidden only from the designer's property grid; the value still reaches the base control.
		/// </summary>
		[Browsable(false)]
		public override Color BackColor
		{
			get
			{
				return base.BackColor;
			}
			set
			{
				base.BackColor = value;
			}
		}

		/// <summary>
		/// Like the other hidden properties below, the getter reports the value the constructor
		/// forces on the base TreeView, and the setter ignores its input. The hiding holds only
		/// through an AdvancedTreeView reference; code holding a plain TreeView reference reaches
		/// the base property.
		/// </summary>
		[Browsable(false)]
		public new bool CheckBoxes
		{
			get
			{
				return false;
			}
			set
			{
			}
		}

		[Browsable(false)]
		public new TreeViewDrawMode DrawMode
		{
			get
			{
				return TreeViewDrawMode.Normal;
			}
			set
			{
			}
		}

		[Browsable(false)]
		public new bool FullRowSelect
		{
			get
			{
				return true;
			}
			set
			{
			}
		}

		[Browsable(false)]
		public new bool Scrollable
		{
			get
			{
				return false;
			}
			set
			{
			}
		}

		[Browsable(false)]
		public new int ImageIndex
		{
			get
			{
				return -1;
			}
			set
			{
			}
		}

		[Browsable(false)]
		public new string ImageKey
		{
			get
			{
				return "";
			}
			set
			{
			}
		}

		[Browsable(false)]
		public new int SelectedImageIndex
		{
			get
			{
				return -1;
			}
			set
			{
			}
		}

		[Browsable(false)]
		public new string SelectedImageKey
		{
			get
			{
				return "";
			}
			set
			{
			}
		}

		/// <summary>
		/// The getter shows the base list but the setter drops assignments, so no image list can be
		/// attached through this type.
		/// </summary>
		[Browsable(false)]
		public new ImageList ImageList
		{
			get
			{
				return base.ImageList;
			}
			set
			{
			}
		}

		[Browsable(false)]
		public new ImageList StateImageList
		{
			get
			{
				return base.StateImageList;
			}
			set
			{
			}
		}

		[Browsable(false)]
		public new bool LabelEdit
		{
			get
			{
				return false;
			}
			set
			{
			}
		}

		[Browsable(false)]
		public new bool ShowLines
		{
			get
			{
				return false;
			}
			set
			{
			}
		}

		[Browsable(false)]
		public new bool ShowRootLines
		{
			get
			{
				return false;
			}
			set
			{
			}
		}

		[Browsable(false)]
		public new Color LineColor
		{
			get
			{
				return base.LineColor;
			}
			set
			{
			}
		}

		[Browsable(false)]
		public new bool ShowPlusMinus
		{
			get
			{
				return false;
			}
			set
			{
			}
		}

		/// <summary>
		/// Row height drives all layout: panel height, row positions and hit testing all multiply
		/// or divide by it. The setter also hands it to the scroll bar as its ScrollSize.
		/// </summary>
		public new int ItemHeight
		{
			get
			{
				return base.ItemHeight;
			}
			set
			{
                base.ItemHeight = value;
				if (panelScroll != null)
				{
					panelScroll.ScrollSize = value;
				}
			}
		}

		/// <summary>
		/// Each appearance setter in this group repaints only when the value actually changes.
		/// </summary>
		[Category("Appearance")]
		[DefaultValue(typeof(Color), "Control")]
		[Description("Primary color for striped background")]
		public Color PrimaryBackColor
		{
			get
			{
				return primaryBackColor;
			}
			set
			{
				if (primaryBackColor != value)
				{
					primaryBackColor = value;
					Invalidate();
				}
			}
		}

		[Description("Secondary color for striped background")]
		[DefaultValue(typeof(Color), "Control")]
		[Category("Appearance")]
		public Color SecondaryBackColor
		{
			get
			{
				return secondaryBackColor;
			}
			set
			{
				if (secondaryBackColor != value)
				{
					secondaryBackColor = value;
					Invalidate();
				}
			}
		}

		[Category("Appearance")]
		[DefaultValue(typeof(TextRenderingHint), "AntiAlias")]
		[Description("Text rendering")]
		public TextRenderingHint TextRenderingHint
		{
			get
			{
				return textRenderingHint;
			}
			set
			{
				if (textRenderingHint != value)
				{
					textRenderingHint = value;
					Invalidate();
				}
			}
		}

		[DefaultValue(null)]
		[Category("Selection")]
		[Description("Left image for selected node")]
		public Image SelectionLeft
		{
			get
			{
				return selectionLeft;
			}
			set
			{
				if (selectionLeft != value)
				{
					selectionLeft = value;
					Invalidate();
				}
			}
		}

		[Category("Selection")]
		[Description("Middle image for selected node")]
		[DefaultValue(null)]
		public Image SelectionMiddle
		{
			get
			{
				return selectionMiddle;
			}
			set
			{
				if (selectionMiddle != value)
				{
					selectionMiddle = value;
					Invalidate();
				}
			}
		}

		[DefaultValue(null)]
		[Description("Right image for selected node")]
		[Category("Selection")]
		public Image SelectionRight
		{
			get
			{
				return selectionRight;
			}
			set
			{
				if (selectionRight != value)
				{
					selectionRight = value;
					Invalidate();
				}
			}
		}

		[DefaultValue(typeof(Color), "Black")]
		[Category("Selection")]
		[Description("Text color for selected node")]
		public Color SelectedForeColor
		{
			get
			{
				return selectedForeColor;
			}
			set
			{
				if (selectedForeColor != value)
				{
					selectedForeColor = value;
					Invalidate();
				}
			}
		}

		[Category("Nodes")]
		[DefaultValue(null)]
		[Description("Icon to show next to any node")]
		public Image NodeIcon
		{
			get
			{
				return nodeIcon;
			}
			set
			{
				if (nodeIcon != value)
				{
					nodeIcon = value;
					Invalidate();
				}
			}
		}

		[DefaultValue(null)]
		[Description("Icon to show next to any node if node is opened")]
		[Category("Nodes")]
		public Image NodeOpenIcon
		{
			get
			{
				return nodeOpenIcon;
			}
			set
			{
				if (nodeOpenIcon != value)
				{
					nodeOpenIcon = value;
					Invalidate();
				}
			}
		}

		[Category("Nodes")]
		[DefaultValue(1)]
		[Description("Free space before node icon")]
		public int NodeIconOffset
		{
			get
			{
				return nodeIconOffset;
			}
			set
			{
				if (nodeIconOffset != value)
				{
					nodeIconOffset = value;
					Invalidate();
				}
			}
		}

		[Description("Plus icon")]
		[Category("Nodes")]
		[DefaultValue(null)]
		public Image IconPlus
		{
			get
			{
				return iconPlus;
			}
			set
			{
				if (iconPlus != value)
				{
					iconPlus = value;
					Invalidate();
				}
			}
		}

		[DefaultValue(null)]
		[Description("Minus icon")]
		[Category("Nodes")]
		public Image IconMinus
		{
			get
			{
				return iconMinus;
			}
			set
			{
				if (iconMinus != value)
				{
					iconMinus = value;
					Invalidate();
				}
			}
		}

		[DefaultValue(1)]
		[Category("Nodes")]
		[Description("Free space before plus/minus icon")]
		public int IconOffset
		{
			get
			{
				return iconOffset;
			}
			set
			{
				if (iconOffset != value)
				{
					iconOffset = value;
					Invalidate();
				}
			}
		}

		[Category("Nodes")]
		[Description("Free space before text")]
		[DefaultValue(1)]
		public int TextOffset
		{
			get
			{
				return textOffset;
			}
			set
			{
				if (textOffset != value)
				{
					textOffset = value;
					Invalidate();
				}
			}
		}

		/// <summary>
		/// The ScrollBar properties store nothing here; each reads and writes the matching image on
		/// panelScroll, with Up mapped to LeftOrUp, Down to RightOrDown, Top to LeftOrTop and
		/// Bottom to RightOrBottom.
		/// </summary>
		[DefaultValue(null)]
		[Category("ScrollBar")]
		public Image ImageButtonUp_Active
		{
			get
			{
				return panelScroll.ImageButtonLeftOrUp_Active;
			}
			set
			{
				panelScroll.ImageButtonLeftOrUp_Active = value;
			}
		}

		[Category("ScrollBar")]
		[DefaultValue(null)]
		public Image ImageButtonUp_Disabled
		{
			get
			{
				return panelScroll.ImageButtonLeftOrUp_Disabled;
			}
			set
			{
				panelScroll.ImageButtonLeftOrUp_Disabled = value;
			}
		}

		[Category("ScrollBar")]
		[DefaultValue(null)]
		public Image ImageButtonUp_Mousedown
		{
			get
			{
				return panelScroll.ImageButtonLeftOrUp_Mousedown;
			}
			set
			{
				panelScroll.ImageButtonLeftOrUp_Mousedown = value;
			}
		}

		[DefaultValue(null)]
		[Category("ScrollBar")]
		public Image ImageButtonDown_Active
		{
			get
			{
				return panelScroll.ImageButtonRightOrDown_Active;
			}
			set
			{
				panelScroll.ImageButtonRightOrDown_Active = value;
			}
		}

		[DefaultValue(null)]
		[Category("ScrollBar")]
		public Image ImageButtonDown_Disabled
		{
			get
			{
				return panelScroll.ImageButtonRightOrDown_Disabled;
			}
			set
			{
				panelScroll.ImageButtonRightOrDown_Disabled = value;
			}
		}

		[Category("ScrollBar")]
		[DefaultValue(null)]
		public Image ImageButtonDown_Mousedown
		{
			get
			{
				return panelScroll.ImageButtonRightOrDown_Mousedown;
			}
			set
			{
				panelScroll.ImageButtonRightOrDown_Mousedown = value;
			}
		}

		[Category("ScrollBar")]
		[DefaultValue(null)]
		public Image ImageThumbTop_Active
		{
			get
			{
				return panelScroll.ImageThumbLeftOrTop_Active;
			}
			set
			{
				panelScroll.ImageThumbLeftOrTop_Active = value;
			}
		}

		[Category("ScrollBar")]
		[DefaultValue(null)]
		public Image ImageThumbTop_Disabled
		{
			get
			{
				return panelScroll.ImageThumbLeftOrTop_Disabled;
			}
			set
			{
				panelScroll.ImageThumbLeftOrTop_Disabled = value;
			}
		}

		[DefaultValue(null)]
		[Category("ScrollBar")]
		public Image ImageThumbTop_Mousedown
		{
			get
			{
				return panelScroll.ImageThumbLeftOrTop_Mousedown;
			}
			set
			{
				panelScroll.ImageThumbLeftOrTop_Mousedown = value;
			}
		}

		[Category("ScrollBar")]
		[DefaultValue(null)]
		public Image ImageThumbMiddle_Active
		{
			get
			{
				return panelScroll.ImageThumbMiddle_Active;
			}
			set
			{
				panelScroll.ImageThumbMiddle_Active = value;
			}
		}

		[DefaultValue(null)]
		[Category("ScrollBar")]
		public Image ImageThumbMiddle_Disabled
		{
			get
			{
				return panelScroll.ImageThumbMiddle_Disabled;
			}
			set
			{
				panelScroll.ImageThumbMiddle_Disabled = value;
			}
		}

		[DefaultValue(null)]
		[Category("ScrollBar")]
		public Image ImageThumbMiddle_Mousedown
		{
			get
			{
				return panelScroll.ImageThumbMiddle_Mousedown;
			}
			set
			{
				panelScroll.ImageThumbMiddle_Mousedown = value;
			}
		}

		[DefaultValue(null)]
		[Category("ScrollBar")]
		public Image ImageThumbBottom_Active
		{
			get
			{
				return panelScroll.ImageThumbRightOrBottom_Active;
			}
			set
			{
				panelScroll.ImageThumbRightOrBottom_Active = value;
			}
		}

		[Category("ScrollBar")]
		[DefaultValue(null)]
		public Image ImageThumbBottom_Disabled
		{
			get
			{
				return panelScroll.ImageThumbRightOrBottom_Disabled;
			}
			set
			{
				panelScroll.ImageThumbRightOrBottom_Disabled = value;
			}
		}

		[DefaultValue(null)]
		[Category("ScrollBar")]
		public Image ImageThumbBottom_Mousedown
		{
			get
			{
				return panelScroll.ImageThumbRightOrBottom_Mousedown;
			}
			set
			{
				panelScroll.ImageThumbRightOrBottom_Mousedown = value;
			}
		}

		[Category("ScrollBar")]
		[DefaultValue(null)]
		public Image ImageTrackMiddle_Active
		{
			get
			{
				return panelScroll.ImageTrackMiddle_Active;
			}
			set
			{
				panelScroll.ImageTrackMiddle_Active = value;
			}
		}

		[DefaultValue(null)]
		[Category("ScrollBar")]
		public Image ImageTrackMiddle_Disabled
		{
			get
			{
				return panelScroll.ImageTrackMiddle_Disabled;
			}
			set
			{
				panelScroll.ImageTrackMiddle_Disabled = value;
			}
		}

		/// <summary>
		/// Turns on double buffering and user painting, then sets the base TreeView to the fixed
		/// values the hidden properties report, so the base control does no checkbox, line,
		/// plus/minus, label-editing or scroll handling of its own.
		/// </summary>
		public AdvancedTreeView()
		{
            new SignatureCheck();
			DoubleBuffered = true;
			SetStyle(ControlStyles.OptimizedDoubleBuffer, true);
			SetStyle(ControlStyles.AllPaintingInWmPaint, true);
			SetStyle(ControlStyles.UserPaint, true);
			BorderStyle = BorderStyle.None;
			base.CheckBoxes = false;
			base.DrawMode = TreeViewDrawMode.Normal;
			base.FullRowSelect = true;
			base.Scrollable = false;
			base.LabelEdit = false;
			base.ShowLines = false;
			base.ShowRootLines = false;
			base.ShowPlusMinus = false;
		}

		protected override CreateParams CreateParams
		{
			get
			{
				CreateParams createParams = base.CreateParams;
				// Adds an extended window style bit to the parameters used when the window handle
				// is created.
				createParams.ExStyle |= 33554432;
				return createParams;
			}
		}

		/// <summary>
		/// Runs once the control exists. The panel starts at the top left covering the whole
		/// control, gets its paint and mouse handlers, and is linked to the scroll bar; UpdatePanel
		/// then fits it to the visible rows.
		/// </summary>
		protected override void OnCreateControl()
		{
			base.OnCreateControl();
			panel.Location = new Point(0, 0);
			panel.Size = new Size(Width, Height);
            panel.BackColor = this.primaryBackColor;
			panel.Paint += new PaintEventHandler(panel_Paint);
			panel.MouseClick += new MouseEventHandler(panel_MouseClick);
			panel.MouseDoubleClick += new MouseEventHandler(panel_MouseDoubleClick);
			Controls.Add(panel);
			panelScroll.ScrollPanel = panel;
			Controls.Add(panelScroll);
			UpdatePanel();
		}

		/// <summary>
		/// After a selection change, resizes and repaints the panel, then moves it just far enough
		/// that the selected row is in view.
		/// </summary>
		protected override void OnAfterSelect(TreeViewEventArgs e)
		{
			base.OnAfterSelect(e);
			UpdatePanel();
			panel.Invalidate();
			Rectangle nodeRectangle = GetNodeRectangle(base.SelectedNode);
			if (Rectangle.Empty != nodeRectangle)
			{
				// rect is the visible window in panel coordinates: panel.Top is zero or negative,
				// so -panel.Top is the first visible panel pixel. Example: ItemHeight 20,
				// panel.Top -40 and Height 100 give rect Y 40 to 140.
				Rectangle rect = new Rectangle(0, -panel.Top, panel.Width, Math.Min(base.Height, panel.Height));
				if (!rect.Contains(nodeRectangle))
				{
					// Continuing the example, row 8 spans 160 to 180, and its bottom lies below
					// 140, so the panel moves by 140 - 180 = -40 to Top -80 and the row's bottom
					// meets the window's bottom. A row above the window instead moves the panel
					// down until the row's top meets the window's top.
					if (rect.Bottom < nodeRectangle.Bottom)
					{
						panel.Location = new Point(panel.Location.X, panel.Location.Y + (rect.Bottom - nodeRectangle.Bottom));
					}
					else
					{
						panel.Location = new Point(panel.Location.X, panel.Location.Y + (rect.Top - nodeRectangle.Top));
					}
				}
			}
		}

		/// <summary>
		/// Expanding or collapsing changes the number of visible rows, so the panel height must be
		/// recomputed.
		/// </summary>
		protected override void OnAfterCollapse(TreeViewEventArgs e)
		{
			base.OnAfterCollapse(e);
			UpdatePanel();
		}

		protected override void OnAfterExpand(TreeViewEventArgs e)
		{
			base.OnAfterExpand(e);
			UpdatePanel();
		}

		/// <summary>
		/// Resizing can change whether the rows fit, and that decides the panel width in
		/// UpdatePanel.
		/// </summary>
		protected override void OnSizeChanged(EventArgs e)
		{
			base.OnSizeChanged(e);
			UpdatePanel();
		}

		/// <summary>
		/// Fills the area below the panel with the same alternating stripes, so the empty space
		/// under a short tree keeps the striped look.
		/// </summary>
		protected override void OnPaintBackground(PaintEventArgs pevent)
		{
			base.OnPaintBackground(pevent);
			if (panel.Bottom >= Bottom)
			{
				return;
			}
			Brush primaryBrush = new SolidBrush(primaryBackColor);
			Brush secondaryBrush = new SolidBrush(secondaryBackColor);
			// Stripe parity comes from the absolute y divided by ItemHeight. Example: ItemHeight
			// 20, panel.Bottom 60, Height 100: y 60 is row 3 (secondary), y 80 is row 4 (primary),
			// and y 100 gives a zero-height rectangle that draws nothing.
			for (int y = panel.Bottom; y <= Height; y += base.ItemHeight)
			{
				int stripeHeight = base.ItemHeight;
                // The last stripe is clipped to the control's height.
                if (y + stripeHeight > Height)
                {
                    stripeHeight = Height - y;
                }
				Rectangle rect = new Rectangle(0, y, Width, stripeHeight);
				Brush stripeBrush = ((y / base.ItemHeight % 2 == 0) ? primaryBrush : secondaryBrush);
				pevent.Graphics.FillRectangle(stripeBrush, rect);
			}
			primaryBrush.Dispose();
			secondaryBrush.Dispose();
		}

		protected override void OnPaint(PaintEventArgs e)
		{
			base.OnPaint(e);
		}

		/// <summary>
		/// Sizes the panel to fit every visible row. Example: 12 rows of 20 pixels make it 240
		/// high; in a control 200 high the panel is narrowed by the scroll bar's width to leave
		/// room for it. Otherwise it is moved back to the top, because nothing needs scrolling.
		/// With no visible nodes the height is zero.
		/// </summary>
		private void UpdatePanel()
		{
			Collection<TreeNode> visibleNodes = GetVisibleNodes();
			int panelWidth = Width;
			int panelHeight = visibleNodes.Count * base.ItemHeight;
            if (panelHeight > Height)
            {
                panelWidth -= panelScroll.Width;
            }
            else
            {
                panel.Location = new Point(0, 0);
            }
			panel.Size = new Size(panelWidth, panelHeight);
		}

		/// <summary>
		/// Draws every visible row on each paint, whatever the clip rectangle. A row's position in
		/// GetVisibleNodes is its index, which DrawNode turns into the Y position index *
		/// ItemHeight.
		/// </summary>
		private void panel_Paint(object sender, PaintEventArgs e)
		{
			Collection<TreeNode> visibleNodes = GetVisibleNodes();
			TreeNode[] nodes = new TreeNode[visibleNodes.Count];
            visibleNodes.CopyTo(nodes,0);
            int index = 0;
            while (index < nodes.Length)
            {
                DrawNode(e.Graphics, nodes[index], index);
                index++;
            }
		}

		/// <summary>
		/// Draws one row in three passes: background or selection images, then the indented
		/// expander and node icons, then the text. x tracks the horizontal position and moves
		/// forward by each offset and each image.
		/// </summary>
		private void DrawNode(Graphics graphics, TreeNode node, int index)
		{
			if (node == null)
			{
				return;
			}
			// For right-to-left layout the graphics are mirrored around the panel's width, so
			// images appear from the right edge. The transform is undone before the text is drawn,
			// so glyphs are not reversed.
			if (RightToLeft == RightToLeft.Yes)
			{
				graphics.TranslateTransform(panel.Width, 0f);
				graphics.ScaleTransform(-1f, 1f);
			}
			int x;
			// Selection images need a selected node, a selection that may show (HideSelection off
			// or the control focused) and all three images set. The middle image fills the width
			// left between the left and right images.
			if (node.IsSelected && (!HideSelection || Focused) && selectionLeft != null && selectionMiddle != null && selectionRight != null)
			{
				x = 0;
				int width = panel.Width - selectionLeft.Width - selectionRight.Width;
				x = GraphicsHelper.DrawImageHorizontal(graphics, selectionLeft, x, index * base.ItemHeight, selectionLeft.Width, 0, false, false, 0.8f);
				x = GraphicsHelper.DrawImageHorizontal(graphics, selectionMiddle, x, index * base.ItemHeight, width, 0, true, false, 0.8f);
				x = GraphicsHelper.DrawImageHorizontal(graphics, selectionRight, x, index * base.ItemHeight, selectionRight.Width, 0, false, false, 0.8f);
			}
			else
			{
				Rectangle rect = new Rectangle(0, index * base.ItemHeight, panel.Width, base.ItemHeight);
				Brush brush;
				if (index % 2 == 0)
				{
					brush = new SolidBrush(primaryBackColor);
				}
				else
				{
					brush = new SolidBrush(secondaryBackColor);
				}
				graphics.FillRectangle(brush, rect);
				brush.Dispose();
			}
			// Indentation starts again from the left edge, whatever the selection drawing
			// returned. Example: Indent 19, Level 2 and iconOffset 1 put the expander at x 39.
			x = base.Indent * node.Level;
			// The expander column exists only when both icons are set. A node without children
			// still moves x on by the plus icon's width, so its icon and text line up with
			// siblings that have an expander.
			if (iconMinus != null && iconPlus != null)
			{
				x += iconOffset;
				if (node.Nodes != null && node.Nodes.Count > 0)
				{
					Image expanderIcon = iconPlus;
					if (node.IsExpanded)
					{
						expanderIcon = iconMinus;
					}
					x = GraphicsHelper.DrawImageHorizontal(graphics, expanderIcon, x, index * base.ItemHeight, expanderIcon.Width, 0, false, false, 1f);
				}
				else
				{
					x += iconPlus.Width;
				}
			}
			// The open icon is preferred for an expanded node; with no open icon set, nodeIcon is
			// used for every node.
			Image nodeImage = null;
			if (node.IsExpanded && nodeOpenIcon != null)
			{
				nodeImage = nodeOpenIcon;
			}
			else if (nodeIcon != null)
			{
				nodeImage = nodeIcon;
			}
			if (nodeImage != null)
			{
				x += nodeIconOffset;
				x = GraphicsHelper.DrawImageHorizontal(graphics, nodeImage, x, index * base.ItemHeight, nodeImage.Width, 0, false, false, 1f);
			}
			if (RightToLeft == RightToLeft.Yes)
			{
				graphics.ResetTransform();
			}
			x += textOffset;
			// Text fills the rest of the row, from x to the panel's right edge. It is centered
			// vertically, kept on one line, and cut with an ellipsis when too long.
			int textWidth = panel.Width - x;
			Rectangle layoutRectangle = new Rectangle(x, index * base.ItemHeight, textWidth, base.ItemHeight);
			StringFormat stringFormat = new StringFormat();
			stringFormat.LineAlignment = StringAlignment.Center;
			stringFormat.Trimming = StringTrimming.EllipsisCharacter;
			stringFormat.FormatFlags = StringFormatFlags.NoWrap;
			graphics.TextRenderingHint = textRenderingHint;
			// The selected color is used whenever the node is selected, even when the selection
			// images are not drawn.
			Brush textBrush = (node.IsSelected ? new SolidBrush(selectedForeColor) : new SolidBrush(ForeColor));
			if (RightToLeft == RightToLeft.Yes)
			{
				stringFormat.FormatFlags |= StringFormatFlags.DirectionRightToLeft;
				// With the transform reset, the right-to-left rectangle starts at 0 and spans the
				// mirrored space left of the icons; DirectionRightToLeft makes the text start from
				// its right side.
				layoutRectangle = new Rectangle(0, index * base.ItemHeight, panel.Width - x, base.ItemHeight);
			}
			graphics.DrawString(node.Text, Font, textBrush, layoutRectangle, stringFormat);
			textBrush.Dispose();
			stringFormat.Dispose();
		}

		/// <summary>
		/// Takes focus and finds the row under the click. A click on the expander toggles that
		/// row's expansion; a click anywhere else selects the row.
		/// </summary>
		private void panel_MouseClick(object sender, MouseEventArgs e)
		{
			Focus();
            TreeNode node = GetNode(e.Location);
			if (node == null)
			{
				return;
			}
            int count = node.Nodes.Count;
            // The loop body always returns or breaks on its first pass, so it acts as a single
            // test that the node has children and both expander icons are set. The hit range runs
            // from expanderLeft to expanderLeft + iconPlus.Width inclusive; Indent 19, Level 1 and
            // iconOffset 1 give X 20 to 20 plus the icon width.
            for (int i = 0; i < count && iconPlus != null && iconMinus != null; i++)
            {
                int expanderLeft = base.Indent * node.Level + iconOffset;
                if (e.Location.X < expanderLeft || e.Location.X > expanderLeft + iconPlus.Width)
                {
                    break;
                }
                if (node.IsExpanded)
                {
                    node.Collapse();
                    return;
                }
                node.Expand();
                return;
            }
            // Setting SelectedNode lets the base TreeView raise its selection events, which lead
            // into OnAfterSelect here.
            if (!(node.IsSelected))
            {
                SelectedNode = node;
            }
		}

		/// <summary>
		/// A double click anywhere on a row with children toggles it between expanded and
		/// collapsed; leaf rows are ignored.
		/// </summary>
		private void panel_MouseDoubleClick(object sender, MouseEventArgs e)
		{
            TreeNode node = GetNode(e.Location);
			if (node == null)
			{
				return;
			}
            if (node.Nodes.Count > 0)
            {
                if (node.IsExpanded)
                {
                    node.Collapse();
                    return;
                }
                node.Expand();
            }
		}

		/// <summary>
		/// Walks the tree depth first, adding each node before its children and descending only
		/// into expanded nodes, so the list order equals the top-to-bottom row order. The children
		/// of a collapsed node are skipped even when they are expanded themselves.
		/// </summary>
		private void GetVisibleNodes(TreeNodeCollection nodes, ref Collection<TreeNode> visibleNodes)
		{
			if (nodes == null)
			{
				return;
			}

            foreach (TreeNode node in nodes)
            {
                visibleNodes.Add(node);
                if (!node.IsExpanded)
                {
                    continue;
                }
                GetVisibleNodes(node.Nodes, ref visibleNodes);
            }
		}

		/// <summary>
		/// Builds a fresh list on every call, so painting, hit testing and layout each walk the
		/// whole tree again.
		/// </summary>
		private Collection<TreeNode> GetVisibleNodes()
		{
			Collection<TreeNode> visibleNodes = new Collection<TreeNode>();
			GetVisibleNodes(Nodes, ref visibleNodes);
			return visibleNodes;
		}

		/// <summary>
		/// pt is in panel coordinates, which already include the scroll offset because the panel
		/// itself moves, so Y / ItemHeight is the row. Example: Y 45 with ItemHeight 20 is row 2.
		/// </summary>
		private TreeNode GetNode(Point pt)
		{
			int line = pt.Y / base.ItemHeight;
			return GetNode(line);
		}

		/// <summary>
		/// A row outside 0 to count - 1, such as a click below the last row, gives null.
		/// </summary>
		private TreeNode GetNode(int line)
		{
			Collection<TreeNode> visibleNodes = GetVisibleNodes();
            if (line < 0)
            {
                return null;
            }
            if (line >= visibleNodes.Count)
            {
                return null;
            }
            return visibleNodes[line];
		}

		/// <summary>
		/// Finds the node's position in the visible list and returns that row's rectangle in panel
		/// coordinates. Returns Rectangle.Empty for null or for a node hidden inside a collapsed
		/// parent.
		/// </summary>
		private Rectangle GetNodeRectangle(TreeNode node)
		{
			if (node == null)
			{
				return Rectangle.Empty;
			}
			Collection<TreeNode> visibleNodes = GetVisibleNodes();
			int index = 0;
			while (index < visibleNodes.Count)
			{
				if (visibleNodes[index] == node)
				{
					return new Rectangle(0, index * base.ItemHeight, panel.Width, base.ItemHeight);
				}
				index++;
			}
			return Rectangle.Empty;
		}
	}
}
