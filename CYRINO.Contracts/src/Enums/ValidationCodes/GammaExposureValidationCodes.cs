/*
 * Lists the gamma exposure validation codes GXVC_001 through GXVC_005 (values 0 to 4), then one
 * alias for each code.
 */
using DrabeTia.Validation.Contracts;

namespace CYRINO.Contracts.Enums.ValidationCodes;
public enum GammaExposureValidationCodes
{
    [DrabeTiaValidationMessage("Expiration must be YYYYMMDD.")]
    GXVC_001,
    /// <summary>
    /// The lower bound of 1 is fixed in the text; only the upper bound is passed as {0}.
    /// </summary>
    [DrabeTiaValidationMessage("Strikes around the spot must be between 1 and {0}.")]
    GXVC_002,
    [DrabeTiaValidationMessage("No market data lines free for the options (the limit is {0}).")]
    GXVC_003,
    [DrabeTiaValidationMessage("{0} has no price yet, so the strikes around it can't be picked.")]
    GXVC_004,
    /// <summary>
    /// Takes two arguments in order: {0} is filled in the first slot and {1} in the second.
    /// </summary>
    [DrabeTiaValidationMessage("IB sent no greeks or open interest for the {0} options of {1}.")]
    GXVC_005,

    // Names callers use for the codes above.
    [DrabeTiaValidationMessage("Expiration must be YYYYMMDD.")]
    InvalidExpirationFormat = GXVC_001,
    [DrabeTiaValidationMessage("Strikes around the spot must be between 1 and {0}.")]
    StrikesAroundSpotOutOfRange = GXVC_002,
    [DrabeTiaValidationMessage("{0} has no price yet, so the strikes around it can't be picked.")]
    MissingUnderlyingPrice = GXVC_004,
    /// <summary>
    /// NoLinesAvailable is GXVC_003 (value 2), while NoMarketDataLines below is GXVC_005 (value 4),
    /// so the two are different codes with different texts.
    /// </summary>
    [DrabeTiaValidationMessage("No market data lines free for the options (the limit is {0}).")]
    NoLinesAvailable = GXVC_003,
    [DrabeTiaValidationMessage("IB sent no greeks or open interest for the {0} options of {1}.")]
    NoMarketDataLines = GXVC_005,
}
