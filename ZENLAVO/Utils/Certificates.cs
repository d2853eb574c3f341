using System;
using System.Runtime.InteropServices;
using System.Security.Cryptography.X509Certificates;

#nullable disable
namespace ZENLAVO.Utils;

internal class Certificates
{
    private const string WINTRUST_ACTION_GENERIC_VERIFY_V2 = "{00AAC56B-CD44-11d0-8CC2-00C04FC295EE}";
    private static readonly IntPtr INVALID_HANDLE_VALUE = new IntPtr(-1);

    [DllImport("wintrust.dll", ExactSpelling = true, SetLastError = false, CharSet = CharSet.Unicode)]
    private static extern Certificates.WinVerifyTrustResult WinVerifyTrust(
        [In] IntPtr hwnd,
        [In][MarshalAs(UnmanagedType.LPStruct)] Guid pgActionID,
        [In] Certificates.WinTrustData pWVTData);

    public static bool VerifyEmbeddedSignature(string fileName, out string err)
    {
        Certificates.WinTrustFileInfo wtfiData = (Certificates.WinTrustFileInfo)null;
        Certificates.WinTrustData pWVTData = (Certificates.WinTrustData)null;
        bool verified = false;
        try
        {
            wtfiData = new Certificates.WinTrustFileInfo(fileName);
            pWVTData = new Certificates.WinTrustData(fileName, wtfiData);
            verified = Certificates.WinVerifyTrust(Certificates.INVALID_HANDLE_VALUE, new Guid(Certificates.WINTRUST_ACTION_GENERIC_VERIFY_V2), pWVTData) == Certificates.WinVerifyTrustResult.Success;
            err = (string)null;
        }
        catch (Exception ex)
        {
            Logger.Error(string.Format("Could not get certificate of file: {0}", (object)fileName), ex);
            err = ex.Message;
        }
        finally
        {
            wtfiData?.Dispose();
            pWVTData?.Dipose();
        }
        return verified;
    }

    public static string GetSignerName(string fileName)
    {
        string signerName = string.Empty;
        try
        {
            signerName = new X509Certificate2(X509Certificate.CreateFromSignedFile(fileName).Handle).GetNameInfo(X509NameType.SimpleName, false);
        }
        catch (Exception ex)
        {
            signerName = ex.Message;
            Logger.Error(string.Format("Could not get certificate of file: {0}", (object)fileName), ex);
        }
        return signerName;
    }

    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
    private class WinTrustFileInfo
    {
        private uint StructSize = (uint)Marshal.SizeOf(typeof(Certificates.WinTrustFileInfo));
        private IntPtr pszFilePath;
        private IntPtr hFile = (IntPtr)IntPtr.Zero;
        private IntPtr pgKnownSubject = (IntPtr)IntPtr.Zero;

        internal WinTrustFileInfo(string _filePath)
        {
            this.pszFilePath = Marshal.StringToCoTaskMemAuto(_filePath);
        }

        public void Dispose()
        {
            Marshal.FreeCoTaskMem(this.pszFilePath);
        }
    }

    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
    private class WinTrustData
    {
        private uint StructSize = (uint)Marshal.SizeOf(typeof(Certificates.WinTrustData));
        private IntPtr PolicyCallbackData = (IntPtr)IntPtr.Zero;
        private IntPtr SIPClientData = (IntPtr)IntPtr.Zero;
        private Certificates.WinTrustDataUIChoice UIChoice = Certificates.WinTrustDataUIChoice.None;
        private Certificates.WinTrustDataRevocationChecks RevocationChecks = Certificates.WinTrustDataRevocationChecks.None;
        private Certificates.WinTrustDataChoice UnionChoice = Certificates.WinTrustDataChoice.File;
        private IntPtr FileInfoPtr;
        private Certificates.WinTrustDataStateAction StateAction = Certificates.WinTrustDataStateAction.Ignore;
        private IntPtr StateData = (IntPtr)IntPtr.Zero;
        private string URLReference;
        private Certificates.WinTrustDataProvFlags ProvFlags = Certificates.WinTrustDataProvFlags.RevocationCheckChainExcludeRoot;
        private Certificates.WinTrustDataUIContext UIContext;

        public WinTrustData(string _fileName, Certificates.WinTrustFileInfo wtfiData)
        {
            if (Environment.OSVersion.Version.Major > 6 || Environment.OSVersion.Version.Major == 6 && Environment.OSVersion.Version.Minor > 1 || Environment.OSVersion.Version.Major == 6 && Environment.OSVersion.Version.Minor == 1 && !string.IsNullOrEmpty(Environment.OSVersion.ServicePack))
                this.ProvFlags |= Certificates.WinTrustDataProvFlags.DisableMD2andMD4;
            this.FileInfoPtr = Marshal.AllocCoTaskMem(Marshal.SizeOf(typeof(Certificates.WinTrustFileInfo)));
            Marshal.StructureToPtr((object)wtfiData, this.FileInfoPtr, false);
        }

        public void Dipose()
        {
            Marshal.FreeCoTaskMem(this.FileInfoPtr);
        }
    }

    private enum WinTrustDataChoice : uint
    {
        File = 1,
        Catalog = 2,
        Blob = 3,
        Signer = 4,
        Certificate = 5,
    }

    [Flags]
    private enum WinTrustDataProvFlags : uint
    {
        UseIe4TrustFlag = 1,
        NoIe4ChainFlag = 2,
        NoPolicyUsageFlag = 4,
        RevocationCheckNone = 16, // 0x00000010
        RevocationCheckEndCert = 32, // 0x00000020
        RevocationCheckChain = 64, // 0x00000040
        RevocationCheckChainExcludeRoot = 128, // 0x00000080
        SaferFlag = 256, // 0x00000100
        HashOnlyFlag = 512, // 0x00000200
        UseDefaultOsverCheck = 1024, // 0x00000400
        LifetimeSigningFlag = 2048, // 0x00000800
        CacheOnlyUrlRetrieval = 4096, // 0x00001000
        DisableMD2andMD4 = 8192, // 0x00002000
    }

    private enum WinTrustDataRevocationChecks : uint
    {
        None = 0,
        WholeChain = 1,
    }

    private enum WinTrustDataStateAction : uint
    {
        Ignore = 0,
        Verify = 1,
        Close = 2,
        AutoCache = 3,
        AutoCacheFlush = 4,
    }

    private enum WinTrustDataUIChoice : uint
    {
        All = 1,
        None = 2,
        NoBad = 3,
        NoGood = 4,
    }

    private enum WinTrustDataUIContext : uint
    {
        Execute = 0,
        Install = 1,
    }

    private enum WinVerifyTrustResult : uint
    {
        Success = 0,
        ProviderUnknown = 2148204545, // 0x800B0001
        ActionUnknown = 2148204546, // 0x800B0002
        SubjectFormUnknown = 2148204547, // 0x800B0003
        SubjectNotTrusted = 2148204548, // 0x800B0004
        FileNotSigned = 2148204800, // 0x800B0100
        SubjectExplicitlyDistrusted = 2148204817, // 0x800B0111
        SignatureOrFileCorrupt = 2148098064, // 0x80096010
        SubjectCertExpired = 2148204801, // 0x800B0101
        SubjectCertificateRevoked = 2148204812, // 0x800B010C
        UntrustedRoot = 2148204809, // 0x800B0109
    }
}
