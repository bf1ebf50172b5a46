/*
 * Lists the news validation codes NVC_001 through NVC_008 (values 0 to 7), then aliases for all
 * but NVC_003, which is used only by its code name.
 */
using DrabeTia.Validation.Contracts;

namespace CYRINO.Contracts.Enums.ValidationCodes;
public enum NewsValidationCodes
{
    [DrabeTiaValidationMessage("Pick at least one news provider.")]
    NVC_001,
    /// <summary>
    /// {0} is the most headlines one request may ask for; the lower bound of 1 is fixed in the
    /// text.
    /// </summary>
    [DrabeTiaValidationMessage("Ask for between 1 and {0} headlines at a time.")]
    NVC_002,
    [DrabeTiaValidationMessage("None of the selected providers has a broad tape.")]
    NVC_003,
    [DrabeTiaValidationMessage("No news source can serve this request.")]
    NVC_004,
    [DrabeTiaValidationMessage("The article is not available.")]
    NVC_005,
    [DrabeTiaValidationMessage("Pick a symbol to see its news.")]
    NVC_006,
    /// <summary>
    /// {0} is the fewest characters a search may have.
    /// </summary>
    [DrabeTiaValidationMessage("Type at least {0} characters to search the news archive.")]
    NVC_007,
    /// <summary>
    /// {0} fills the feed slot and {1} is the reason it failed.
    /// </summary>
    [DrabeTiaValidationMessage("Couldn't read the {0} feed: {1}")]
    NVC_008,

    // Names callers use for the codes above.
    [DrabeTiaValidationMessage("Couldn't read the {0} feed: {1}")]
    FeedNotRead = NVC_008,
    [DrabeTiaValidationMessage("Pick at least one news provider.")]
    ProvidersRequired = NVC_001,
    [DrabeTiaValidationMessage("Pick a symbol to see its news.")]
    ContractEmpty = NVC_006,
    [DrabeTiaValidationMessage("Type at least {0} characters to search the news archive.")]
    QueryTooShort = NVC_007,
    [DrabeTiaValidationMessage("Ask for between 1 and {0} headlines at a time.")]
    LimitOutOfRange = NVC_002,
    /// <summary>
    /// NeedProvidersAndSources equals NVC_004, which is 3.
    /// </summary>
    [DrabeTiaValidationMessage("No news source can serve this request.")]
    NeedProvidersAndSources = NVC_004,
    [DrabeTiaValidationMessage("The article is not available.")]
    FullArticleUnavailable = NVC_005,
}
