/*
 * Checks a file's embedded Authenticode signature through WinVerifyTrust and, on top of that,
 * whether the signer certificate's subject names HP. VerifyEmbeddedSignature builds a
 * WINTRUST_FILE_INFO in unmanaged memory and points WINTRUST_DATA at it. It then asks for the
 * generic verify policy with no UI and no revocation checks. VerifyHPSignature calls it first and
 * reads the signer certificate only when it passes. In both methods, exceptions are logged when
 * debug logging is on and become false.
 */
using System;
using System.Runtime.InteropServices;
using System.Security.Cryptography.X509Certificates;
using IXVEVO.SupportFramework.Common.Utilities;

namespace IXVEVO.SupportFramework.Common.Security
{
    /// <summary>
    /// Authenticode verification of a file's embedded signature through WinVerifyTrust (wintrust.dll).
    /// Any failure is a refusal.
    /// </summary>
    public static class WinTrust
    {
        private static readonly Guid WINTRUST_ACTION_GENERIC_VERIFY_V2 = new Guid("00AAC56B-CD44-11d0-8CC2-00C04FC295EE");
        /// <summary>
        /// Passed as hwnd, this value tells WinVerifyTrust that there is no interactive user.
        /// </summary>
        private static readonly IntPtr INVALID_HANDLE_VALUE = new IntPtr(-1);
        private const uint WTD_UI_NONE = 2;
        private const uint WTD_REVOKE_NONE = 0;
        private const uint WTD_CHOICE_FILE = 1;
        private const uint WTD_STATEACTION_IGNORE = 0;

        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        private struct WINTRUST_FILE_INFO
        {
            public uint cbStruct;
            public string pcwszFilePath;
            public IntPtr hFile;
            public IntPtr pgKnownSubject;
        }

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
            public string pwszURLReference;
            public uint dwProvFlags;
            public uint dwUIContext;
            public IntPtr pSignatureSettings;
        }

        [DllImport("wintrust.dll", ExactSpelling = true, CharSet = CharSet.Unicode)]
        private static extern int WinVerifyTrust(IntPtr hwnd, [MarshalAs(UnmanagedType.LPStruct)] Guid pgActionID, ref WINTRUST_DATA pWVTData);

        public static bool VerifyEmbeddedSignature(string fileName)
        {
            IntPtr fileInfoPtr = IntPtr.Zero;
            try
            {
                WINTRUST_FILE_INFO fileInfo = new WINTRUST_FILE_INFO();
                // cbStruct lets the API tell which struct version it receives, so it must equal
                // the marshaled size.
                fileInfo.cbStruct = (uint)Marshal.SizeOf(typeof(WINTRUST_FILE_INFO));
                fileInfo.pcwszFilePath = fileName;
                fileInfoPtr = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(WINTRUST_FILE_INFO)));
                // fDeleteOld is false because the block is freshly allocated and holds no earlier
                // structure to free.
                Marshal.StructureToPtr(fileInfo, fileInfoPtr, false);

                WINTRUST_DATA data = new WINTRUST_DATA();
                data.cbStruct = (uint)Marshal.SizeOf(typeof(WINTRUST_DATA));
                data.dwUIChoice = WTD_UI_NONE;
                data.fdwRevocationChecks = WTD_REVOKE_NONE;
                data.dwUnionChoice = WTD_CHOICE_FILE;
                data.pFile = fileInfoPtr;
                // With the state action ignored, no state handle is kept, so no second
                // WinVerifyTrust call is needed to close one.
                data.dwStateAction = WTD_STATEACTION_IGNORE;

                // Zero means the signature verified under the policy; any other returned code
                // counts as a refusal.
                return WinVerifyTrust(INVALID_HANDLE_VALUE, WINTRUST_ACTION_GENERIC_VERIFY_V2, ref data) == 0;
            }
            catch (Exception exp)
            {
                if (DebugLog.IsDebug) DebugLog.LogDebugMessage("Exception in VerifyEmbeddedSignature for " + fileName + ": " + exp.Message);
                return false;
            }
            finally
            {
                if (fileInfoPtr != IntPtr.Zero)
                {
                    // DestroyStructure frees the unmanaged copy of pcwszFilePath that
                    // StructureToPtr allocated; freeing only the block would leak that string.
                    Marshal.DestroyStructure(fileInfoPtr, typeof(WINTRUST_FILE_INFO));
                    Marshal.FreeHGlobal(fileInfoPtr);
                }
            }
        }

        /// <summary>
        /// True only when the embedded signature is valid and its signer is HP.
        /// </summary>
        public static bool VerifyHPSignature(string fileName)
        {
            try
            {
                if (!VerifyEmbeddedSignature(fileName))
                {
                    return false;
                }

                // CreateFromSignedFile returns the file's signer certificate; lowering the subject
                // makes the matches below ignore case.
                string subject = X509Certificate.CreateFromSignedFile(fileName).Subject.ToLowerInvariant();
                // Any of the three substrings anywhere in the subject passes, for example a
                // subject "CN=HP Inc., O=HP Inc." lowered holds "hp inc".
                return subject.Contains("hp inc") || subject.Contains("hewlett-packard") || subject.Contains("hewlett packard");
            }
            catch (Exception exp)
            {
                if (DebugLog.IsDebug) DebugLog.LogDebugMessage("Exception in VerifyHPSignature for " + fileName + ": " + exp.Message);
                return false;
            }
        }
    }
}
