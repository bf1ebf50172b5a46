using DrabeTia.Validation.Contracts;

namespace CYRINO.Contracts.Enums.ValidationCodes;
/// <summary>
/// {0} in MDVC_001, MDVC_003 and MDVC_004 is the limit that was hit, not the number currently in
/// use.
/// </summary>
public enum MarketDataValidationCodes
{
    [DrabeTiaValidationMessage("Market data line limit reached ({0}).")]
    MDVC_001,

    [DrabeTiaValidationMessage("Not connected to TWS / IB Gateway.")]
    MDVC_002,

    [DrabeTiaValidationMessage("Tick-by-tick subscription limit reached ({0}).")]
    MDVC_003,

    [DrabeTiaValidationMessage("Quote snapshot limit reached ({0} at once).")]
    MDVC_004,

    [DrabeTiaValidationMessage("Quote snapshot timed out.")]
    MDVC_005,
}
