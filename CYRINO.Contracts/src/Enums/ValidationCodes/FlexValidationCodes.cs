/*
 * Lists the Flex report validation codes FVC_001 through FVC_019 (values 0 to 18) with their
 * texts. After them come aliases for six of the codes: four settings checks and two
 * missing-section cases. The other codes have no alias and are used by their FVC_ names.
 */
using DrabeTia.Validation.Contracts;

namespace CYRINO.Contracts.Enums.ValidationCodes;
public enum FlexValidationCodes
{
    /// <summary>
    /// FVC_001 and FVC_003 make a pair: a query ID without a token, or a token without a query ID,
    /// is rejected, so the two settings are given together or not at all.
    /// </summary>
    [DrabeTiaValidationMessage("The Flex token is required when a query ID is set.")]
    FVC_001,
    /// <summary>
    /// {0} and {1} are the shortest and longest token lengths allowed.
    /// </summary>
    [DrabeTiaValidationMessage("The Flex token must be {0} to {1} letters or digits, as Client Portal shows it.")]
    FVC_002,
    [DrabeTiaValidationMessage("The Activity Flex query ID is required when a token is set.")]
    FVC_003,
    /// <summary>
    /// {0} is the most digits a query ID may have.
    /// </summary>
    [DrabeTiaValidationMessage("A Flex query ID is up to {0} digits.")]
    FVC_004,
    /// <summary>
    /// FVC_005 through FVC_013 each quote one Flex error number at the end of the text, so that
    /// number stays visible whichever code is shown.
    /// </summary>
    [DrabeTiaValidationMessage("The Flex token has expired. Generate a new one in Client Portal (Performance & Reports → Flex Queries → Flex Web Service Configuration) and paste it in Settings. (Flex 1012)")]
    FVC_005,
    [DrabeTiaValidationMessage("The Flex token is invalid. Copy it again from Client Portal → Flex Web Service Configuration. (Flex 1015)")]
    FVC_006,
    [DrabeTiaValidationMessage("IB refused the request from this IP address: the Flex token is restricted to another IP. Generate a token without an IP restriction. (Flex 1013)")]
    FVC_007,
    [DrabeTiaValidationMessage("The Flex query ID is invalid. Check the query ID next to the query in Client Portal → Flex Queries. (Flex 1014)")]
    FVC_008,
    [DrabeTiaValidationMessage("Too many Flex requests for this token (IB allows one per second, ten per minute). Trying again later. (Flex 1018)")]
    FVC_009,
    [DrabeTiaValidationMessage("The Flex Web Service is not active for this account. Turn it on in Client Portal → Flex Web Service Configuration. (Flex 1011)")]
    FVC_010,
    [DrabeTiaValidationMessage("IB couldn't validate the Flex request. Check the token and the query ID. (Flex 1020)")]
    FVC_011,
    [DrabeTiaValidationMessage("IB has no Flex statement for this period. (Flex 1003)")]
    FVC_012,
    [DrabeTiaValidationMessage("Legacy Flex queries are no longer supported by IB. Create an Activity Flex Query. (Flex 1010)")]
    FVC_013,
    /// <summary>
    /// For any other error: {0} is the error number and {1} its text.
    /// </summary>
    [DrabeTiaValidationMessage("IB Flex error {0}: {1}")]
    FVC_014,
    /// <summary>
    /// {0} is the number of minutes waited before giving up.
    /// </summary>
    [DrabeTiaValidationMessage("The Flex statement wasn't ready after {0} minutes. Trying again later.")]
    FVC_015,
    [DrabeTiaValidationMessage("IB's Flex service answered with something that isn't a Flex statement.")]
    FVC_016,
    [DrabeTiaValidationMessage("Couldn't reach IB's Flex service: {0}")]
    FVC_017,
    [DrabeTiaValidationMessage("The Activity query returned no Net Asset Value section. Add \"Net Asset Value (NAV) in Base\" to the query (see Settings → Connection → Interactive Brokers → Account history).")]
    FVC_018,
    [DrabeTiaValidationMessage("The Trade Confirmation query returned no trade confirmations section. Use a Trade Confirmation Flex Query (not an Activity one) with the Trade Confirmations section.")]
    FVC_019,

    // Names callers use for the codes above.
    [DrabeTiaValidationMessage("The Flex token is required when a query ID is set.")]
    TokenRequired = FVC_001,
    [DrabeTiaValidationMessage("The Flex token must be {0} to {1} letters or digits, as Client Portal shows it.")]
    TokenInvalid = FVC_002,
    [DrabeTiaValidationMessage("The Activity Flex query ID is required when a token is set.")]
    ActivityQueryIdRequired = FVC_003,
    [DrabeTiaValidationMessage("A Flex query ID is up to {0} digits.")]
    QueryIdInvalid = FVC_004,
    /// <summary>
    /// TradeConfirmNotConfirmationDump equals FVC_019 (value 18) and FlexActivityWrapperMissing
    /// equals FVC_018 (value 17).
    /// </summary>
    [DrabeTiaValidationMessage("The Trade Confirmation query returned no trade confirmations section. Use a Trade Confirmation Flex Query (not an Activity one) with the Trade Confirmations section.")]
    TradeConfirmNotConfirmationDump = FVC_019,
    [DrabeTiaValidationMessage("The Activity query returned no Net Asset Value section. Add \"Net Asset Value (NAV) in Base\" to the query (see Settings → Connection → Interactive Brokers → Account history).")]
    FlexActivityWrapperMissing = FVC_018,
}
