using System;
using Microsoft.Win32;

namespace Obvoto.BaseClasses
{
	/// <summary>
	/// Facts about the operating system that update checks and analytics report.
	/// </summary>
	public static class SystemInfo
	{
		/// <summary>The version of Windows, e.g. "10.0.19045"; elsewhere the runtime's OS version.</summary>
		public static string GetOSVersionNumber()
		{
			if (Environment.OSVersion.Platform == PlatformID.Win32NT)
			{
				// Environment.OSVersion reports 6.2 on newer Windows to programs without a manifest.
				using (RegistryKey key = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Microsoft\Windows NT\CurrentVersion"))
				{
					if (key?.GetValue("CurrentMajorVersionNumber") is int major && key.GetValue("CurrentMinorVersionNumber") is int minor)
						return $"{major}.{minor}.{key.GetValue("CurrentBuildNumber")}";
				}
			}
			return Environment.OSVersion.Version.ToString();
		}

		/// <summary>The OS version as analytics reports it.</summary>
		public static string GetOSVersionForAnalytics()
		{
			return GetOSVersionNumber();
		}
	}
}
