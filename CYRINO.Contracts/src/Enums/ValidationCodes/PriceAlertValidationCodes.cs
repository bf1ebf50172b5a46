using DrabeTia.Validation.Contracts;

namespace CYRINO.Contracts.Enums.ValidationCodes;

// One code per distinct input problem; the API and the shell check different ones (see each
// code).

public enum PriceAlertValidationCodes // PAVC - PriceAlert Validation Codes
{
    /// <summary>
    /// Members take implicit values in declaration order, so inserting or removing one shifts the
    /// number of every later member. Append new codes at the end.
    /// </summary>
    [DrabeTiaValidationMessage("Pick a contract before adding an alert.")]
    PAVC_001,
    [DrabeTiaValidationMessage("An alert's price must be a number above 0.")]
    PAVC_002,
    [DrabeTiaValidationMessage("An alert's note can be at most {0} characters long.")]
    PAVC_003,
    [DrabeTiaValidationMessage("The current price isn't known yet, so the alert's direction can't be told.")]
    PAVC_004,
    [DrabeTiaValidationMessage("At most {0} alerts can be active at a time.")]
    PAVC_005,
    /// <summary>
    /// Here {0} is the cap on contracts watched, not the cap on active alerts used by PAVC_005.
    /// </summary>
    [DrabeTiaValidationMessage("Alerts can watch at most {0} contracts at a time (one market data line each).")]
    PAVC_006, // alert would be the first live on a contract the cap has no room for
    [DrabeTiaValidationMessage("That alert no longer exists.")]
    PAVC_007,

    // Names callers use for the codes above.
    [DrabeTiaValidationMessage("Pick a contract before adding an alert.")]
    ResolvedContractRequired = PAVC_001,
    [DrabeTiaValidationMessage("An alert's price must be a number above 0.")]
    PriceInvalid = PAVC_002,
    [DrabeTiaValidationMessage("The current price isn't known yet, so the alert's direction can't be told.")]
    CurrentPriceInvalid = PAVC_004,
    [DrabeTiaValidationMessage("An alert's note can be at most {0} characters long.")]
    NoteTooLong = PAVC_003,
    [DrabeTiaValidationMessage("An alert's price must be a number above 0.")]
    AwaitingPriceRequired = PAVC_002,
    [DrabeTiaValidationMessage("The current price isn't known yet, so the alert's direction can't be told.")]
    CurrentPriceRequired = PAVC_004,
    [DrabeTiaValidationMessage("That alert no longer exists.")]
    PriceAlertNotFound = PAVC_007,
}
