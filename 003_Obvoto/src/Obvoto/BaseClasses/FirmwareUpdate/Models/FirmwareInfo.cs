/*
 * Firmware version text plus an optional build number, where a value below zero means no build.
 * Provides value equality, display text and conversion to System.Version.
 */
using System;

namespace Obvoto.BaseClasses.FirmwareUpdate.Models
{
	public class FirmwareInfo : IEquatable<FirmwareInfo>
	{
		public string FirmwareVersion = "";
		public int FirmwareBuildNumber = -1;
		
		public FirmwareInfo(string inFirmwareVersion = "", int inFirmwareBuildNumber = -1)
		{
			FirmwareVersion = inFirmwareVersion;
			FirmwareBuildNumber = inFirmwareBuildNumber;
		}

		public bool IsValid => !string.IsNullOrEmpty(FirmwareVersion);

		/// <summary>
		/// Both fields must match, so "1.0" with build 3 differs from "1.0" with no build.
		/// </summary>
		public bool Equals(FirmwareInfo other)
		{
			// A null other is never equal.
			return other != null && FirmwareVersion == other.FirmwareVersion && FirmwareBuildNumber == other.FirmwareBuildNumber;
		}
		
		public override string ToString()
		{
			if(FirmwareBuildNumber >= 0) {
				return string.Format("{0} (build {1})", FirmwareVersion, FirmwareBuildNumber);
			}
			return FirmwareVersion;
		}
		
		/// <summary>
		/// Examples: "1.2" with build 5 gives 1.2.5, and "3" with no build gives 3.0. Text that
		/// Version cannot parse gives 0.0.
		/// </summary>
		public Version AsVersion()
		{
			string version = FirmwareVersion;
			
			if(FirmwareBuildNumber >= 0) {
				version = version + "." + FirmwareBuildNumber.ToString();
			}
			
			if(!version.Contains("."))
				version += ".0";
			
			try {
				return new Version(version);
			}
			catch(Exception) {
				// Defaults to 0.0 Version
				return new Version();
			}
		}
	}
}
