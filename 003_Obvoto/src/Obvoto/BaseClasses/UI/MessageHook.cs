using System;
using System.Windows.Forms;

namespace Obvoto.BaseClasses.UI
{
	/// <summary>Returns true when the handler used the wheel turn, which then goes no further.</summary>
	public delegate bool MouseEventHandlerEx(object sender, MouseEventArgs e);

	/// <summary>Returns true when the handler used the key, which then goes no further.</summary>
	public delegate bool KeyEventHandlerEx(object sender, KeyEventArgs e);

	/// <summary>
	/// Sees the mouse wheel and key presses of the thread's message loop before they reach the
	/// control under the cursor or with the focus, so that a control can act on them wherever they
	/// are aimed. Init(null) watches every window of the thread; Init(control) only that control
	/// and its children.
	/// </summary>
	public class MessageHook : IMessageFilter
	{
		private const int WM_KEYDOWN = 0x0100;
		private const int WM_SYSKEYDOWN = 0x0104;
		private const int WM_MOUSEWHEEL = 0x020A;

		private Control owner;
		private bool installed;

		public event MouseEventHandlerEx MouseWheel;
		public event KeyEventHandlerEx KeyDown;

		public void Init(Control owner)
		{
			this.owner = owner;
			if (installed)
				return;
			Application.AddMessageFilter(this);
			installed = true;
		}

		public void Release()
		{
			if (!installed)
				return;
			Application.RemoveMessageFilter(this);
			installed = false;
		}

		public bool PreFilterMessage(ref Message m)
		{
			if (m.Msg != WM_MOUSEWHEEL && m.Msg != WM_KEYDOWN && m.Msg != WM_SYSKEYDOWN)
				return false;
			if (owner != null && !IsOwnerWindow(m.HWnd))
				return false;
			return m.Msg == WM_MOUSEWHEEL ? RaiseMouseWheel(m) : RaiseKeyDown(m);
		}

		private bool IsOwnerWindow(IntPtr handle)
		{
			if (!owner.IsHandleCreated)
				return false;
			for (Control control = Control.FromChildHandle(handle); control != null; control = control.Parent)
			{
				if (control == owner)
					return true;
			}
			return false;
		}

		private bool RaiseMouseWheel(Message m)
		{
			MouseEventHandlerEx handlers = MouseWheel;
			if (handlers == null)
				return false;
			long wParam = m.WParam.ToInt64();
			long lParam = m.LParam.ToInt64();
			// The high word of wParam is the signed wheel delta, lParam the screen position.
			int delta = (short)((wParam >> 16) & 0xFFFF);
			int screenX = (short)(lParam & 0xFFFF);
			int screenY = (short)((lParam >> 16) & 0xFFFF);
			MouseEventArgs e = new MouseEventArgs(Control.MouseButtons, 0, screenX, screenY, delta);
			return Raise(handlers, h => ((MouseEventHandlerEx)h)(this, e));
		}

		private bool RaiseKeyDown(Message m)
		{
			KeyEventHandlerEx handlers = KeyDown;
			if (handlers == null)
				return false;
			KeyEventArgs e = new KeyEventArgs((Keys)(int)m.WParam.ToInt64() | Control.ModifierKeys);
			return Raise(handlers, h => ((KeyEventHandlerEx)h)(this, e));
		}

		/// <summary>Every handler is called; the message is used when any of them used it.</summary>
		private static bool Raise(Delegate handlers, Func<Delegate, bool> call)
		{
			bool handled = false;
			foreach (Delegate handler in handlers.GetInvocationList())
				handled |= call(handler);
			return handled;
		}
	}
}
