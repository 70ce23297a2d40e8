/*
 * Lays out the items as stacked rows inside a one-pixel border and shows them as a borderless
 * modal form. ShowDropDownMenu sizes and places the form, then blocks in ShowDialog. Mouse moves
 * and the arrow keys move the highlight, skipping separators. A mouse release or Return passes
 * through Choose, which stores the item and closes the form. Escape, deactivation or a press
 * outside the list close it with no item. OnPaint, IndexAt and ShowDropDownMenu all add the row
 * heights from RowHeight the same way, so hit testing matches what is drawn. Every colour, image,
 * icon and font comes from the owning IImageComboBox.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

namespace Obvoto.BaseClasses.UI
{
	/// <summary>
	/// The list that an image combo box opens below itself: one row per item with its icon and
	/// font, striped in the box's colours, the row under the mouse drawn with the selection images.
	/// ShowDropDownMenu shows it and returns, once it closes, the item clicked or null. Items whose
	/// text is ImageComboBox.SEPARATOR are drawn as a line and cannot be chosen.
	/// </summary>
	public class ImageComboBoxDropDown : Form
	{
		/// <summary>
		/// Width of the frame on each side: rows start at y = Border, and the form is 2 * Border
		/// taller than its rows.
		/// </summary>
		private const int Border = 1;
		private readonly IImageComboBox owner;
		private readonly List<object> items = new List<object>();
		/// <summary>
		/// Index of the row drawn as selected, or -1 for none.
		/// </summary>
		private int highlighted = -1;
		/// <summary>
		/// The item that ShowDropDownMenu returns; it stays null unless Choose sets it.
		/// </summary>
		private object chosen;

		public ImageComboBoxDropDown(IImageComboBox owner)
		{
			this.owner = owner;
			FormBorderStyle = FormBorderStyle.None;
			StartPosition = FormStartPosition.Manual;
			ShowInTaskbar = false;
			KeyPreview = true;
			DoubleBuffered = true;
			Font = owner.ComboBoxFont;
			RightToLeft = owner.ControlIsRightToLeft ? RightToLeft.Yes : RightToLeft.No;
		}

		public void AddItem(object item)
		{
			items.Add(item);
		}

		public object SelectedItem
		{
			// IndexOf finds the first equal item, or -1 when there is none, which highlights no
			// row. Items added after this setter runs are not searched, so set it after the
			// AddItem calls.
			set { highlighted = items.IndexOf(value); }
		}

		/// <summary>Blocks until the list closes; returns the clicked item, or null.</summary>
		public object ShowDropDownMenu()
		{
			chosen = null;
			// With ItemHeight 20 and three ordinary items, the height is 2 + 3 * 20 = 62.
			int height = 2 * Border;
			foreach (object item in items)
				height += RowHeight(item);
			Point origin = owner.GetScreenPoint();
			// Right below the combo box and exactly as wide as it.
			Bounds = new Rectangle(origin.X, origin.Y + owner.ComboBoxHeight, owner.ComboBoxWidth, height);
			ShowDialog();
			return chosen;
		}

		protected override void OnShown(EventArgs e)
		{
			base.OnShown(e);
			// A click outside the list reaches it through the capture and closes it.
			Capture = true;
		}

		protected override void OnDeactivate(EventArgs e)
		{
			base.OnDeactivate(e);
			// Losing activation to any other window closes the list, and chosen stays null.
			Close();
		}

		protected override void OnKeyDown(KeyEventArgs e)
		{
			base.OnKeyDown(e);
			switch (e.KeyCode)
			{
				case Keys.Escape:
					Close();
					break;
				case Keys.Up:
					MoveHighlight(-1);
					break;
				case Keys.Down:
					MoveHighlight(1);
					break;
				case Keys.Return:
					// With no row highlighted (-1), Choose ignores the key.
					Choose(highlighted);
					break;
			}
		}

		protected override void OnMouseMove(MouseEventArgs e)
		{
			base.OnMouseMove(e);
			int index = IndexAt(e.Location);
			// Over a separator or the bottom border, the earlier highlight is kept.
			if (index >= 0 && index != highlighted && !IsSeparator(items[index]))
			{
				highlighted = index;
				Invalidate();
			}
		}

		protected override void OnMouseDown(MouseEventArgs e)
		{
			base.OnMouseDown(e);
			// While the form holds the capture, a press elsewhere on the screen arrives with a
			// point outside the client area.
			if (!ClientRectangle.Contains(e.Location))
				Close();
		}

		protected override void OnMouseUp(MouseEventArgs e)
		{
			base.OnMouseUp(e);
			// Choose ignores a release over a separator.
			int index = IndexAt(e.Location);
			if (index >= 0)
				Choose(index);
		}

		protected override void OnPaint(PaintEventArgs e)
		{
			base.OnPaint(e);
			Graphics g = e.Graphics;
			g.TextRenderingHint = owner.ComboBoxTextRenderingHint;
			int y = Border;
			for (int i = 0; i < items.Count; i++)
			{
				int rowHeight = RowHeight(items[i]);
				DrawRow(g, items[i], i, new Rectangle(Border, y, Width - 2 * Border, rowHeight));
				y += rowHeight;
			}
			// Drawn after the rows so it covers their edges; Width - 1 and Height - 1 keep the
			// right and bottom lines inside the form.
			using (Pen pen = new Pen(owner.BorderColor))
				g.DrawRectangle(pen, 0, 0, Width - 1, Height - 1);
		}

		private void DrawRow(Graphics g, object item, int index, Rectangle row)
		{
			bool selected = index == highlighted;
			// The stripes alternate by index, so a separator also takes a stripe.
			using (Brush background = new SolidBrush(index % 2 == 0 ? owner.PrimaryBackColor : owner.SecondaryBackColor))
				g.FillRectangle(background, row);
			if (IsSeparator(item))
			{
				using (Pen pen = new Pen(owner.BorderColor))
					g.DrawLine(pen, row.Left + 4, row.Top + row.Height / 2, row.Right - 4, row.Top + row.Height / 2);
				return;
			}
			if (selected)
			{
				if (owner.ImageSelectionMiddle != null)
				{
					// The tiled middle fills what the caps leave; a missing cap counts as 0. For a
					// 200-pixel row with 6-pixel caps, the middle is 188 pixels wide.
					int middle = row.Width - (owner.ImageSelectionLeft?.Width ?? 0) - (owner.ImageSelectionRight?.Width ?? 0);
					int x = GraphicsHelper.DrawImageHorizontal(g, owner.ImageSelectionLeft, row.Left, row.Top, owner.ImageSelectionLeft?.Width ?? 0);
					x = GraphicsHelper.DrawImageHorizontal(g, owner.ImageSelectionMiddle, x, row.Top, middle, true);
					GraphicsHelper.DrawImageHorizontal(g, owner.ImageSelectionRight, x, row.Top, owner.ImageSelectionRight?.Width ?? 0);
				}
				else
				{
					g.FillRectangle(SystemBrushes.Highlight, row);
				}
			}

			Rectangle textRectangle = row;
			// The text is kept 2 pixels from each side and is shifted right by TextOffsetLeft.
			textRectangle.Inflate(-2, 0);
			textRectangle.X += owner.TextOffsetLeft;
			textRectangle.Width -= owner.TextOffsetLeft;
			if (owner.HasIcons())
			{
				Image icon = owner.GetIcon(item);
				// In right-to-left mode the icon column is at the right end of the text area. The
				// icon is centred in that column and in the row.
				int iconLeft = RightToLeft == RightToLeft.Yes ? textRectangle.Right - owner.IconWidth : textRectangle.Left;
				if (icon != null)
					g.DrawImage(icon, iconLeft + (owner.IconWidth - icon.Width) / 2, row.Top + (row.Height - icon.Height) / 2, icon.Width, icon.Height);
				// The text always loses the icon column, but it only moves past that column in
				// left-to-right mode.
				textRectangle.Width -= owner.IconWidth;
				if (RightToLeft != RightToLeft.Yes)
					textRectangle.X += owner.IconWidth;
			}

			TextFormatFlags flags = TextFormatFlags.VerticalCenter | TextFormatFlags.EndEllipsis | TextFormatFlags.SingleLine | TextFormatFlags.NoPrefix;
			if (RightToLeft == RightToLeft.Yes)
				flags |= TextFormatFlags.Right | TextFormatFlags.RightToLeft;
			Font font = owner.GetItemFont(item) ?? Font;
			TextRenderer.DrawText(g, ItemText(item), font, textRectangle, selected ? owner.SelectedTextColor : owner.TextColor, flags);
		}

		private void MoveHighlight(int step)
		{
			// The search stops at either end without wrapping. From -1, Down lands on the first
			// selectable row, while Up does nothing. With A, a separator and B, Down from A skips
			// the separator and lands on B.
			for (int index = highlighted + step; index >= 0 && index < items.Count; index += step)
			{
				if (!IsSeparator(items[index]))
				{
					highlighted = index;
					Invalidate();
					return;
				}
			}
		}

		private void Choose(int index)
		{
			if (index < 0 || index >= items.Count || IsSeparator(items[index]))
				return;
			chosen = items[index];
			Close();
		}

		private int IndexAt(Point point)
		{
			if (!ClientRectangle.Contains(point))
				return -1;
			int y = Border;
			// A point in the top border maps to row 0, and a point below the last row maps to -1.
			for (int i = 0; i < items.Count; i++)
			{
				y += RowHeight(items[i]);
				if (point.Y < y)
					return i;
			}
			return -1;
		}

		private int RowHeight(object item)
		{
			return IsSeparator(item) ? ImageComboBox.SEPARATOR_HEIGHT : owner.ItemHeight;
		}

		private static bool IsSeparator(object item)
		{
			// A null item is never a separator.
			return item != null && ItemText(item) == ImageComboBox.SEPARATOR;
		}

		/// <summary>An ImageComboBoxItem shows its DropDownText in the list; others their ToString().</summary>
		private static string ItemText(object item)
		{
			// A null DropDownText falls back to Text.
			if (item is ImageComboBoxItem entry)
				return entry.DropDownText ?? entry.Text;
			return item?.ToString() ?? "";
		}
	}
}
