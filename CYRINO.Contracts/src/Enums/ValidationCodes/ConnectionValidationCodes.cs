/*
 * Lists the broker connection validation codes, CVC_001 through CVC_008 (values 0 to 7), and then
 * aliases that share those values. CVC_005 and CVC_006 have no alias here.
 */
using DrabeTia.Validation.Contracts;

namespace CYRINO.Contracts.Enums.ValidationCodes;
public enum ConnectionValidationCodes
{
    [DrabeTiaValidationMessage("Host is required.")]
    CVC_001,
    [DrabeTiaValidationMessage("Host can be at most {0} characters long.")]
    CVC_002,
    /// <summary>
    /// Two arguments: {0} is the lowest port allowed and {1} the highest; CVC_004 uses the same
    /// pattern for the client id.
    /// </summary>
    [DrabeTiaValidationMessage("Port must be between {0} and {1}.")]
    CVC_003,
    [DrabeTiaValidationMessage("Client id must be between {0} and {1}.")]
    CVC_004,
    [DrabeTiaValidationMessage("Already connected. Disconnect first.")]
    CVC_005,
    [DrabeTiaValidationMessage("{0} can't be connected to yet.")]
    CVC_006,
    /// <summary>
    /// {0} is filled with the broker whose settings the request lacks.
    /// </summary>
    [DrabeTiaValidationMessage("The connect request has nothing for {0}.")]
    CVC_007,
    [DrabeTiaValidationMessage("Pick one of the listed brokers.")]
    CVC_008,

    // Names callers use for the codes above.
    [DrabeTiaValidationMessage("Pick one of the listed brokers.")]
    UnknownBroker = CVC_008,
    [DrabeTiaValidationMessage("Host is required.")]
    EmptyHost = CVC_001,
    [DrabeTiaValidationMessage("Host can be at most {0} characters long.")]
    HostMaximumLength = CVC_002,
    [DrabeTiaValidationMessage("Port must be between {0} and {1}.")]
    PortRange = CVC_003,
    [DrabeTiaValidationMessage("Client id must be between {0} and {1}.")]
    ClientIdRange = CVC_004,
    /// <summary>
    /// An unvalued member added after this alias would become CVC_008, so new codes go above the
    /// aliases.
    /// </summary>
    [DrabeTiaValidationMessage("The connect request has nothing for {0}.")]
    BrokerConfigMissing = CVC_007,
}
