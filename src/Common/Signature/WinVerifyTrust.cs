using System;
using System.Linq;

namespace WlanWizard.Lib.Common.Signature
{
    /// <summary>
    /// Bit flags for the provider settings of the Windows WinVerifyTrust call; the values must
    /// match that API.
    /// </summary>
    [Flags]
    enum WinTrustDataProvFlags : uint
    {
        UseIe4TrustFlag = 0x00000001,
        NoIe4ChainFlag = 0x00000002,
        NoPolicyUsageFlag = 0x00000004,
        /// <summary>Use this flag, unless you are sure your root certificate can do online</summary>
        RevocationCheckNone = 0x00000010,
        RevocationCheckEndCert = 0x00000020,

        /// <summary>Check the certificate chain for revocation. Use this flag when you want to check the entire certificate chain.</summary>
        RevocationCheckChain = 0x00000040,
        RevocationCheckChainExcludeRoot = 0x00000080,
        SaferFlag = 0x00000100,
        HashOnlyFlag = 0x00000200,
        UseDefaultOsverCheck = 0x00000400,
        LifetimeSigningFlag = 0x00000800,
        CacheOnlyUrlRetrieval = 0x00001000,
        DisableMd2AndMd4 = 0x00002000,
    }

    /// <summary>
    /// These enums are passed as numbers to WinVerifyTrust, so their values must not be changed.
    /// </summary>
    enum WinTrustDataUiChoice : uint
    {
        /// <summary>Display all UI.</summary>
        All = 1,
        /// <summary>Do not display any UI.</summary>
        None = 2,
        /// <summary>Display UI for non-signed files.</summary>
        NoBad = 3,
        /// <summary>Display UI for signed files.</summary>
        NoGood = 4
    }

    enum WinTrustDataUiContext : uint
    {
        /// <summary>
        /// Operations associated with operating on or examining the contents of a file.
        /// <para>Examples are by double-clicking on a .msi or selecting "Open" or "Run" from the right-click file menu.</para>
        /// </summary>
        Execute = 0,
        /// <summary>
        /// Operations associated with installing an object (library/executable) to the system.
        /// <para>Example is the installation of a driver.</para>
        /// </summary>
        Install = 1
    }

    enum WinTrustDataChoice : uint {
        File = 1,
        Catalog = 2,
        Blob = 3,
        Signer = 4,
        Certificate = 5
    }

    enum WinTrustDataStateAction : uint
    {
        Ignore = 0,
        Verify = 1,
        Close = 2,
        AutoCache = 3,
        AutoCacheFlush = 4
    }

    enum WinTrustDataRevocationChecks : uint
    {
        None = 0,
        WholeChain = 1
    }
}
