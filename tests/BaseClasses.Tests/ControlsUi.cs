using System;
using System.Drawing;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Xunit;

// Under Mono, test methods started at the same moment on several threads now and then fail to
// compile ("Method has zero rva") or crash the test host: the test classes run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace BaseClasses.Tests
{
	/// <summary>The controls tests share the display, so they run one after another.</summary>
	[CollectionDefinition("Controls", DisableParallelization = true)]
	public class ControlsCollection
	{
	}

	/// <summary>Runs WinForms code the way a program does: on its own STA thread, with a message loop when pumped.</summary>
	internal static class ControlsUi
	{
		public static void Run(Action body)
		{
			Exception failure = null;
			Thread thread = new Thread(() =>
			{
				// Gives the thread its message queue first, as a program's message loop does; under
				// Mono a timer started on a thread without one never ticks.
				try { Application.DoEvents(); body(); }
				catch (Exception ex) { failure = ex; }
			});
			thread.SetApartmentState(ApartmentState.STA);
			thread.Start();
			Assert.True(thread.Join(TimeSpan.FromSeconds(60)), "the UI thread did not finish");
			if (failure != null)
				throw new Exception("UI thread: " + failure.Message, failure);
		}

		/// <summary>Handles the pending messages (paint, timers) for the given time.</summary>
		public static void Pump(int milliseconds)
		{
			DateTime end = DateTime.Now.AddMilliseconds(milliseconds);
			do
			{
				Application.DoEvents();
				Thread.Sleep(10);
			}
			while (DateTime.Now < end);
		}

		/// <summary>Handles messages until the condition holds; false when it still fails after the time.</summary>
		public static bool PumpUntil(Func<bool> condition, int milliseconds = 5000)
		{
			DateTime end = DateTime.Now.AddMilliseconds(milliseconds);
			while (!condition())
			{
				if (DateTime.Now > end)
					return false;
				Pump(20);
			}
			return true;
		}

		/// <summary>A shown form holding the control at (10, 10) of its client area.</summary>
		public static Form Show(Control control, int width = 420, int height = 240)
		{
			Form form = new Form { StartPosition = FormStartPosition.Manual, Location = new Point(0, 0), ClientSize = new Size(width, height) };
			control.Location = new Point(10, 10);
			form.Controls.Add(control);
			form.Show();
			Pump(200);
			return form;
		}

		/// <summary>Calls a protected On... handler of the control, as the framework does on input.</summary>
		public static void Raise(Control control, string handler, EventArgs e)
		{
			MethodInfo method = typeof(Control).GetMethod(handler, BindingFlags.Instance | BindingFlags.NonPublic, null, new[] { e.GetType() }, null)
				?? control.GetType().GetMethod(handler, BindingFlags.Instance | BindingFlags.NonPublic);
			method.Invoke(control, new object[] { e });
		}

		/// <summary>What the control paints, as a bitmap of its size.</summary>
		public static Bitmap Render(Control control)
		{
			Bitmap bitmap = new Bitmap(control.Width, control.Height);
			using (Graphics g = Graphics.FromImage(bitmap))
			{
				PaintEventArgs e = new PaintEventArgs(g, control.ClientRectangle);
				Raise(control, "OnPaintBackground", e);
				Raise(control, "OnPaint", e);
			}
			return bitmap;
		}

		public static Bitmap Solid(int width, int height, Color colour)
		{
			Bitmap bitmap = new Bitmap(width, height);
			using (Graphics g = Graphics.FromImage(bitmap))
				g.Clear(colour);
			return bitmap;
		}
	}
}
