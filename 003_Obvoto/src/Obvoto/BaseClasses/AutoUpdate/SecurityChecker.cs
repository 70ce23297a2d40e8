using System;

namespace Obvoto.BaseClasses.AutoUpdate
{
	public class SecurityChecker
	{
		/// <summary>The signer name that the certificate of a trusted file must hold.</summary>
		internal const string ExpectedSigner = "Elmetec Memory Inc.";

		/// <summary>
		/// Returns false instead of throwing; the reason is passed to the warning handler.
		/// </summary>
		public static bool CheckSetupFile(string filePath)
		{
			bool isValid = false;

			try
			{
				// The signer name must match exactly, including the trailing period.
				AuthenticodeValidator.EnsureValidAuthenticodeSignature(filePath, ExpectedSigner);
				isValid = true;
			}
			catch (Exception ex)
			{
				ExceptionHandler.Instance.HandleWarning(ex, "The digital signature of the downloaded file could not be verified.", false);
			}

			return isValid;
		}
	}
}
