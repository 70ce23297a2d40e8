/*
 * Registers system-wide hotkeys for one window through the user32 RegisterHotKey call and turns
 * that window's hotkey messages into ProcessHotkey events. The constructor hooks the window's
 * HwndSource message loop. RegisterHotKey takes an id from a counter shared by every instance,
 * registers it, and records the id with its virtual key. The hook matches each incoming message
 * against those records before raising the event. A flag lets callers pause dispatch without
 * unregistering anything, and the finalizer removes the hook and unregisters every recorded id.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows.Input;
using System.Windows.Interop;

namespace Obvoto.BaseClasses.Hotkeys
{
    public class HotkeyRegistrar
    {
        private Action<int> processHotkey;
        private IntPtr windowHandle = IntPtr.Zero;
        private HwndSource source;
        /// <summary>
        /// Holds only successful registrations. The hook reads it to match messages, and the
        /// finalizer reads it to unregister them.
        /// </summary>
        private readonly IList<HotkeyRegistrar.HotkeyInfo> hotkeys = new List<HotkeyRegistrar.HotkeyInfo>();
        /// <summary>
        /// When true, the hook returns at once without setting handled, so the message still
        /// reaches other hooks.
        /// </summary>
        private bool processingDisabled;

        [DllImport("user32.dll", SetLastError = true)]
        private static extern bool RegisterHotKey(IntPtr hWnd, int id, uint fsModifiers, uint vk);

        [DllImport("user32.dll")]
        private static extern bool UnregisterHotKey(IntPtr hWnd, int id);

        /// <summary>
        /// Both accessors use a compare-exchange retry loop. If another thread swaps the delegate
        /// between the read and the write, the loop recombines against the newer value, so
        /// concurrent subscriptions are not lost.
        /// </summary>
        public event Action<int> ProcessHotkey
        {
            add
            {
                Action<int> current = this.processHotkey;
                Action<int> expected;
                do
                {
                    expected = current;
                    Action<int> combined = expected + value;
                    current = Interlocked.CompareExchange<Action<int>>(ref this.processHotkey, combined, expected);
                }
                while ((object)current != (object)expected);
            }
            remove
            {
                Action<int> current = this.processHotkey;
                Action<int> expected;
                do
                {
                    expected = current;
                    Action<int> reduced = expected - value;
                    current = Interlocked.CompareExchange<Action<int>>(ref this.processHotkey, reduced, expected);
                }
                while ((object)current != (object)expected);
            }
        }

        /// <summary>
        /// A null source still lets hotkeys register, but no messages are ever dispatched. The
        /// handle should be the window that source wraps, or the hook never sees the hotkey
        /// messages.
        /// </summary>
        public HotkeyRegistrar(IntPtr windowHandle, HwndSource source)
        {
            this.windowHandle = windowHandle;
            this.source = source;
            if (source == null)
                return;
            source.AddHook(new HwndSourceHook(this.HwndHook));
        }

        ~HotkeyRegistrar()
        {
            this.source?.RemoveHook(new HwndSourceHook(this.HwndHook));
            foreach (HotkeyRegistrar.HotkeyInfo hotkey in this.hotkeys)
                HotkeyRegistrar.UnregisterHotKey(this.windowHandle, hotkey.Id);
        }

        public int RegisterHotKey(ModifierKeys modifierKeys, Key key)
        {
            // Ids start at 9000 and keep increasing across all instances, so two registrars in one
            // process never share an id.
            int id = HotkeyRegistrar.IdGenerator.GetId();
            // A failed registration throws and is neither recorded nor given an id.
            if (!HotkeyRegistrar.RegisterHotKey(this.windowHandle, id, (uint)modifierKeys, (uint)KeyInterop.VirtualKeyFromKey(key)))
                throw new Win32Exception(Marshal.GetLastWin32Error());
            // Only the virtual key is stored, not the modifiers. The hook compares the key alone.
            this.hotkeys.Add(new HotkeyRegistrar.HotkeyInfo((uint)KeyInterop.VirtualKeyFromKey(key), id));
            return id;
        }

        public void DisableHotkeyProcessing() => this.processingDisabled = true;

        public void EnableHotkeyProcessing() => this.processingDisabled = false;

        private IntPtr HwndHook(
          IntPtr hwnd,
          int msg,
          IntPtr wParam,
          IntPtr lParam,
          ref bool handled)
        {
            if (this.processingDisabled)
                return IntPtr.Zero;
            // Only message 786 is examined. For it, wParam is read as the registered id and lParam
            // carries the key.
            if (msg == 786)
            {
                // Takes the high 16 bits of lParam. For example, lParam 0x00410002 shifts to
                // 0x0041, and the mask keeps 0x41 (65).
                int virtualKey = (int)lParam >> 16 & ushort.MaxValue;
                foreach (HotkeyRegistrar.HotkeyInfo hotkey in this.hotkeys)
                {
                    // Once the id matches, handled is set and the loop stops even if the key
                    // differs. A mismatched key is therefore swallowed without raising the event.
                    if (hotkey.Id == wParam.ToInt32())
                    {
                        if (hotkey.VirtualKey == virtualKey)
                        {
                            // Copying to a local keeps a concurrent unsubscribe from nulling the
                            // delegate between the check and the call.
                            Action<int> handler = this.processHotkey;
                            if (handler != null)
                                handler(hotkey.Id);
                        }
                        handled = true;
                        break;
                    }
                }
            }
            return IntPtr.Zero;
        }

        private static class IdGenerator
        {
            private static int nextId = 9000;
            private static readonly object idLock = new object();

            internal static int GetId()
            {
                // The lock makes the read-and-increment atomic when ids are requested from several
                // threads.
                lock (HotkeyRegistrar.IdGenerator.idLock)
                    return HotkeyRegistrar.IdGenerator.nextId++;
            }
        }

        private struct HotkeyInfo
        {
            public uint VirtualKey;
            public int Id;

            public HotkeyInfo(uint virtualKey, int id)
            {
                this.VirtualKey = virtualKey;
                this.Id = id;
            }
        }
    }
}
