using System;
using System.IO;

namespace Obvoto.BaseClasses
{
	/// <summary>
	/// General helpers shared by the programs.
	/// </summary>
	public static partial class Common
	{
		/// <summary>Limits the value to the range from min to max.</summary>
		public static int Clamp(int value, int min, int max)
		{
			return value < min ? min : value > max ? max : value;
		}

		/// <summary>Deletes the file if it exists; a failure is logged, not thrown.</summary>
		/// <returns>true when the file is gone</returns>
		public static bool SafeDeleteFile(string filePath)
		{
			try
			{
				if (File.Exists(filePath))
					File.Delete(filePath);
				return true;
			}
			catch (Exception ex)
			{
				ExceptionHandler.Instance.HandleWarning(ex, "Could not delete " + filePath);
				return false;
			}
		}
	}
}
