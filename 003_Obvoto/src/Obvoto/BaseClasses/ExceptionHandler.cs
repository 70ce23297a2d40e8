/*
 * A single shared instance logs an exception with its message at warning or error level through
 * Log. When rethrow is set and the exception is not null, it throws that exception again to the
 * caller.
 */
using System;
using System.Diagnostics;
using System.Runtime.ExceptionServices;

namespace Obvoto.BaseClasses
{
	/// <summary>
	/// Writes handled exceptions to the log and rethrows them when the caller asks for it.
	/// </summary>
	public class ExceptionHandler
	{
		private static readonly ExceptionHandler instance = new ExceptionHandler();

		public static ExceptionHandler Instance => instance;

		private ExceptionHandler()
		{
		}

		public void HandleWarning(Exception exception, string message, bool rethrow = false)
		{
			Handle(TraceLevel.Warning, exception, message, rethrow);
		}

		public void HandleError(Exception exception, string message, bool rethrow = false)
		{
			Handle(TraceLevel.Error, exception, message, rethrow);
		}

		private static void Handle(TraceLevel level, Exception exception, string message, bool rethrow)
		{
			Log.Instance.TraceLine(level, "{0}: {1}", message, exception);
			if (rethrow && exception != null)
			{
				// Capture keeps the exception's original stack trace, which a plain rethrow of the
				// variable would reset.
				ExceptionDispatchInfo.Capture(exception).Throw();
			}
		}
	}
}
