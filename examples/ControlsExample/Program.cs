/*
 * Runs one window that stacks each BaseClasses WinForms control under a caption in three columns.
 * Every skin image is a bitmap drawn at run time by Piece, Knob, Dial, Triangle, Arrow or Sign.
 * Place keeps the next free height of each column in columnBottom. Show writes each event's
 * message to the status label at the foot of the form and to the console. Most handlers are
 * attached only after the starting values are set, so building the form prints nothing.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;
using Obvoto.BaseClasses.UI;

namespace ControlsExample
{
	/// <summary>
	/// The library's example: one form that shows each WinForms control of BaseClasses with a few
	/// items or values. The skins are drawn here, as the library ships no images.
	/// </summary>
	internal static class Program
	{
		/// <summary>
		/// WinForms expects its UI thread to run in a single-threaded apartment.
		/// </summary>
		[STAThread]
		private static void Main()
		{
			// Visual styles must be enabled before any control is created, which is why this runs
			// before the form is constructed.
			Application.EnableVisualStyles();
			Application.Run(new ExampleForm());
		}
	}

	internal class ExampleForm : Form
	{
		/// <summary>
		/// Shared skin colours; Piece and Knob use ControlPaint.Light of them as the top of each
		/// gradient.
		/// </summary>
		private static readonly Color Blue = Color.FromArgb(60, 120, 200), Grey = Color.FromArgb(200, 200, 205);
		/// <summary>
		/// At y 680, under the columns and inside the 705-pixel client height; it is added to the
		/// form last.
		/// </summary>
		private readonly Label status = new Label { AutoSize = true, Location = new Point(12, 680) };
		/// <summary>
		/// Next free y of columns 0, 1 and 2; Place reads it and moves it down.
		/// </summary>
		private readonly int[] columnBottom = { 10, 10, 10 };

		public ExampleForm()
		{
			Text = "BaseClasses controls";
			// The three columns start at x 12, 342 and 672, and the widest controls are 300
			// pixels, so 990 holds them all.
			ClientSize = new Size(990, 705);
			BackColor = Color.WhiteSmoke;

			ImageButton imageButton = new ImageButton
			{
				ImageRegularLeft = Piece(8, 28, Blue, true), ImageRegular = Piece(8, 28, Blue), ImageRegularRight = Piece(8, 28, Blue, true),
				ButtonText = "ImageButton", TextColorRegular = Color.White, Height = 28
			};
			imageButton.Click += (s, e) => Show("ImageButton clicked");
			// The first placement in column 0 puts the caption at y 10 and the button at 28, then
			// moves that column's bottom to 10 + 28 + 32 = 70.
			Place("ImageButton", imageButton, 0);

			GradientButton gradientButton = new GradientButton { Text = "GradientButton", StartColor = Color.White, EndColor = Blue, Size = new Size(160, 28) };
			gradientButton.Click += (s, e) => Show("GradientButton clicked");
			Place("GradientButton", gradientButton, 0);

			ImageTrackBar trackBar = new ImageTrackBar
			{
				ImageActiveLeftOrTop = Piece(4, 6, Grey), ImageActiveMiddle = Piece(4, 6, Grey), ImageActiveRightOrBottom = Piece(4, 6, Grey),
				ImageFilledLeftOrTop = Piece(4, 6, Blue), ImageFilledMiddle = Piece(4, 6, Blue), ImageFilledRightOrBottom = Piece(4, 6, Blue),
				ImageKnob = Knob(18, Blue), Minimum = 0, Maximum = 100, Value = 40, ProgressMaximum = 100, ProgressValue = 40, Size = new Size(200, 22)
			};
			// Copying Value into ProgressValue makes the filled part follow the knob. Value 40 was
			// set in the initializer before this handler existed, so it raises no message.
			trackBar.ValueChanged += (s, e) => { trackBar.ProgressValue = trackBar.Value; Show("ImageTrackBar value " + trackBar.Value); };
			Place("ImageTrackBar", trackBar, 0);

			// Knob draws the grey disc behind, and Dial draws only a pointer on a transparent
			// bitmap, so the pointer is the one part that turns.
			CircularImageTrackBar knob = new CircularImageTrackBar
			{
				ImageBackgroundActive = Knob(80, Grey), ImageKnobActive = Dial(80), Minimum = 0, Maximum = 100, Value = 70,
				StartDegrees = 225, EndDegrees = 315, KnobOffset = 135,
				ShowCenterDisplay = true, Size = new Size(80, 80)
			};
			knob.ValueChanged += (s, e) => Show("CircularImageTrackBar value " + knob.Value);
			Place("CircularImageTrackBar", knob, 0);

			ImageProgressBar progressBar = new ImageProgressBar
			{
				ImageTrackLow = Piece(6, 14, Grey, true), ImageTrackMiddle = Piece(6, 14, Grey), ImageTrackHigh = Piece(6, 14, Grey, true),
				ImageIndicatorLow = Piece(6, 14, Color.SeaGreen, true), ImageIndicatorMiddle = Piece(6, 14, Color.SeaGreen), ImageIndicatorHigh = Piece(6, 14, Color.SeaGreen, true),
				ImagePeak = Piece(200, 14, Color.OrangeRed), PeakSize = 3, Maximum = 100, Size = new Size(200, 14)
			};
			// A level that swings like a sound meter, so that the peak mark holds and fades.
			Timer level = new Timer { Interval = 100, Enabled = true };
			// Level = 50 + 45·sin(t/700)·|sin(t/260)|. The product lies in −1…1, so the value
			// stays within 5…95, under Maximum 100. For example, a product of 0.5 gives 72 after
			// the int cast truncates 72.5. The two unequal periods keep the swing uneven.
			level.Tick += (s, e) => progressBar.Value = (int)(50 + 45 * Math.Sin(Environment.TickCount / 700.0) * Math.Abs(Math.Sin(Environment.TickCount / 260.0)));
			Place("ImageProgressBar", progressBar, 0);

			ImageComboBox imageCombo = new ImageComboBox
			{
				ImageLeftActive = Piece(6, 24, Grey, true), ImageMiddleActive = Piece(6, 24, Grey), ImageRightActive = Piece(22, 24, Grey, true),
				ImageArrowActive = Arrow(12, 24), ImageSelectionMiddle = Piece(6, 18, Blue), SelectedTextColor = Color.White,
				SecondaryBackColor = Color.FromArgb(235, 240, 250), TextOffsetLeft = 8, Size = new Size(200, 24)
			};
			// Each name except the separator gets an icon. Color.FromName turns "Red" into a 12×12
			// red square.
			foreach (string colour in new[] { "Red", "Green", ImageComboBox.SEPARATOR, "Blue" })
			{
				imageCombo.Items.Add(colour);
				if (colour != ImageComboBox.SEPARATOR)
					imageCombo.SetIcon(colour, Piece(12, 12, Color.FromName(colour)));
			}
			// This is set before SelectedIndexChanged is subscribed, so the first selection prints
			// nothing.
			imageCombo.SelectedIndex = 0;
			imageCombo.SelectedIndexChanged += (s, e) => Show("ImageComboBox selected " + imageCombo.SelectedItem);
			Place("ImageComboBox", imageCombo, 0);

			AdvancedComboBox advancedCombo = new AdvancedComboBox { Size = new Size(200, 24) };
			advancedCombo.Items.Add(new AdvancedComboBoxItem("First item", 1, null));
			advancedCombo.Items.Add(new AdvancedComboBoxItem("Second item", 2, null));
			// The third item is added with Enabled set to false.
			advancedCombo.Items.Add(new AdvancedComboBoxItem("Disabled item", 3, null) { Enabled = false });
			advancedCombo.SelectedIndex = 0;
			Place("AdvancedComboBox", advancedCombo, 0);

			TimelineControl timeline = new TimelineControl
			{
				ImageSliderLeft = Piece(4, 17, Grey, true), ImageSliderMiddle = Piece(4, 17, Grey), ImageSliderRight = Piece(4, 17, Grey, true),
				ImageSliderTrim = Piece(4, 17, Color.Silver), ImageSliderTrimSelected = Piece(4, 17, Color.LightSteelBlue),
				ImageMarkerCurrentPosition = Triangle(12, Blue, true), ImageMarkerTrimBeforeSelected = Triangle(10, Blue, false), ImageMarkerTrimAfterSelected = Triangle(10, Blue, false),
				ImageMarkerTrimBefore = Triangle(10, Color.DimGray, false), ImageMarkerTrimAfter = Triangle(10, Color.DimGray, false),
				Size = new Size(260, 60), MaxPosition = 100
			};
			// These run after the initializer, so MaxPosition 100 is already set. The trims at 15
			// and 85 bracket the current position at 40.
			timeline.TrimBeforeEndPosition = 15;
			timeline.TrimAfterBeginPosition = 85;
			timeline.CurrentPosition = 40;
			// This event hands its handler the position itself rather than a sender and event
			// args.
			timeline.CurrentPositionChanged += p => Show("TimelineControl position " + p);
			Place("TimelineControl (TimelineBar)", timeline, 0);

			// Second column: text and token input, panels, tree and scroll bars.
			AdvancedTextBox textBox = new AdvancedTextBox { Orientation = Orientation.Horizontal, ImageTopLeft = Piece(6, 26, Grey, true), ImageMiddle = Piece(6, 26, Color.White), ImageBottomRight = Piece(6, 26, Grey, true), Size = new Size(200, 26) };
			textBox.TextBoxText = "AdvancedTextBox";
			Place("AdvancedTextBox", textBox, 1);

			AdvancedTokenField tokens = new AdvancedTokenField { Size = new Size(240, 28), Multiline = false, TokenForeColor = Color.Black, TokenSelectedForeColor = Color.White, ImageDefaultMiddle = Piece(4, 16, Color.LightSteelBlue), ImageSelectedMiddle = Piece(4, 16, Blue) };
			// The handler is attached after this assignment, so the starting tokens print nothing.
			tokens.TokenText = "red, green, blue";
			tokens.TokenTextChanged += (s, e) => Show("AdvancedTokenField tokens: " + tokens.TokenText);
			Place("AdvancedTokenField", tokens, 1);

			Place("TextBoxEx", new TextBoxEx { SuggestionText = "Type here (TextBoxEx)", Width = 200 }, 1);

			// The control splits paths at '\\' and shows only ones that exist. On Windows this makes
			// three nested folders; elsewhere one folder whose name holds the backslashes.
			string folder = System.IO.Path.GetTempPath() + "ControlsExample\\Documents\\Photos";
			// CreateDirectory makes any missing parents and does nothing when the folder exists,
			// so each run can repeat it.
			System.IO.Directory.CreateDirectory(folder);
			PathBreadCrumbControl breadCrumbs = new PathBreadCrumbControl { Size = new Size(300, 24), Path = folder };
			Place("PathBreadCrumbControl", breadCrumbs, 1);

			RoundedRectanglePanel rounded = new RoundedRectanglePanel { RectangleColor = Blue, CornerRadius = 10, Size = new Size(200, 40) };
			// A transparent background lets the panel's rounded blue fill show around the text.
			rounded.Controls.Add(new Label { Text = "RoundedRectanglePanel", ForeColor = Color.White, BackColor = Color.Transparent, AutoSize = true, Location = new Point(12, 12) });
			Place("RoundedRectanglePanel", rounded, 1);

			AdvancedFlowLayoutPanel flow = new AdvancedFlowLayoutPanel { Size = new Size(300, 30), BorderStyle = BorderStyle.FixedSingle };
			foreach (string word in new[] { "Advanced", "Flow", "Layout", "Panel" })
				flow.Controls.Add(new Label { Text = word, AutoSize = true, BackColor = Color.LightSteelBlue, Margin = new Padding(3) });
			Place("AdvancedFlowLayoutPanel", flow, 1);

			// This and the two controls after it go to column index 2, the third column.
			AdvancedSplitContainer split = new AdvancedSplitContainer { Size = new Size(300, 60), BorderStyle = BorderStyle.FixedSingle, SplitterDistance = 120 };
			split.Panel1.Controls.Add(new Label { Text = "Left panel", Location = new Point(4, 4), AutoSize = true });
			split.Panel2.Controls.Add(new Label { Text = "Right panel", Location = new Point(4, 4), AutoSize = true });
			Place("AdvancedSplitContainer", split, 2);

			AdvancedTreeView tree = new AdvancedTreeView
			{
				Size = new Size(200, 110), ItemHeight = 18, PrimaryBackColor = Color.White, SecondaryBackColor = Color.FromArgb(240, 243, 250),
				SelectionLeft = Piece(4, 18, Blue), SelectionMiddle = Piece(4, 18, Blue), SelectionRight = Piece(4, 18, Blue), SelectedForeColor = Color.White,
				IconPlus = Sign(10, true), IconMinus = Sign(10, false), Indent = 14,
				ImageButtonUp_Active = Piece(12, 12, Grey), ImageButtonDown_Active = Piece(12, 12, Grey), ImageTrackMiddle_Active = Piece(12, 4, Color.Gainsboro),
				ImageThumbTop_Active = Piece(12, 4, Blue, true), ImageThumbMiddle_Active = Piece(12, 4, Blue), ImageThumbBottom_Active = Piece(12, 4, Blue, true)
			};
			// Two parents with four children each, both expanded, make 10 rows. At 18 pixels each
			// that is 180 pixels, more than the 110-pixel tree, so its scroll-bar skin comes into
			// use.
			foreach (string fruit in new[] { "Fruit", "Vegetables" })
			{
				TreeNode node = tree.Nodes.Add(fruit);
				for (int i = 1; i <= 4; i++)
					node.Nodes.Add(fruit + " " + i);
			}
			tree.Nodes[0].Expand();
			tree.Nodes[1].Expand();
			tree.AfterSelect += (s, e) => Show("AdvancedTreeView selected " + e.Node.Text);
			Place("AdvancedTreeView", tree, 2);

			Place("AdvancedHScrollBar / AdvancedVScrollBar", ScrolledArea(), 2);
			// Added after every Place call, so it is the last control in the form's collection.
			Controls.Add(status);
		}

		/// <summary>Two windows on larger panels: one moved by a vertical, one by a horizontal scroll bar.</summary>
		private Control ScrolledArea()
		{
			// The two 150-pixel windows sit side by side at x 0 and x 150. The vertical one's
			// content is 240 high against 90, and the horizontal one's is 420 wide against 150, so
			// each overflows along its bar's direction.
			Panel area = new Panel { Size = new Size(300, 90) };
			AdvancedVScrollBar vertical = new AdvancedVScrollBar { ScrollSize = 10, AutoHide = false };
			area.Controls.Add(ScrollWindow(vertical, new Point(0, 0), new Size(140, 240), FlowDirection.TopDown));
			AdvancedHScrollBar horizontal = new AdvancedHScrollBar { ScrollSize = 10, AutoHide = false };
			area.Controls.Add(ScrollWindow(horizontal, new Point(150, 0), new Size(420, 80), FlowDirection.LeftToRight));
			return area;
		}

		/// <summary>
		/// Returns a bordered 150×90 window holding eight labels in a content panel larger than the
		/// window, with the bar attached to that panel.
		/// </summary>
		private static Panel ScrollWindow(AdvancedScrollBar bar, Point location, Size contentSize, FlowDirection direction)
		{
			Panel window = new Panel { Location = location, Size = new Size(150, 90), BorderStyle = BorderStyle.FixedSingle };
			AdvancedTreeViewScrollPanel content = new AdvancedTreeViewScrollPanel { Size = contentSize, BackColor = Color.White, FlowDirection = direction };
			for (int item = 1; item <= 8; item++)
				content.Controls.Add(new Label { Text = "Item " + item, AutoSize = true, Margin = new Padding(6) });
			window.Controls.Add(content);
			Skin(bar, 12, 12);
			// The bar is skinned before it is told which panel to move.
			bar.ScrollPanel = content;
			window.Controls.Add(bar);
			// The bar is added after the oversized content, so by WinForms z-order it would lie
			// beneath it. BringToFront keeps the bar drawn on top.
			bar.BringToFront();
			return window;
		}

		/// <summary>
		/// Buttons, track and thumb middle take the given size, while the thumb's two end caps are
		/// fixed at 4×4.
		/// </summary>
		private static void Skin(AdvancedScrollBar bar, int width, int height)
		{
			bar.ImageButtonLeftOrUp_Active = Piece(width, height, Grey);
			bar.ImageButtonRightOrDown_Active = Piece(width, height, Grey);
			bar.ImageTrackMiddle_Active = Piece(width, height, Color.Gainsboro);
			bar.ImageThumbLeftOrTop_Active = Piece(4, 4, Blue);
			bar.ImageThumbMiddle_Active = Piece(width, height, Blue);
			bar.ImageThumbRightOrBottom_Active = Piece(4, 4, Blue);
		}

		/// <summary>Adds the control with its caption below the last one of the column.</summary>
		private void Place(string caption, Control control, int column)
		{
			// Column 0 starts at x 12, column 1 at 342 and column 2 at 672.
			int x = 12 + column * 330;
			Controls.Add(new Label { Text = caption, AutoSize = true, Location = new Point(x, columnBottom[column]), ForeColor = Color.DimGray });
			// The control sits 18 pixels under its caption's top.
			control.Location = new Point(x, columnBottom[column] + 18);
			Controls.Add(control);
			// 32 covers the 18-pixel caption offset plus a 14-pixel gap before the next caption.
			columnBottom[column] += control.Height + 32;
		}

		private void Show(string message)
		{
			status.Text = message;
			Console.WriteLine(message);
		}

		/// <summary>A skin piece: a vertical gradient of the colour, with rounded ends when asked.</summary>
		private static Bitmap Piece(int width, int height, Color colour, bool rounded = false)
		{
			// The brush rectangle is one pixel taller than the bitmap, so the bottom row stays at
			// the darker colour instead of starting the gradient over. An angle of 90 runs the
			// gradient from top to bottom.
			Bitmap bitmap = new Bitmap(width, height);
			using (Graphics g = Graphics.FromImage(bitmap))
			using (Brush brush = new LinearGradientBrush(new Rectangle(0, 0, width, height + 1), ControlPaint.Light(colour), colour, 90f))
			{
				if (rounded)
				{
					g.SmoothingMode = SmoothingMode.AntiAlias;
					// The ellipse spans −width to 2·width, three times the bitmap's width, so only
					// its middle third falls inside. That gives nearly straight sides with corners
					// trimmed by the curve. For a width of 8, the ellipse runs from −8 to 16.
					g.FillEllipse(brush, -width, 0, 3 * width, height);
				}
				else
				{
					g.FillRectangle(brush, 0, 0, width, height);
				}
			}
			return bitmap;
		}

		private static Bitmap Knob(int size, Color colour)
		{
			Bitmap bitmap = new Bitmap(size, size);
			using (Graphics g = Graphics.FromImage(bitmap))
			using (Brush brush = new LinearGradientBrush(new Rectangle(0, 0, size, size), ControlPaint.Light(colour), colour, 90f))
			{
				g.SmoothingMode = SmoothingMode.AntiAlias;
				// Insetting by one pixel on each side keeps the antialiased rim from being clipped
				// at the bitmap's edge.
				g.FillEllipse(brush, 1, 1, size - 2, size - 2);
			}
			return bitmap;
		}

		/// <summary>A transparent disc with a pointer at the top, turned by the circular track bar.</summary>
		private static Bitmap Dial(int size)
		{
			Bitmap bitmap = new Bitmap(size, size);
			using (Graphics g = Graphics.FromImage(bitmap))
			using (Pen pen = new Pen(Blue, 4))
			{
				g.SmoothingMode = SmoothingMode.AntiAlias;
				// For size 80, the 4-pixel line runs from (40,6) to (40,26): a pointer at the top
				// of an otherwise transparent bitmap.
				g.DrawLine(pen, size / 2, 6, size / 2, size / 3);
			}
			return bitmap;
		}

		private static Bitmap Triangle(int size, Color colour, bool pointingDown)
		{
			Bitmap bitmap = new Bitmap(size, size);
			using (Graphics g = Graphics.FromImage(bitmap))
			using (Brush brush = new SolidBrush(colour))
			{
				g.SmoothingMode = SmoothingMode.AntiAlias;
				// Pointing down puts the full-width edge at the top and the tip at the bottom
				// centre; otherwise the tip is at the top.
				g.FillPolygon(brush, pointingDown
					? new[] { new Point(0, 0), new Point(size, 0), new Point(size / 2, size) }
					: new[] { new Point(size / 2, 0), new Point(size, size), new Point(0, size) });
			}
			return bitmap;
		}

		private static Bitmap Arrow(int width, int height)
		{
			Bitmap bitmap = new Bitmap(width, height);
			// Without antialiasing, a 12×24 bitmap gets a hard-edged down arrow with corners
			// (2,10), (10,10) and (6,15).
			using (Graphics g = Graphics.FromImage(bitmap))
				g.FillPolygon(Brushes.DimGray, new[] { new Point(2, height / 2 - 2), new Point(width - 2, height / 2 - 2), new Point(width / 2, height / 2 + 3) });
			return bitmap;
		}

		private static Bitmap Sign(int size, bool plus)
		{
			Bitmap bitmap = new Bitmap(size, size);
			using (Graphics g = Graphics.FromImage(bitmap))
			{
				// For size 10, the grey frame spans 0…9 and the minus bar runs from x 2 to 7 at y
				// 5. A plus adds the same bar vertically.
				g.DrawRectangle(Pens.Gray, 0, 0, size - 1, size - 1);
				g.DrawLine(Pens.Black, 2, size / 2, size - 3, size / 2);
				if (plus)
					g.DrawLine(Pens.Black, size / 2, 2, size / 2, size - 3);
			}
			return bitmap;
		}
	}
}
