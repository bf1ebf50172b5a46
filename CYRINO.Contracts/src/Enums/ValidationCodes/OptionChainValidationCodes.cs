/*
 * Lists the option chain validation codes OCVC_001 through OCVC_004 (values 0 to 3), then aliases.
 * OCVC_002 has three aliases, so a test for any of them matches all three.
 */
using DrabeTia.Validation.Contracts;

namespace CYRINO.Contracts.Enums.ValidationCodes;
public enum OptionChainValidationCodes
{
    [DrabeTiaValidationMessage("Expiry must be YYYYMM or YYYYMMDD.")]
    OCVC_001,
    [DrabeTiaValidationMessage("Option chains are available for stocks and indices only.")]
    OCVC_002,
    /// <summary>
    /// {0} fills the first slot and {1} the expiry, in that argument order.
    /// </summary>
    [DrabeTiaValidationMessage("No options found for {0} expiring {1}.")]
    OCVC_003,
    [DrabeTiaValidationMessage("{0} has no listed options.")]
    OCVC_004,

    // Names callers use for the codes above.
    [DrabeTiaValidationMessage("Option chains are available for stocks and indices only.")]
    UnderlyingDoesNotSupportOptionChains = OCVC_002,
    [DrabeTiaValidationMessage("Expiry must be YYYYMM or YYYYMMDD.")]
    InvalidExpiry = OCVC_001,
    [DrabeTiaValidationMessage("Option chains are available for stocks and indices only.")]
    UnderlyingNotOptionable = OCVC_002,
    /// <summary>
    /// UnderlyingUnsupported, UnderlyingNotOptionable and UnderlyingDoesNotSupportOptionChains are
    /// all 1, the value of OCVC_002.
    /// </summary>
    [DrabeTiaValidationMessage("Option chains are available for stocks and indices only.")]
    UnderlyingUnsupported = OCVC_002,
    [DrabeTiaValidationMessage("{0} has no listed options.")]
    NoExpirations = OCVC_004,
    /// <summary>
    /// NoStrikes equals OCVC_003 (value 2), and NoExpirations above equals OCVC_004 (value 3).
    /// </summary>
    [DrabeTiaValidationMessage("No options found for {0} expiring {1}.")]
    NoStrikes = OCVC_003,
}
