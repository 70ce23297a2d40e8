using System;
using System.Collections.Specialized;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Threading.Tasks;
using System.Reflection;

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

		/// <summary>Writes the exception to the Windows Application event log and to the log file.</summary>
		public static void WriteExceptionToEventLog(Exception exception)
		{
			Log.Instance.TraceLine(TraceLevel.Error, exception.ToString());
			try
			{
				EventLog.WriteEntry("Application", exception.ToString(), EventLogEntryType.Error);
			}
			catch (Exception ex)
			{
				Log.Instance.TraceLine(TraceLevel.Warning, "Could not write to the event log: " + ex.Message);
			}
		}

		/// <summary>The body of the response as text; "" when it cannot be read.</summary>
		public static string ReadResponse(HttpWebResponse response)
		{
			try
			{
				using (var reader = new StreamReader(response.GetResponseStream()))
					return reader.ReadToEnd();
			}
			catch (Exception ex) when (ex is IOException || ex is WebException || ex is ObjectDisposedException)
			{
				return "";
			}
		}

		/// <summary>
		/// Requests the address in the background and reports the HTTP status it answers with;
		/// 0 when it does not answer within the timeout or cannot be asked.
		/// </summary>
		public static void ConnectionAvailableAsync(string url, int timeoutMs, HttpStatusDelegate callback, NameValueCollection headers = null)
		{
			Task.Run(() =>
			{
				HttpStatusCode status = 0;
				try
				{
					var request = (HttpWebRequest)WebRequest.Create(url);
					request.Timeout = timeoutMs;
					if (headers != null)
						request.Headers.Add(headers);
					using (var response = (HttpWebResponse)request.GetResponse())
						status = response.StatusCode;
				}
				catch (WebException ex) when (ex.Response is HttpWebResponse response)
				{
					status = response.StatusCode;
				}
				catch (Exception ex) when (ex is WebException || ex is NotSupportedException || ex is InvalidCastException || ex is UriFormatException)
				{
					Log.Instance.TraceLine(TraceLevel.Warning, "{0} is not available: {1}", url, ex.Message);
				}
				callback?.Invoke(status);
			});
		}

		/// <summary>The user agent of the program's web requests: "name/version (OS)".</summary>
		public static string GetUserAgent()
		{
			AssemblyName program = (Assembly.GetEntryAssembly() ?? Assembly.GetExecutingAssembly()).GetName();
			return $"{program.Name}/{program.Version} ({Environment.OSVersion.VersionString})";
		}

		/// <summary>Names of the query values that update downloads send, and their values for the OS bitness.</summary>
		public static class Resources
		{
			public const string Query_Version = "osversion";
			public const string Query_OSVersion = "os";
			public const string Query_OSVersion2 = "process";
			public const string Query_ProductVersion = "version";
			public const string Query_Language = "language";
			public const string Version_OS_32 = "32";
			public const string Version_OS_6432 = "64";
		}
	}
}
