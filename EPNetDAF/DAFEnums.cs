using System.ComponentModel;

namespace EPNetDAF
{
    public enum eBladeType
    {
        [Description("EFR")]
        e_BladeType_EFR = 0,
        [Description("Threat Emulation")]
        e_BladeType_ThreatEmulation = 1,
        [Description("Anti-Bot")]
        e_BladeType_AntiBot = 2,
        [Description("Remediation")]
        e_BladeType_Remediation = 3,

        EFR = e_BladeType_EFR
    }

    public enum ePolicyType
    {
        [Description("EFR")]
        ePolicyType_EFR_A = 0,
        [Description("Threat Emulation")]
        ePolicyType_ThreatEmulation = 1,
        [Description("Anti-Bot")]
        ePolicyType_AntiBot = 2,
        [Description("Common Client Settings")]
        ePolicyType_CommonClientSettings = 3,

        // The EFR policy, the one the remediation service loads when it arrives.
        ecPolicyReady = ePolicyType_EFR_A
    }

    /// <summary>
    /// Product activation code.
    /// </summary>
    public enum ePAC
    {
        [Description("Invalid")]
        ePAC_Invalid = 0,
        [Description("Endpoint Security Server")]
        eEndpointSecurityServer = 1
    }

    public enum eDafStubRetCode
    {
        [Description("Success")]
        e_DafStub_ERROR_DAF_ADAPTOR_SUCCESS = 0,
        [Description("Failure")]
        e_DafStub_ERROR_DAF_ADAPTOR_FAILURE = 1
    }
}
