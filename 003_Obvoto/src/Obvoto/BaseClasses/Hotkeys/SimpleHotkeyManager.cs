/*
 * Binds key combinations to parameterless actions on top of HotkeyRegistrar. Registering stores
 * the id the registrar returns along with its action, and the registrar's event looks that id up
 * and runs the action. Enabling and disabling pass straight through to the registrar.
 */
using System;
using System.Collections.Generic;
using System.Windows.Input;
using System.Windows.Interop;

namespace Obvoto.BaseClasses.Hotkeys
{
    public class SimpleHotkeyManager
    {
        private readonly HotkeyRegistrar registrar;
        private readonly Dictionary<int, Action> actions = new Dictionary<int, Action>();

        public SimpleHotkeyManager(IntPtr windowHandle, HwndSource source)
        {
            this.registrar = new HotkeyRegistrar(windowHandle, source);
            this.registrar.ProcessHotkey += new Action<int>(this.ProcessHotkey);
        }

        /// <summary>
        /// If the registrar throws, nothing is added. The ids are unique, so Add does not hit a
        /// duplicate key.
        /// </summary>
        public void RegisterHotkey(ModifierKeys modifierKeys, Key key, Action action) => this.actions.Add(this.registrar.RegisterHotKey(modifierKeys, key), action);

        public void DisableHotkeyProcessing() => this.registrar.DisableHotkeyProcessing();

        public void EnableHotkeyProcessing() => this.registrar.EnableHotkeyProcessing();

        private void ProcessHotkey(int hotkeyId)
        {
            // An id with no stored action is ignored.
            if (!this.actions.TryGetValue(hotkeyId, out Action action))
                return;
            action();
        }
    }
}
