/*
 * Lists the market data validation codes MDVC_001 through MDVC_005 (values 0 to 4), then aliases.
 * MDVC_001, MDVC_002 and MDVC_004 each have two aliases, so tests against either name of a pair
 * behave the same.
 */
using DrabeTia.Validation.Contracts;

namespace CYRINO.Contracts.Enums.ValidationCodes;
public enum MarketDataValidationCodes
{
    /// <summary>
    /// {0} is the line limit that was reached; MDVC_003 and MDVC_004 also take their limit as {0}.
    /// </summary>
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

    // Names callers use for the codes above.
    [DrabeTiaValidationMessage("Not connected to TWS / IB Gateway.")]
    NotConnected = MDVC_002,
    /// <summary>
    /// BrokerNotConnected and NotConnected are both 1, the value of MDVC_002.
    /// </summary>
    [DrabeTiaValidationMessage("Not connected to TWS / IB Gateway.")]
    BrokerNotConnected = MDVC_002,
    [DrabeTiaValidationMessage("Quote snapshot limit reached ({0} at once).")]
    TooManySnapshots = MDVC_004,
    [DrabeTiaValidationMessage("Quote snapshot timed out.")]
    SnapshotFailed = MDVC_005,
    [DrabeTiaValidationMessage("Tick-by-tick subscription limit reached ({0}).")]
    TickByTickInUse = MDVC_003,
    [DrabeTiaValidationMessage("Market data line limit reached ({0}).")]
    AllLinesBusy = MDVC_001,
    /// <summary>
    /// NoFreeMarketDataLine and AllLinesBusy are both 0, the value of MDVC_001 and of
    /// default(MarketDataValidationCodes).
    /// </summary>
    [DrabeTiaValidationMessage("Market data line limit reached ({0}).")]
    NoFreeMarketDataLine = MDVC_001,
    [DrabeTiaValidationMessage("Quote snapshot limit reached ({0} at once).")]
    SnapshotLimitReached = MDVC_004,
}
