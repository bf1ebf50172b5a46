/*
 * Lists the market depth validation codes MDPVC_001 through MDPVC_003 (values 0 to 2), then
 * aliases for the first two.
 */
using DrabeTia.Validation.Contracts;

namespace CYRINO.Contracts.Enums.ValidationCodes;
public enum MarketDepthValidationCodes
{
    [DrabeTiaValidationMessage("Ask for between 1 and {0} rows of depth.")]
    MDPVC_001,
    [DrabeTiaValidationMessage("IB allows {0} market depth subscriptions at a time; close a depth window here, in TWS or in another app first.")]
    MDPVC_002,
    /// <summary>
    /// Two arguments in order: {0} fills the "for" slot and {1} the error number. This code has no
    /// alias.
    /// </summary>
    [DrabeTiaValidationMessage("No market depth subscription for {0} (IB error {1}). Subscribe to the exchange's depth (Level 2) in IB's Market Data Subscriptions, or use SMART depth.")]
    MDPVC_003,

    // Names callers use for the codes above.
    [DrabeTiaValidationMessage("Ask for between 1 and {0} rows of depth.")]
    RowsOutOfRange = MDPVC_001,
    /// <summary>
    /// An unvalued member added after this line would become 2, the value of MDPVC_003.
    /// </summary>
    [DrabeTiaValidationMessage("IB allows {0} market depth subscriptions at a time; close a depth window here, in TWS or in another app first.")]
    NoSubscriptionSlot = MDPVC_002,
}
