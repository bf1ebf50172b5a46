/*
 * Validation codes for calendar requests and for calendar sources that fail or refuse, each tagged
 * with the message shown for it; placeholders {0}, {1} and {2} take values passed with the code,
 * in that order.
 */
using DrabeTia.Validation.Contracts;

namespace CYRINO.Contracts.Enums.ValidationCodes;

public enum CalendarValidationCodes
{
    [DrabeTiaValidationMessage("Pick a date range.")]
    RangeNotSpecified,
    [DrabeTiaValidationMessage("Pick at least one kind of event.")]
    FilterNotSpecified,
    [DrabeTiaValidationMessage("Pick a stock first.")]
    EarningsHistorySymbolNotSpecified,
    [DrabeTiaValidationMessage("Ask for at most {0} earnings reports.")]
    EarningsReportsMustLessThan,
    /// <summary>
    /// The window's end must be later than its start; EconomicReleaseWindowTooWide then caps its
    /// width at {0} days.
    /// </summary>
    [DrabeTiaValidationMessage("The window's end must come after its start.")]
    EconomicReleaseWindowOrderInvalid,
    [DrabeTiaValidationMessage("The window can be at most {0} days wide.")]
    EconomicReleaseWindowTooWide,
    [DrabeTiaValidationMessage("Pick a day for the earnings results.")]
    EarningsResultsDateNotSpecified,
    [DrabeTiaValidationMessage("Ask for the results of at most {0} stocks at a time.")]
    EarningsResultsSymbolsTooMany,
    [DrabeTiaValidationMessage("Pick an economic release first.")]
    EconomicReleaseStatsReleaseNotSpecified,
    [DrabeTiaValidationMessage("Pick an economic event first.")]
    EconomicHistoryNameNotSpecified,
    /// <summary>
    /// Takes two arguments: the lowest and the highest allowed lookback in days.
    /// </summary>
    [DrabeTiaValidationMessage("Look back between {0} and {1} days.")]
    EconomicHistoryLookbackDaysOutOfRange,
    /// <summary>
    /// {0} names the source that failed and {1} gives its error.
    /// </summary>
    [DrabeTiaValidationMessage("{0} couldn't be read: {1}")]
    EarningsResultSourceFailed,
    [DrabeTiaValidationMessage("No stock found for \"{0}\".")]
    NoStockFound,
    [DrabeTiaValidationMessage("Every calendar source is turned off. Turn one on in Settings › Widgets › Calendar.")]
    UnsupportedSource5,
    [DrabeTiaValidationMessage("Connect to IB to see Wall Street Horizon events.")]
    IbkrSourceUnavailable,
    [DrabeTiaValidationMessage("IB's Wall Street Horizon answer couldn't be read: {0}")]
    IbkrProviderResponseUnreadable,
    /// <summary>
    /// Takes three arguments: the error number, the error text and the subscription to name.
    /// </summary>
    [DrabeTiaValidationMessage("IB refused the request (error {0}: {1}). Subscribe to {2} in IB's Market Data Subscriptions.")]
    IbkrDataUnavailable,
    [DrabeTiaValidationMessage("IB couldn't answer the request (error {0}): {1}")]
    IbkrRequestFailed,
    /// <summary>
    /// {0} and {1} are the first and last day of the week that can still be shown.
    /// </summary>
    [DrabeTiaValidationMessage("ForexFactory refuses requests for now; the week {0} – {1} comes from its this-week feed, other days wait.")]
    BlockedCovering,
    /// <summary>
    /// The message begins with {0}, so a whole earlier sentence goes in first and the feed error in
    /// {1}.
    /// </summary>
    [DrabeTiaValidationMessage("{0} The this-week feed couldn't be read either: {1}")]
    BlockedAndNothingHeld,
    [DrabeTiaValidationMessage("ForexFactory refuses requests for now, so only this week is shown.")]
    BlockedSoOnePlaceOnly,
    [DrabeTiaValidationMessage("Yahoo's earnings page had no rows that could be read: {0}")]
    YahooEarningsPageContainsNoUsableRows,
}
