using System;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;
using Obvoto.BaseClasses.AutoUpdate;

namespace Obvoto.BaseClasses.Signature
{
	/// <summary>
	/// Anti-tamper check run from constructors: verifies the Authenticode signature of the
	/// caller's assembly file. A file that cannot be verified is reported as a warning, once per
	/// assembly, the way SecurityChecker reports a setup file.
	/// </summary>
	public class SignatureCheck
	{
		private static readonly HashSet<string> checkedFiles = new HashSet<string>();

		[MethodImpl(MethodImplOptions.NoInlining)]
		public SignatureCheck()
		{
			string filePath = Assembly.GetCallingAssembly().Location;
			lock (checkedFiles)
			{
				if (checkedFiles.Add(filePath))
				{
					Verify(filePath);
				}
			}
		}

		private static void Verify(string filePath)
		{
			try
			{
				AuthenticodeValidator.EnsureValidAuthenticodeSignature(filePath, SecurityChecker.ExpectedSigner);
			}
			catch (Exception ex)
			{
				ExceptionHandler.Instance.HandleWarning(ex, "The digital signature of " + filePath + " could not be verified.", false);
			}
		}
	}
}
