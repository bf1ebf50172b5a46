/*
 * Lists the Fear & Greed validation codes FGVC_001 through FGVC_005 (values 0 to 4), then aliases
 * for the first two. The other three codes are used by their own names.
 */
using DrabeTia.Validation.Contracts;

namespace CYRINO.Contracts.Enums.ValidationCodes;
public enum FearGreedValidationCodes
{
    [DrabeTiaValidationMessage("IB sent no daily bars for any of {0}.")]
    FGVC_001,
    [DrabeTiaValidationMessage("IB has no {0} listing.")]
    FGVC_002,
    /// <summary>
    /// {0} is the cause; FGVC_005 uses the same form for an answer that couldn't be read.
    /// </summary>
    [DrabeTiaValidationMessage("CNN's Fear & Greed index couldn't be loaded: {0}.")]
    FGVC_003,
    /// <summary>
    /// {0} is the HTTP status code.
    /// </summary>
    [DrabeTiaValidationMessage("CNN refused the request (HTTP {0}); it sometimes turns automated requests away for a while. The widget tries again on its own.")]
    FGVC_004,
    [DrabeTiaValidationMessage("CNN's Fear & Greed answer couldn't be read: {0}.")]
    FGVC_005,

    // Names callers use for the codes above.
    [DrabeTiaValidationMessage("IB has no {0} listing.")]
    ContractNotFound = FGVC_002,
    [DrabeTiaValidationMessage("IB sent no daily bars for any of {0}.")]
    HistoryUnavailable = FGVC_001,
}
