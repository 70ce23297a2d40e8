using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;

namespace Obvoto.BaseClasses.FirmwareUpdate.Models
{
	/// <summary>
	/// Reads the header of a firmware image file.
	/// </summary>
	public static class Firmware
	{
		/// <summary>
		/// Reads version and build number from the header: signature 0xCE 0x00, content type
		/// 0x01 0x00 (binary), a 41-byte zero-padded image name, then four little-endian 16-bit
		/// values (major, minor, patch, build).
		/// </summary>
		/// <param name="checkMainFirmware">true: the image name must be "Main Firmware"</param>
		/// <returns>true when the header was read</returns>
		public static bool GetFirmwareVersionFromFile(string fileName, out string firmwareVersion, out int firmwareBuildNumber, bool checkMainFirmware)
		{
			firmwareVersion = "";
			firmwareBuildNumber = -1;

			try
			{
				byte[] fileContent = File.ReadAllBytes(fileName);

				if (!fileContent.Take(2).SequenceEqual(new byte[] { 0xCE, 0x00 }))
				{
					Log.Instance.TraceLine(TraceLevel.Error, "Firmware file format not supported: " + fileName);
					return false;
				}

				if (!fileContent.Skip(2).Take(2).SequenceEqual(new byte[] { 0x01, 0x00 }))
				{
					Log.Instance.TraceLine(TraceLevel.Error, "Not a binary firmware file: " + fileName);
					return false;
				}

				string imageName = Encoding.ASCII.GetString(fileContent, 4, 41).TrimEnd('\0');
				if (checkMainFirmware && imageName != "Main Firmware")
				{
					Log.Instance.TraceLine(TraceLevel.Error, "Firmware image name is different than expected: " + imageName);
					return false;
				}

				int version1 = fileContent[46] | (fileContent[47] << 8);
				int version2 = fileContent[48] | (fileContent[49] << 8);
				int version3 = fileContent[50] | (fileContent[51] << 8);
				int version4 = fileContent[52] | (fileContent[53] << 8);

				firmwareVersion = $"{version1}.{version2}.{version3}";
				firmwareBuildNumber = version4;
				return true;
			}
			catch (Exception exception)
			{
				Log.Instance.TraceLine(TraceLevel.Error, "Error reading firmware version from {0}: {1}", fileName, exception.Message);
			}

			return false;
		}
	}
}
