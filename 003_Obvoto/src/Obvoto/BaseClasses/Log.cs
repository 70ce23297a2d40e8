using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Threading;

namespace Obvoto.BaseClasses
{
	/// <summary>
	/// Levelled trace log that appends one line per call to a log file.
	/// </summary>
	public class Log
	{
		private static readonly Log instance = new Log();
		private readonly object fileLock = new object();

		public static Log Instance => instance;

		/// <summary>Lines above this level are dropped.</summary>
		public TraceLevel Level { get; set; } = TraceLevel.Info;

		/// <summary>The file the lines are appended to; by default "&lt;program&gt;.log" in the temp folder.</summary>
		public string FilePath { get; set; } = Path.Combine(Path.GetTempPath(), (Assembly.GetEntryAssembly()?.GetName().Name ?? "BaseClasses") + ".log");

		private Log()
		{
		}

		public void TraceLine(TraceLevel level, string format, params object[] args)
		{
			if (level == TraceLevel.Off || level > Level)
				return;

			string message = args == null || args.Length == 0 ? format : string.Format(format, args);
			string line = $"{DateTime.Now:yyyy-MM-dd HH:mm:ss.fff} [{level}] [{Thread.CurrentThread.ManagedThreadId}] {message}";
			lock (fileLock)
			{
				try
				{
					File.AppendAllText(FilePath, line + Environment.NewLine);
				}
				catch (Exception ex) when (ex is IOException || ex is UnauthorizedAccessException)
				{
					Trace.WriteLine(line);
				}
			}
		}

		/// <summary>Marks the start of the trace of a worker thread.</summary>
		public void TraceInit()
		{
			TraceLine(TraceLevel.Verbose, "thread {0} starts", Thread.CurrentThread.ManagedThreadId);
		}

		/// <summary>Marks the end of the trace of a worker thread.</summary>
		public void TraceTerminate()
		{
			TraceLine(TraceLevel.Verbose, "thread {0} ends", Thread.CurrentThread.ManagedThreadId);
		}

		/// <summary>Marks the entry into the calling method.</summary>
		public void TraceIn([CallerMemberName] string method = null)
		{
			TraceLine(TraceLevel.Verbose, "-> " + method);
		}

		/// <summary>Marks the exit from the calling method.</summary>
		public void TraceOut([CallerMemberName] string method = null)
		{
			TraceLine(TraceLevel.Verbose, "<- " + method);
		}
	}
}
