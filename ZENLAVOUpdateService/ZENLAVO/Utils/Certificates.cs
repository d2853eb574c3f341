/*
 * Checks a file's Authenticode signature through native WinVerifyTrust and reads the name of its
 * signing certificate. VerifyEmbeddedSignature puts the path into unmanaged memory via
 * WinTrustFileInfo and copies that into the block held by WinTrustData. It then passes
 * WinTrustData to WinVerifyTrust and frees both afterwards. GetSignerName works on its own through
 * the managed X509 classes. Both methods catch every exception, log it and submit telemetry, so
 * callers see failure only through the return value or out string.
 */
using System;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;

namespace ZENLAVO.Utils {
    internal class Certificates {

        // From wintrust.h
        private const string WINTRUST_ACTION_GENERIC_VERIFY_V2 = "{00AAC56B-CD44-11d0-8CC2-00C04FC295EE}";
        /// <summary>
        /// Passed as the hwnd argument of WinVerifyTrust; the request also sets UIChoice None, so
        /// no window is shown.
        /// </summary>
        private static readonly IntPtr INVALID_HANDLE_VALUE = new IntPtr(-1);

        /// <summary>
        /// WinVerifyTrust's HRESULT is cast straight to this type, so an unlisted code still
        /// arrives and logs as a bare number; only Success counts as verified.
        /// </summary>
        private enum WinVerifyTrustResult : uint {
            Success = 0,
            ProviderUnknown = 0x800B0001,           // Trust provider is not recognized on this system
            ActionUnknown = 0x800B0002,             // Trust provider does not support the specified action
            SubjectFormUnknown = 0x800B0003,        // Trust provider does not support the form specified for the subject
            SubjectNotTrusted = 0x800B0004,         // Subject failed the specified verification action
            FileNotSigned = 0x800B0100,             // TRUST_E_NOSIGNATURE - File was not signed
            SubjectExplicitlyDistrusted = 0x800B0111,   // Signer's certificate is in the Untrusted Publishers store
            SignatureOrFileCorrupt = 0x80096010,    // TRUST_E_BAD_DIGEST - file was probably corrupt
            SubjectCertExpired = 0x800B0101,        // CERT_E_EXPIRED - Signer's certificate was expired
            SubjectCertificateRevoked = 0x800B010C, // CERT_E_REVOKED Subject's certificate was revoked
            UntrustedRoot = 0x800B0109,             // CERT_E_UNTRUSTEDROOT - A certification chain processed correctly but terminated in a root
                                                    // certificate which is not trusted by the trust provider.
        }

        /// <summary>
        /// These enums carry the native WINTRUST_DATA constants and are marshaled as raw uint
        /// fields, so their numbers must not change.
        /// </summary>
        private enum WinTrustDataUIChoice : uint {
            All = 1,
            None = 2,
            NoBad = 3,
            NoGood = 4,
        }

        private enum WinTrustDataRevocationChecks : uint {
            None = 0x00000000,
            WholeChain = 0x00000001,
        }

        private enum WinTrustDataChoice : uint {
            File = 1,
            Catalog = 2,
            Blob = 3,
            Signer = 4,
            Certificate = 5,
        }

        private enum WinTrustDataStateAction : uint {
            Ignore = 0x00000000,
            Verify = 0x00000001,
            Close = 0x00000002,
            AutoCache = 0x00000003,
            AutoCacheFlush = 0x00000004,
        }

        [Flags]
        private enum WinTrustDataProvFlags : uint {
            UseIe4TrustFlag = 0x00000001,
            NoIe4ChainFlag = 0x00000002,
            NoPolicyUsageFlag = 0x00000004,
            RevocationCheckNone = 0x00000010,
            RevocationCheckEndCert = 0x00000020,
            RevocationCheckChain = 0x00000040,
            RevocationCheckChainExcludeRoot = 0x00000080,
            SaferFlag = 0x00000100,
            HashOnlyFlag = 0x00000200,
            UseDefaultOsverCheck = 0x00000400,
            LifetimeSigningFlag = 0x00000800,
            CacheOnlyUrlRetrieval = 0x00001000,
            DisableMD2andMD4 = 0x00002000      // Windows Xp Sp3 and above
        }

        private enum WinTrustDataUIContext : uint {
            Execute = 0,
            Install = 1,
        }

        /// <summary>
        /// Managed image of WINTRUST_FILE_INFO; with Sequential layout, field order decides what
        /// the native side reads, so fields must not be reordered.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        private class WinTrustFileInfo {
            private UInt32 StructSize = (UInt32)Marshal.SizeOf(typeof(WinTrustFileInfo));
            private IntPtr pszFilePath;
            private IntPtr hFile = IntPtr.Zero;
            private IntPtr pgKnownSubject = IntPtr.Zero;

            public WinTrustFileInfo(String _filePath) {
                // Copies the path into COM task memory; the pointer must stay valid until
                // WinVerifyTrust returns, and Dispose frees it.
                pszFilePath = Marshal.StringToCoTaskMemAuto(_filePath);
            }

            public void Dispose() {
                Marshal.FreeCoTaskMem(pszFilePath);
            }
        }

        /// <summary>
        /// Managed image of WINTRUST_DATA, passed by reference to WinVerifyTrust; fields not set
        /// keep their zero values, so RevocationChecks is None, StateAction Ignore and UIContext
        /// Execute.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        private class WinTrustData {
            private UInt32 StructSize = (UInt32)Marshal.SizeOf(typeof(WinTrustData));
            private IntPtr PolicyCallbackData = IntPtr.Zero;
            private IntPtr SIPClientData = IntPtr.Zero;
            private WinTrustDataUIChoice UIChoice = WinTrustDataUIChoice.None;
            private WinTrustDataRevocationChecks RevocationChecks;
            private WinTrustDataChoice UnionChoice = WinTrustDataChoice.File;
            private IntPtr FileInfoPtr;
            private WinTrustDataStateAction StateAction;
            private IntPtr StateData = IntPtr.Zero;
            private String URLReference;
            /// <summary>
            /// Checks revocation for every chain certificate except the root; the constructor may
            /// add DisableMD2andMD4.
            /// </summary>
            private WinTrustDataProvFlags ProvFlags = WinTrustDataProvFlags.RevocationCheckChainExcludeRoot;
            private WinTrustDataUIContext UIContext;

            /// <summary>
            /// Worked cases for the version test: 10.0 or 6.2 gets the flag, 6.1 gets it only with
            /// a non-empty ServicePack string, and 6.0 never does.
            /// </summary>
            public WinTrustData(String _fileName, WinTrustFileInfo wtfiData) {
                // On Windows 7 SP1 or above, disable digital signature algorithms with weak hashing algorithms.
                if (Environment.OSVersion.Version.Major > 6 ||
                    (Environment.OSVersion.Version.Major == 6 && Environment.OSVersion.Version.Minor > 1) ||
                    (Environment.OSVersion.Version.Major == 6 && Environment.OSVersion.Version.Minor == 1 && !String.IsNullOrEmpty(Environment.OSVersion.ServicePack))) {
                    ProvFlags |= WinTrustDataProvFlags.DisableMD2andMD4;
                }

                // Copies the file-info fields, path pointer included, into a fresh unmanaged
                // block, so both share one path string; fDeleteOld is false because the new block
                // holds nothing to release.
                FileInfoPtr = Marshal.AllocCoTaskMem(Marshal.SizeOf(typeof(WinTrustFileInfo)));
                Marshal.StructureToPtr(wtfiData, FileInfoPtr, false);
            }

            public void Dipose() {
                Marshal.FreeCoTaskMem(FileInfoPtr);
            }
        }

        /// <summary>
        /// The Guid goes as a pointer to its 16 bytes and the WinTrustData class as a pointer to
        /// its sequential layout.
        /// </summary>
        [DllImport("wintrust.dll", ExactSpelling = true, SetLastError = false, CharSet = CharSet.Unicode)]
        private static extern WinVerifyTrustResult WinVerifyTrust(
            [In] IntPtr hwnd,
            [In, MarshalAs(UnmanagedType.LPStruct)] Guid pgActionID,
            [In] WinTrustData pWVTData
        );

        /// <summary>
        /// Returns true only for Success. Any other result returns false with err null; only an
        /// exception sets err, to its message.
        /// </summary>
        public static bool VerifyEmbeddedSignature(string fileName, out string err) {
            WinTrustFileInfo trustFileInfo = null;
            WinTrustData trustData = null;

            bool verified = false;
            try {
                trustFileInfo = new WinTrustFileInfo(fileName);
                trustData = new WinTrustData(fileName, trustFileInfo);

                Guid action = new Guid(WINTRUST_ACTION_GENERIC_VERIFY_V2);
                WinVerifyTrustResult result = WinVerifyTrust(INVALID_HANDLE_VALUE, action, trustData);

                Logger.Info("WinVerifyTrust({0})={1}", fileName, result);
                verified = (result == WinVerifyTrustResult.Success);
                err = null;
            } catch (Exception ex) {
                Logger.Error(string.Format("Could not get certificate of file: {0}", fileName), ex);
                Telemetry.Submit(Telemetry.ClientEventSubtype.ZAUS_CertificateException);
                err = ex.Message;
            } finally {
                if (trustFileInfo != null) {
                    trustFileInfo.Dispose();
                }

                if (trustData != null) {
                    trustData.Dipose();
                }
            }

            return verified;
        }

        /// <summary>
        /// Returns the subject's simple name from the certificate embedded in the file's signature;
        /// on any failure it returns the exception message, which a caller comparing names sees as
        /// a mismatch.
        /// </summary>
        public static string GetSignerName(string fileName) {
            string signer = string.Empty;
            try {
                X509Certificate cert = X509Certificate.CreateFromSignedFile(fileName);
                // Rewrapped because GetNameInfo exists only on X509Certificate2; false asks for
                // the subject, not the issuer.
                X509Certificate2 cert2 = new X509Certificate2(cert.Handle);
                signer = cert2.GetNameInfo(X509NameType.SimpleName, false);
            } catch (Exception ex) {
                signer = ex.Message;
                Logger.Error(string.Format("Could not get certificate of file: {0}", fileName), ex);
                Telemetry.Submit(Telemetry.ClientEventSubtype.ZAUS_CertificateSignerNameException);
            }

            return signer;
        }
    }
}
