/*
 * Verifies files one at a time. Each path is copied to unmanaged memory, wrapped in a file-info
 * structure and a trust-data structure, and passed to WinVerifyTrust with the generic verify
 * action, no UI and no revocation checking. The list method stops at the first file whose result
 * is not Success and reports that result. The unmanaged buffers are freed after each call.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace WlanWizard.Lib.Common.Signature
{
    /// <summary>
    /// Checks the Authenticode signature of files with Windows' WinVerifyTrust. Windows only:
    /// elsewhere the call throws.
    /// </summary>
    public static class WinVerifyTrustClass
    {
        /// <summary>
        /// WINTRUST_ACTION_GENERIC_VERIFY_V2
        /// </summary>
        private static readonly Guid GenericVerifyV2 = new Guid("00AAC56B-CD44-11d0-8CC2-00C04FC295EE");

        /// <summary>
        /// Sequential layout is passed by pointer, so field order and sizes must match the native
        /// file-info structure; StructSize is filled from Marshal.SizeOf.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        private struct WinTrustFileInfo
        {
            public uint StructSize;
            public IntPtr FilePath;
            public IntPtr File;
            public IntPtr KnownSubject;
        }

        [StructLayout(LayoutKind.Sequential)]
        private struct WinTrustData
        {
            public uint StructSize;
            public IntPtr PolicyCallbackData;
            public IntPtr SipClientData;
            public WinTrustDataUiChoice UiChoice;
            public WinTrustDataRevocationChecks RevocationChecks;
            /// <summary>
            /// File tells the native side that FileInfo points to a file-info structure.
            /// </summary>
            public WinTrustDataChoice UnionChoice;
            public IntPtr FileInfo;
            public WinTrustDataStateAction StateAction;
            public IntPtr StateData;
            public IntPtr UrlReference;
            public WinTrustDataProvFlags ProvFlags;
            public WinTrustDataUiContext UiContext;
            public IntPtr SignatureSettings;
        }

        /// <summary>
        /// ExactSpelling binds the name as written, and LPStruct passes the Guid as a pointer to a
        /// GUID.
        /// </summary>
        [DllImport("wintrust.dll", ExactSpelling = true)]
        private static extern uint WinVerifyTrust(IntPtr hwnd, [MarshalAs(UnmanagedType.LPStruct)] Guid actionId, ref WinTrustData data);

        /// <summary>
        /// Item1 is true only when every file is signed and trusted; Item2 is the first failing
        /// result, or Success when none fails.
        /// </summary>
        public static Tuple<bool, WinVerifyTrustResult> VerifySignatureOfFileList(List<string> files)
        {
            // An empty list returns (true, Success).
            foreach (var file in files)
            {
                var result = VerifySignature(file);
                if (result != WinVerifyTrustResult.Success)
                {
                    // Files after the first failure are not checked.
                    return Tuple.Create(false, result);
                }
            }
            return Tuple.Create(true, WinVerifyTrustResult.Success);
        }

        private static WinVerifyTrustResult VerifySignature(string file)
        {
            // Only the path is given; the File handle and KnownSubject stay zero.
            var fileInfo = new WinTrustFileInfo
            {
                StructSize = (uint)Marshal.SizeOf<WinTrustFileInfo>(),
                FilePath = Marshal.StringToHGlobalUni(file),
            };
            IntPtr fileInfoPtr = Marshal.AllocHGlobal(Marshal.SizeOf<WinTrustFileInfo>());
            try
            {
                // false because the new buffer holds no earlier structure to release.
                Marshal.StructureToPtr(fileInfo, fileInfoPtr, false);
                var data = new WinTrustData
                {
                    StructSize = (uint)Marshal.SizeOf<WinTrustData>(),
                    UiChoice = WinTrustDataUiChoice.None,
                    RevocationChecks = WinTrustDataRevocationChecks.None,
                    UnionChoice = WinTrustDataChoice.File,
                    FileInfo = fileInfoPtr,
                    StateAction = WinTrustDataStateAction.Ignore,
                    ProvFlags = WinTrustDataProvFlags.RevocationCheckNone,
                    UiContext = WinTrustDataUiContext.Execute,
                };
                // The handle -1 means no interactive window. The unsigned code is cast to the enum
                // as it is, so a code with no member still comes back.
                return (WinVerifyTrustResult)WinVerifyTrust(new IntPtr(-1), GenericVerifyV2, ref data);
            }
            finally
            {
                // Both buffers are freed whether the call returns or throws.
                Marshal.FreeHGlobal(fileInfoPtr);
                Marshal.FreeHGlobal(fileInfo.FilePath);
            }
        }
    }
}
