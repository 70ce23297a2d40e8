/*
 * Checks a file's Authenticode signature in two steps. First, the Windows trust provider validates
 * the signature and its certificate chain. Then the signing certificate's simple name must equal
 * an expected value. Native structures are copied into unmanaged memory for WinVerifyTrust, and a
 * second call with the close action releases the verifier's state. Every failure surfaces as an
 * exception, so a normal return means both checks passed.
 */
using System;
using System.ComponentModel;
using System.Runtime.InteropServices;
using System.Security.Cryptography.X509Certificates;

namespace Obvoto.BaseClasses.AutoUpdate
{
    /// <summary>
    /// Helper class for verifying authenticate signatures
    /// </summary>
    public class AuthenticodeValidator
    {
        #region PInvokes

        /// <summary>
        /// The result is read as uint so it can be compared with the hex codes below; 0 means
        /// success.
        /// </summary>
        [DllImport("wintrust.dll", EntryPoint = "WinVerifyTrust", PreserveSig = true, SetLastError = false, ExactSpelling = true, CharSet = CharSet.Unicode)]
        private static extern uint WinVerifyTrust(IntPtr hwnd, [MarshalAs(UnmanagedType.LPStruct)] Guid pgActionID, IntPtr pWVTData);

        /// <summary>
        /// Selects the generic verify policy, and the LPStruct marshalling passes it to the native
        /// call by reference.
        /// </summary>
        private static readonly Guid WINTRUST_ACTION_GENERIC_VERIFY_V2 = new Guid("{00AAC56B-CD44-11d0-8CC2-00C04FC295EE}");

        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        private struct WINTRUST_FILE_INFO
        {
            public uint cbStruct;
            public IntPtr pcwszFilePath;
            public IntPtr hFile;
            public IntPtr pgKnownSubject;
        }

        /// <summary>
        /// cbStruct must be the marshalled size. The pointer fields make that size differ between
        /// 32- and 64-bit processes.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        private struct WINTRUST_DATA
        {
            public uint cbStruct;
            public IntPtr pPolicyCallbackData;
            public IntPtr pSIPClientData;
            public uint dwUIChoice;
            public uint fdwRevocationChecks;
            public uint dwUnionChoice;
            public IntPtr pFile;
            public uint dwStateAction;
            public IntPtr hWVTStateData;
            public IntPtr pwszURLReference;
            public uint dwProvFlags;
            public uint dwUIContext;
            public IntPtr pSignatureSettings;
        }

        #endregion

        /// <summary>
        /// Validates the authenticode signature with WinVerifyTrust natively and then compares the certificate common name with the given expected name
        /// Function called here: https://docs.microsoft.com/en-us/windows/win32/api/wintrust/nf-wintrust-winverifytrust#remarks
        /// </summary>
        /// <param name="filePath">Absolute path to the file with the signature to check</param>
        /// <param name="expectedCN">Common name to be expected in the certificate of the given file</param>
        public static void EnsureValidAuthenticodeSignature(string filePath, string expectedCN)
        {
            // Only null or empty paths are rejected here; any other bad path fails later in the
            // native check.
            if (string.IsNullOrEmpty(filePath))
            {
                throw new ArgumentNullException("filePath");
            }
            
            // Trust is checked first, so the name comparison only runs once the system has
            // accepted the signature.
            VerifySignatureTrust(filePath);
            VerifyCertificateCN(filePath, expectedCN);
        }

        /// <summary>
        /// Validates the authenticode signature with WinVerifyTrust natively
        /// </summary>
        /// <param name="filePath">Absolute path to the file with the signature to check</param>
        private static void VerifySignatureTrust(string filePath)
        {
            // The path is copied to unmanaged UTF-16 memory because the file info structure holds
            // a raw pointer to it.
            IntPtr filePathPtr = Marshal.StringToHGlobalUni(filePath);
            IntPtr winTrustDataPtr = IntPtr.Zero;

            try
            {
                // Initialize the WINTRUST_FILE_INFO structure
                var winTrustFileInfo = new WINTRUST_FILE_INFO
                {
                    cbStruct = (uint)Marshal.SizeOf(typeof(WINTRUST_FILE_INFO)),
                    hFile = IntPtr.Zero,
                    pcwszFilePath = filePathPtr,
                    pgKnownSubject = IntPtr.Zero
                };

                IntPtr winTrustFileInfoPtr = Marshal.AllocHGlobal(Marshal.SizeOf(winTrustFileInfo)); // Has to be allocated with AllocHGlobal because it does only allocate space for the structure with the exact memory layout
                Marshal.StructureToPtr(winTrustFileInfo, winTrustFileInfoPtr, false);

                // Initialize the WINTRUST_DATA structure.
                var winTrustData = new WINTRUST_DATA
                {
                    cbStruct = (uint)Marshal.SizeOf(typeof(WINTRUST_DATA)),
                    pPolicyCallbackData = IntPtr.Zero,
                    pSIPClientData = IntPtr.Zero,
                    dwUIChoice = 2, // WTD_UI_NONE
                    fdwRevocationChecks = 1, // WTD_REVOKE_WHOLECHAIN
                    dwUnionChoice = 1, // WTD_CHOICE_FILE
                    pFile = winTrustFileInfoPtr,
                    dwStateAction = 1, // WTD_STATEACTION_VERIFY
                    hWVTStateData = IntPtr.Zero,
                    pwszURLReference = IntPtr.Zero,
                    dwProvFlags = 0x80, // WTD_REVOCATION_CHECK_CHAIN_EXCLUDE_ROOT
                    dwUIContext = 0, //WTD_UICONTEXT_EXECUTE
                    pSignatureSettings = IntPtr.Zero
                };

                // The data stays at one unmanaged address, so the close call below can rewrite
                // dwStateAction in place and reuse the state handle that the verify call stored in
                // hWVTStateData.
                winTrustDataPtr = Marshal.AllocHGlobal(Marshal.SizeOf(winTrustData));
                Marshal.StructureToPtr(winTrustData, winTrustDataPtr, false);

                // No window handle is passed, and with the UI choice set to none the check shows
                // no dialog.
                uint result = WinVerifyTrust(IntPtr.Zero, WINTRUST_ACTION_GENERIC_VERIFY_V2, winTrustDataPtr);

                // Release the state data allocated by the verify action.
                Marshal.WriteInt32(winTrustDataPtr, (int)Marshal.OffsetOf(typeof(WINTRUST_DATA), "dwStateAction"), 2); // WTD_STATEACTION_CLOSE
                // The outcome is still decided by the verify result saved above, not by this close
                // call.
                WinVerifyTrust(IntPtr.Zero, WINTRUST_ACTION_GENERIC_VERIFY_V2, winTrustDataPtr);

                Marshal.FreeHGlobal(winTrustFileInfoPtr);
                
                // Check verification result
                // ERROR_SUCCESS
                if (0 == result)
                {
                    return;
                }

                // CRYPT_E_SECURITY_SETTINGS
                if (0x80092026 == result)
                {
                    throw new Exception("The signature verification is illegal.");
                }

                // TRUST_E_SUBJECT_NOT_TRUSTED
                if (0x800B0004 == result)
                {
                    throw new Exception("The signature has unknown form.");
                }

                // TRUST_E_NOSIGNATURE
                if (0x800b0100 == result)
                {
                    throw new System.Exception("Invalid authenticode signature");
                }

                // TRUST_E_EXPLICIT_DISTRUST
                if (0x800B0111 == result)
                {
                    throw new System.Exception("Authenticode certificate revoked.");
                }

                // Unknown response
                throw new Win32Exception((int)result);
            }
            finally
            {
                // winTrustDataPtr is still zero if an exception came before its allocation.
                if (filePathPtr != IntPtr.Zero)
                {
                    Marshal.FreeHGlobal(filePathPtr);
                }
                if (winTrustDataPtr != IntPtr.Zero)
                {
                    Marshal.FreeHGlobal(winTrustDataPtr);
                }
            }
        }

        /// <summary>
        /// Reads the signer certificate embedded in the file and compares its simple name with
        /// expectedCN using an exact, case-sensitive match. Any exception while reading is
        /// swallowed and ends in the exception below, and cn is still empty if reading failed.
        /// </summary>
        private static void VerifyCertificateCN(string filePath, string expectedCN)
        {
            string cn = string.Empty;
            try
            {
                using (X509Certificate cert = X509Certificate.CreateFromSignedFile(filePath))
                {
                    using (var cert2 = new X509Certificate2(cert))
                    {
                        cn = cert2.GetNameInfo(X509NameType.SimpleName, false);
                        if (string.Equals(cn, expectedCN) == true)
                        {
                            return;
                        }
                    }
                }
            }
            catch { }

            throw new System.Exception("Invalid certificate. Expected CN \"" + cn + "\" but found CN \"" + expectedCN + "\".");
        }
    }
}
