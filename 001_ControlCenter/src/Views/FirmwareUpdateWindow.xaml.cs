/*
 * Shows a FirmwareUpdateViewModel and closes when the view model raises OnCloseWindow. On load it
 * clears the system-menu style through Win32 GetWindowLong/SetWindowLong, which removes the
 * title-bar menu and close button, and then focuses the update button. Closing is cancelled while
 * the state is Preparing, Progress or Reboot, so no close request can end the window mid-update.
 */
using System;
using System.ComponentModel;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Interop;

using ControlCenter.ViewModels;

namespace ControlCenter.Views
{
	public partial class FirmwareUpdateWindow : Window
	{
		[DllImport("user32.dll", EntryPoint = "GetWindowLong", SetLastError = true)]
		private static extern Int32 GetWindowLong(IntPtr hWnd, Int32 nIndex);

		[DllImport("user32.dll", EntryPoint = "SetWindowLong")]
		private static extern Int32 SetWindowLong(IntPtr hWnd, Int32 nIndex, Int32 dwNewLong);

		public FirmwareUpdateWindow(FirmwareUpdateViewModel firmwareUpdateViewModel)
		{
			InitializeComponent();
			Obvoto.BaseClasses.Localization.Loc.LocalizeWindow(this);

			firmwareUpdateViewModel.OnCloseWindow += ViewModel_OnCloseWindow;
			DataContext = firmwareUpdateViewModel;
		}

		// ----------------------------------------------------------------------

		private void ViewModel_OnCloseWindow()
		{
			Close();
		}

		private void Window_Loaded(Object sender, RoutedEventArgs e)
		{
			IntPtr handle = (new WindowInteropHelper(this)).Handle;
			const Int32 GWL_STYLE = -16;
			const Int32 WS_SYSMENU = 0x000080000;
			Int32 windowStyle = GetWindowLong(handle, GWL_STYLE);
			// Clears only WS_SYSMENU and keeps every other style bit.
			SetWindowLong(handle, GWL_STYLE, windowStyle & (~WS_SYSMENU));

			FirmwareUpdateWindow_Update.Focus();
		}

		protected override void OnClosing(CancelEventArgs e)
		{
			if (DataContext is FirmwareUpdateViewModel dataContext)
			{
				switch (dataContext.UpdateState)
				{
					case FirmwareUpdateState.Preparing:
					case FirmwareUpdateState.Progress:
					case FirmwareUpdateState.Reboot:
						// Every other state falls through to normal closing.
						e.Cancel = true;
						break;
				}
			}

			// Call the base handler.
			base.OnClosing(e);
		}
	}
}
