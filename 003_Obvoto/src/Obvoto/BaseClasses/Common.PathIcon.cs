using System;
using System.Drawing;
using System.IO;
using System.Runtime.InteropServices;

namespace Obvoto.BaseClasses
{
	public static partial class Common
	{
		private const uint SHGFI_ICON = 0x100;
		private const uint SHGFI_SMALLICON = 0x1;

		[StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
		private struct SHFILEINFO
		{
			public IntPtr hIcon;
			public int iIcon;
			public uint dwAttributes;
			[MarshalAs(UnmanagedType.ByValTStr, SizeConst = 260)]
			public string szDisplayName;
			[MarshalAs(UnmanagedType.ByValTStr, SizeConst = 80)]
			public string szTypeName;
		}

		[DllImport("shell32.dll", CharSet = CharSet.Unicode)]
		private static extern IntPtr SHGetFileInfo(string pszPath, uint dwFileAttributes, ref SHFILEINFO psfi, uint cbFileInfo, uint uFlags);

		[DllImport("user32.dll")]
		private static extern bool DestroyIcon(IntPtr hIcon);

		/// <summary>
		/// The small icon that the shell shows for the file or folder; where there is no shell
		/// (not Windows), a file's associated icon, and null for a folder or a missing path.
		/// </summary>
		public static Icon GetPathIcon(string path)
		{
			try
			{
				SHFILEINFO info = new SHFILEINFO();
				SHGetFileInfo(path, 0, ref info, (uint)Marshal.SizeOf(info), SHGFI_ICON | SHGFI_SMALLICON);
				if (info.hIcon == IntPtr.Zero)
					return null;
				// The copy owns its own handle, so the shell's can be released.
				Icon icon = (Icon)Icon.FromHandle(info.hIcon).Clone();
				DestroyIcon(info.hIcon);
				return icon;
			}
			catch (Exception ex) when (ex is DllNotFoundException || ex is EntryPointNotFoundException)
			{
				return File.Exists(path) ? Icon.ExtractAssociatedIcon(path) : null;
			}
		}
	}
}
