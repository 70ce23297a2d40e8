using System;
using System.Runtime.InteropServices;

namespace Obvoto.BaseClasses
{
	/// <summary>
	/// Windows functions of the embedded browser's internet session (WinINet).
	/// </summary>
	public static class Win32
	{
		private const int INTERNET_OPTION_SUPPRESS_BEHAVIOR = 81;
		private const int INTERNET_SUPPRESS_COOKIE_PERSIST = 3;

		[DllImport("wininet.dll", SetLastError = true)]
		public static extern bool InternetSetOption(IntPtr hInternet, int dwOption, IntPtr lpBuffer, int dwBufferLength);

		/// <summary>Keeps the browser's cookies of this process from being stored on disk.</summary>
		public static void SuppressCookiePersist()
		{
			IntPtr option = Marshal.AllocHGlobal(sizeof(int));
			try
			{
				Marshal.WriteInt32(option, INTERNET_SUPPRESS_COOKIE_PERSIST);
				InternetSetOption(IntPtr.Zero, INTERNET_OPTION_SUPPRESS_BEHAVIOR, option, sizeof(int));
			}
			finally
			{
				Marshal.FreeHGlobal(option);
			}
		}
	}
}
