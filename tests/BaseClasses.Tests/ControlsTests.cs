/*
 * Drives the skinned WinForms controls of Obvoto.BaseClasses.UI inside ControlsUi.Run. Each test
 * sets values and checks which ones are clamped or refused and which events fire, or raises the
 * controls' protected mouse handlers, feeds them window messages and reads pixels of rendered
 * bitmaps. The skin images are solid-colour bitmaps, so a pixel's colour tells which part of the
 * control was drawn there. Controls that need a window, focus or the real cursor are shown on a
 * form first.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Obvoto.BaseClasses.UI;
using Xunit;

namespace BaseClasses.Tests
{
	[Collection("Controls")]
	public class ControlsTests
	{
		[Fact]
		public void ImageTrackBar_ValueStaysInItsRange_AndRaisesValueChangedOnRealChanges()
		{
			ControlsUi.Run(() =>
			{
				ImageTrackBar bar = new ImageTrackBar();
				int changes = 0;
				bar.ValueChanged += (s, e) => changes++;

				// The default range tops out at 100, so 150 is clamped to 100, which is the first
				// change. Setting 100 again is no change and raises nothing.
				bar.Value = 150;
				Assert.Equal(100UL, bar.Value);
				bar.Value = 100;
				Assert.Equal(1, changes);

				// Lowering Maximum to 60 pulls Value from 100 to 60, the second change. The value
				// 5 is then raised to Minimum 20, the third.
				bar.Minimum = 20;
				bar.Maximum = 60;
				Assert.Equal(60UL, bar.Value);
				bar.Value = 5;
				Assert.Equal(20UL, bar.Value);
				Assert.Equal(3, changes);

				// A bound past the other one is refused, so the range never turns inside out.
				bar.Minimum = 80;
				bar.Maximum = 10;
				Assert.Equal(20UL, bar.Minimum);
				Assert.Equal(60UL, bar.Maximum);
				// Progress bounds follow the same rule. Maximum 50 is taken, Minimum 80 is refused
				// because it passes 50, Minimum 20 is taken, and Maximum 10 is refused because it
				// is below 20.
				bar.ProgressMaximum = 50;
				bar.ProgressMinimum = 80;
				bar.ProgressMinimum = 20;
				bar.ProgressMaximum = 10;
				Assert.Equal(20UL, bar.ProgressMinimum);
				Assert.Equal(50UL, bar.ProgressMaximum);

				// A click before the skin's images are set changes nothing.
				ControlsUi.Raise(bar, "OnMouseDown", new MouseEventArgs(MouseButtons.Left, 1, 5, 5, 0));
				Assert.Equal(20UL, bar.Value);
			});
		}

		[Fact]
		public void ImageTrackBar_Vertical_FillsDownToTheKnob_AndDrawsTheChannelBelowIt()
		{
			ControlsUi.Run(() =>
			{
				ImageTrackBar bar = new ImageTrackBar
				{
					Orientation = Orientation.Vertical, Size = new Size(20, 120),
					ImageActiveLeftOrTop = ControlsUi.Solid(6, 4, Color.Gray), ImageActiveMiddle = ControlsUi.Solid(6, 4, Color.Gray), ImageActiveRightOrBottom = ControlsUi.Solid(6, 4, Color.Gray),
					ImageFilledLeftOrTop = ControlsUi.Solid(6, 4, Color.Blue), ImageFilledMiddle = ControlsUi.Solid(6, 4, Color.Blue), ImageFilledRightOrBottom = ControlsUi.Solid(6, 4, Color.Blue),
					ImageKnob = ControlsUi.Solid(16, 16, Color.Red), Value = 50, ProgressMaximum = 100, ProgressValue = 50
				};
				// x 10 is the middle of the 20-wide bar. The fill is blue, the channel grey and
				// the knob red, so y 30 (above the knob's 52 to 68) and y 90 (below it) tell the
				// two apart.
				Bitmap shown = ControlsUi.Render(bar);
				// The knob (16 high) travels from 8 to 112; at 50 it is centred at 60.
				Assert.Equal(Color.Blue.ToArgb(), shown.GetPixel(10, 30).ToArgb());
				Assert.Equal(Color.Red.ToArgb(), shown.GetPixel(10, 60).ToArgb());
				Assert.Equal(Color.Gray.ToArgb(), shown.GetPixel(10, 90).ToArgb());
			});
		}

		[Fact]
		public void ImageProgressBar_PeakMarksTheHighestValue_UntilItFadesOut()
		{
			ControlsUi.Run(() =>
			{
				ImageProgressBar bar = new ImageProgressBar
				{
					Size = new Size(100, 10), PeakFadeoutMs = 400,
					ImageTrackLow = ControlsUi.Solid(1, 10, Color.Gray), ImageTrackMiddle = ControlsUi.Solid(1, 10, Color.Gray), ImageTrackHigh = ControlsUi.Solid(1, 10, Color.Gray),
					ImageIndicatorLow = ControlsUi.Solid(1, 10, Color.Lime), ImageIndicatorMiddle = ControlsUi.Solid(1, 10, Color.Lime), ImageIndicatorHigh = ControlsUi.Solid(1, 10, Color.Lime),
					ImagePeak = ControlsUi.Solid(100, 10, Color.Red), PeakSize = 2
				};
				// The peak keeps 80, the highest value seen, while the bar falls to 30.
				bar.Value = 80;
				bar.Value = 30;
				bar.Value = 120; // out of range: dropped
				Assert.Equal(30, bar.Value);

				// The peak shows once the fade timer has run, and goes when it has faded out.
				Assert.True(ControlsUi.PumpUntil(() => IsPeak(ControlsUi.Render(bar).GetPixel(79, 5))));
				Bitmap shown = ControlsUi.Render(bar);
				// x 15 lies inside the lime fill up to 30, and x 50 is bare grey track.
				Assert.Equal(Color.Lime.ToArgb(), shown.GetPixel(15, 5).ToArgb());
				Assert.Equal(Color.Gray.ToArgb(), shown.GetPixel(50, 5).ToArgb());
				Assert.True(ControlsUi.PumpUntil(() => ControlsUi.Render(bar).GetPixel(79, 5).ToArgb() == Color.Gray.ToArgb()));

				// After the fade-out a lower value is a new peak.
				bar.Value = 40;
				// 40 is below the old peak of 80, yet it is drawn at x 39 once 80 has faded.
				Assert.True(ControlsUi.PumpUntil(() => IsPeak(ControlsUi.Render(bar).GetPixel(39, 5))));
			});
		}

		/// <summary>The red peak, somewhat faded over the grey track.</summary>
		private static bool IsPeak(Color pixel)
		{
			// The bounds are loose because the peak is blended while it fades. Grey (128, 128,
			// 128) and lime (0, 255, 0) both fail, while pure red passes.
			return pixel.R > 200 && pixel.G < 100;
		}

		private class PressableImageComboBox : ImageComboBox
		{
			public void Press()
			{
				// WM_LBUTTONDOWN goes straight into WndProc, so the combo opens its list as on a
				// real click. The tests assert the outcome right after Press, so the open list and
				// the timer's work on it run before this call returns.
				Message press = Message.Create(Handle, DLL.WM_LBUTTONDOWN, IntPtr.Zero, IntPtr.Zero);
				WndProc(ref press);
			}
		}

		/// <summary>Runs the action on the open list once the press has shown it.</summary>
		private static void WhenListIsOpen(ImageComboBox combo, Action<ImageComboBoxDropDown> action)
		{
			// The WinForms timer ticks on the UI thread every 100 ms once the drop-down opens. It
			// stops as soon as a visible ImageComboBoxDropDown is among the open forms, so the
			// action runs once.
			Timer timer = new Timer { Interval = 100 };
			timer.Tick += (s, e) =>
			{
				ImageComboBoxDropDown list = Application.OpenForms.OfType<ImageComboBoxDropDown>().FirstOrDefault(f => f.Visible);
				if (list == null)
					return;
				timer.Stop();
				action(list);
			};
			combo.OnDropDownOpen += (s, e) => timer.Start();
		}

		[Fact]
		public void ImageComboBox_ClickInTheList_SelectsThatItem_AndItemsChangedWhileOpenClosesIt()
		{
			ControlsUi.Run(() =>
			{
				PressableImageComboBox combo = new PressableImageComboBox { Size = new Size(200, 24), ItemHeight = 18 };
				combo.Items.AddRange(new object[] { "Red", "Green", ImageComboBox.SEPARATOR, "Blue" });
				combo.SelectedIndex = 0;
				Form form = ControlsUi.Show(combo);
				List<object> selections = new List<object>();
				combo.SelectedIndexChanged += (s, e) => selections.Add(combo.SelectedItem);

				// Rows: Red and Green 18 high, the separator 10, then Blue, below a 1-pixel border.
				WhenListIsOpen(combo, list => ControlsUi.Raise(list, "OnMouseUp", new MouseEventArgs(MouseButtons.Left, 1, 20, 1 + 18 + 18 + 10 + 9, 0)));
				combo.Press();
				Assert.Equal("Blue", combo.SelectedItem);
				Assert.Equal(new object[] { "Blue" }, selections);

				PressableImageComboBox other = new PressableImageComboBox();
				form.Controls.Add(other);
				other.Items.AddRange(new object[] { "One", "Two" });
				other.SelectedIndex = 1;
				bool changedWhileOpen = false;
				other.OnItemsChangedWhileDropDownOpen += (s, e) => changedWhileOpen = true;
				WhenListIsOpen(other, list =>
				{
					// An item added while the list is open raises OnItemsChangedWhileDropDownOpen,
					// and the selection stays on Two.
					other.Items.Add("Three");
					other.Refresh();
				});
				other.Press();
				Assert.True(changedWhileOpen);
				Assert.Equal("Two", other.SelectedItem);
				form.Close();
			});
		}

		[Fact]
		public void AdvancedTokenField_TokensAreTheTrimmedEntries_AndOnlyATokenChangeRaisesTheEvent()
		{
			ControlsUi.Run(() =>
			{
				AdvancedTokenField field = new AdvancedTokenField();
				List<object> senders = new List<object>();
				field.TokenTextChanged += (s, e) => senders.Add(s);

				// Semicolons, commas and line breaks all separate entries. Entries are trimmed,
				// empty ones are dropped, and the tokens are joined with a comma and a space. The
				// next text yields the same three tokens, so it raises no event.
				field.TokenText = " red;green,, blue\n";
				Assert.Equal("red, green, blue", field.TokenText);
				field.TokenText = "red,   green, blue,";
				Assert.Single(senders);

				field.TokenText = "red, blue";
				Assert.Equal("red, blue", field.TokenText);
				Assert.Equal(new object[] { field, field }, senders);
			});
		}

		private static TimelineControl Timeline()
		{
			// The stack of playhead (10), bar (17) and trim markers (8) fills the control's height.
			return new TimelineControl
			{
				Size = new Size(410, 35),
				ImageMarkerCurrentPosition = ControlsUi.Solid(10, 10, Color.Blue),
				ImageMarkerTrimBefore = ControlsUi.Solid(8, 8, Color.Black),
				ImageMarkerTrimAfter = ControlsUi.Solid(8, 8, Color.Black),
				ImageSliderLeft = ControlsUi.Solid(2, 17, Color.Gray),
				ImageSliderMiddle = ControlsUi.Solid(2, 17, Color.Gray),
				ImageSliderRight = ControlsUi.Solid(2, 17, Color.Gray),
				MaxPosition = 100
			};
		}

		[Fact]
		public void TimelineControl_TrimMarkersNeverCross_AndALowerMaximumPullsThemIn()
		{
			ControlsUi.Run(() =>
			{
				TimelineControl timeline = Timeline();
				List<ulong> afterMoves = new List<ulong>();
				timeline.TrimAfterBeginPositionChanged += p => afterMoves.Add(p);

				// Trim-after 70 is taken. Trim-before 80 would pass it and is refused, leaving 0,
				// while 30 is taken. Trim-after 20 would fall below 30, and playhead 150 lies past
				// MaxPosition 100. Both are refused, not clamped.
				timeline.TrimAfterBeginPosition = 70;
				timeline.TrimBeforeEndPosition = 80;
				Assert.Equal(0UL, timeline.TrimBeforeEndPosition);
				timeline.TrimBeforeEndPosition = 30;
				timeline.TrimAfterBeginPosition = 20;
				Assert.Equal(70UL, timeline.TrimAfterBeginPosition);
				timeline.CurrentPosition = 150;
				Assert.Equal(0UL, timeline.CurrentPosition);

				// Lowering MaxPosition to 50 pulls trim-after from 70 to 50 and raises its event
				// again, while trim-before 30 still fits. Refused sets raised nothing, so only 70
				// and 50 are recorded.
				timeline.MaxPosition = 50;
				Assert.Equal(50UL, timeline.TrimAfterBeginPosition);
				Assert.Equal(30UL, timeline.TrimBeforeEndPosition);
				Assert.Equal(new ulong[] { 70, 50 }, afterMoves);
			});
		}

		[Fact]
		public void TimelineControl_PressOnTheBar_MovesThePlayheadThere()
		{
			ControlsUi.Run(() =>
			{
				TimelineControl timeline = Timeline();
				Form form = ControlsUi.Show(timeline);
				List<string> events = new List<string>();
				timeline.SeekingBegin += (s, e) => events.Add("begin");
				timeline.SeekingEnd += (s, e) => events.Add("end");
				timeline.CurrentPositionChanged += p => events.Add("position " + p);
				Control bar = timeline.Controls[0];

				// The bar is 400 wide (410 less the playhead's width); its middle is position 50.
				Point middle = new Point(bar.Width / 2, 5);
				// The real cursor and the event both sit at the bar's middle, so the press lands
				// there whichever of the two the bar reads.
				Cursor.Position = bar.PointToScreen(middle);
				ControlsUi.Raise(bar, "OnMouseDown", new MouseEventArgs(MouseButtons.Left, 1, middle.X, middle.Y, 0));
				ControlsUi.Raise(bar, "OnMouseUp", new MouseEventArgs(MouseButtons.Left, 1, middle.X, middle.Y, 0));

				Assert.Equal(50UL, timeline.CurrentPosition);
				Assert.Equal(new[] { "position 50", "begin", "end" }, events);

				// A wider trim-after marker (right edge on position 70), dragged left of the bar,
				// stops at the trim-before marker.
				timeline.ImageMarkerTrimAfter = ControlsUi.Solid(20, 8, Color.Black);
				timeline.TrimAfterBeginPosition = 70;
				// The press is 4 pixels left of position 70, which is 280 pixels into the 400-wide
				// bar. That puts it inside the 20-wide marker, on the marker row 3 pixels below
				// the bar. The drag ends left of the control, and trim-before is still 0, so the
				// marker stops at 0.
				Point marker = new Point(bar.Left + bar.Width * 70 / 100 - 4, bar.Bottom + 3), left = new Point(-5, bar.Bottom + 3);
				ControlsUi.Raise(timeline, "OnMouseDown", new MouseEventArgs(MouseButtons.Left, 1, marker.X, marker.Y, 0));
				Cursor.Position = timeline.PointToScreen(left);
				ControlsUi.Raise(timeline, "OnMouseMove", new MouseEventArgs(MouseButtons.Left, 1, left.X, left.Y, 0));
				ControlsUi.Raise(timeline, "OnMouseUp", new MouseEventArgs(MouseButtons.Left, 1, left.X, left.Y, 0));
				Assert.Equal(0UL, timeline.TrimAfterBeginPosition);
				form.Close();
			});
		}

		[Fact]
		public void GradientButton_RadioGroup_KeepsOneSelected_PlainButtonOnlyWhilePressed()
		{
			ControlsUi.Run(() =>
			{
				GradientButton first = new GradientButton { IsRadioButton = true };
				GradientButton second = new GradientButton { IsRadioButton = true };
				// Each button is attached to the other, and the click on second is what clears
				// first.
				first.AttachGroupButton(second);
				second.AttachGroupButton(first);
				MouseEventArgs left = new MouseEventArgs(MouseButtons.Left, 1, 1, 1, 0);

				ControlsUi.Raise(first, "OnMouseDown", left);
				ControlsUi.Raise(first, "OnMouseUp", left);
				ControlsUi.Raise(second, "OnMouseDown", left);
				ControlsUi.Raise(second, "OnMouseUp", left);
				Assert.False(first.Selected);
				Assert.True(second.Selected);

				GradientButton plain = new GradientButton();
				ControlsUi.Raise(plain, "OnMouseDown", left);
				Assert.True(plain.Selected);
				ControlsUi.Raise(plain, "OnMouseUp", left);
				Assert.False(plain.Selected);
			});
		}

		[Fact]
		public void AdvancedTreeView_SelectingAHiddenRow_ScrollsItIntoView()
		{
			ControlsUi.Run(() =>
			{
				AdvancedTreeView tree = new AdvancedTreeView
				{
					Size = new Size(200, 100), ItemHeight = 20,
					SelectionLeft = ControlsUi.Solid(2, 20, Color.Blue), SelectionMiddle = ControlsUi.Solid(2, 20, Color.Blue), SelectionRight = ControlsUi.Solid(2, 20, Color.Blue)
				};
				for (int i = 0; i < 10; i++)
					tree.Nodes.Add("Row " + i);
				Form form = ControlsUi.Show(tree);
				Control panel = tree.Controls.OfType<AdvancedTreeViewScrollPanel>().Single();

				// panel.Top is minus the scroll offset, with 200 of rows in a 100-high window. Row
				// 8 ends at 180, so the panel moves up 80. Row 1 then starts at 20, above the
				// visible 80, so the panel moves back only to 20, the least scroll that shows it.
				tree.SelectedNode = tree.Nodes[8];
				Assert.Equal(-80, panel.Top); // row 8 (160..180) ends at the window's bottom
				tree.SelectedNode = tree.Nodes[1];
				Assert.Equal(-20, panel.Top); // row 1 (20..40) starts at the window's top
				form.Close();
			});
		}

		[Fact]
		public void AdvancedTreeView_SelectedRowWithoutSelectionImages_StillPaints()
		{
			ControlsUi.Run(() =>
			{
				// No selection images are set, and HideSelection false keeps the selection drawn
				// while the tree lacks focus.
				AdvancedTreeView tree = new AdvancedTreeView { Size = new Size(200, 100), ItemHeight = 20, HideSelection = false };
				tree.Nodes.Add("Row 0");
				tree.Nodes.Add("Row 1");
				Form form = ControlsUi.Show(tree);
				tree.SelectedNode = tree.Nodes[1];
				ControlsUi.Pump(200);
				// Painting the selected row must not throw (under Mono that tears the tree down).
				Assert.True(tree.Created);
				ControlsUi.Render(tree.Controls.OfType<AdvancedTreeViewScrollPanel>().Single());
				form.Close();
			});
		}

		[Fact]
		public void AdvancedComboBox_PlainEntriesBesideItems_PaintTheSelectedItem()
		{
			ControlsUi.Run(() =>
			{
				AdvancedComboBox combo = new AdvancedComboBox { Size = new Size(200, 24) };
				combo.Items.Add("Plain entry");
				combo.Items.Add(new AdvancedComboBoxItem("First item", 1, null));
				combo.SelectedIndex = 1;
				Form form = ControlsUi.Show(combo);
				// The test has no assertion: it passes when painting a selected
				// AdvancedComboBoxItem beside a plain string entry does not throw.
				ControlsUi.Render(combo);
				form.Close();
			});
		}

		[Fact]
		public void CircularImageTrackBar_KeepsItsRange_AndFollowsAClickAroundTheDial()
		{
			ControlsUi.Run(() =>
			{
				CircularImageTrackBar knob = new CircularImageTrackBar { Size = new Size(80, 80) };
				knob.Minimum = 150; // past the maximum (100): refused
				Assert.Equal(0.0, knob.Minimum);

				// The default sweep is the full circle clockwise from 0 degrees (right), so
				// straight up is three quarters of it.
				Form form = ControlsUi.Show(knob);
				// The knob's centre is (40, 40), so (40, 5) lies straight up. That is 270 of the
				// 360 degrees clockwise from the right, and 270 / 360 of the range 0 to 100 gives
				// 75.
				Point top = new Point(40, 5);
				Cursor.Position = knob.PointToScreen(top);
				ControlsUi.Raise(knob, "OnMouseDown", new MouseEventArgs(MouseButtons.Left, 1, top.X, top.Y, 0));
				Assert.Equal(75.0, knob.Value, 3);
				form.Close();
			});
		}

		private class KeyedVScrollBar : AdvancedVScrollBar
		{
			public void Send(int message, int wParam)
			{
				Message m = Message.Create(Handle, message, new IntPtr(wParam), IntPtr.Zero);
				// Calls the protected filter's PreFilterMessage directly with a message addressed
				// to the bar, and its return value is ignored.
				messageHook.PreFilterMessage(ref m);
			}
		}

		[Fact]
		public void AdvancedVScrollBar_KeysAndWheel_MoveThePanelWithinItsWindow_OnlyWhenFocused()
		{
			const int WM_KEYDOWN = 0x0100, WM_MOUSEWHEEL = 0x020A;
			ControlsUi.Run(() =>
			{
				Panel window = new Panel { Size = new Size(200, 100) };
				TextBox elsewhere = new TextBox { Location = new Point(0, 200) };
				AdvancedTreeViewScrollPanel content = new AdvancedTreeViewScrollPanel { Size = new Size(180, 400) };
				KeyedVScrollBar bar = new KeyedVScrollBar { ScrollSize = 10, ImageTrackMiddle_Active = ControlsUi.Solid(12, 4, Color.Gray) };
				window.Controls.Add(content);
				bar.ScrollPanel = content;
				window.Controls.Add(bar);
				Form form = ControlsUi.Show(window);
				form.Controls.Add(elsewhere);
				elsewhere.Focus();
				// Focus is moved elsewhere first, so that the first End key checks that keys are
				// ignored while the bar lacks focus.
				Assert.True(ControlsUi.PumpUntil(() => elsewhere.Focused));

				bar.Send(WM_KEYDOWN, (int)Keys.End);
				Assert.Equal(0, content.Top); // not focused: the key is not the bar's

				bar.Focus();
				Assert.True(ControlsUi.PumpUntil(() => bar.Focused));
				bar.Send(WM_KEYDOWN, (int)Keys.End);
				// End scrolls to the bottom: 400 of content in a 100-high window gives Top minus
				// 300.
				Assert.Equal(-300, content.Top);
				bar.Send(WM_KEYDOWN, (int)Keys.Down);
				Assert.Equal(-300, content.Top); // already at the end
				// The wheel delta 120 sits in the high word of wParam, one notch away from the
				// user. The panel scrolls back toward the top by MouseWheelScrollLines steps of
				// ScrollSize 10, so 3 lines take it from minus 300 to minus 270.
				bar.Send(WM_MOUSEWHEEL, 120 << 16);
				Assert.Equal(-300 + SystemInformation.MouseWheelScrollLines * 10, content.Top);
				bar.Send(WM_KEYDOWN, (int)Keys.Home);
				Assert.Equal(0, content.Top);
				form.Close();
			});
		}
	}
}
