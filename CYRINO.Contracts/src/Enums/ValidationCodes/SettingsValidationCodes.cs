/*
 * Names each settings, layout-file and ticker-setting validation result and attaches the
 * user-facing text through the message attribute, with {0} and {1} as slots for the limits or
 * values given when the code is raised. The numbered members SVC_001 to SVC_029 take implicit
 * values 0 to 28 in order. The block after them gives each of those codes exactly one alias name
 * with the same value and text.
 */
using DrabeTia.Validation.Contracts;

namespace CYRINO.Contracts.Enums.ValidationCodes;

public enum SettingsValidationCodes // SVC - Settings Validation Codes
{
    /// <summary>
    /// Range messages like this one take two slots, the lower bound in {0} and the upper in {1};
    /// single-limit messages such as SVC_014 take only {0}.
    /// </summary>
    [DrabeTiaValidationMessage("Heartbeat interval must be between {0} and {1} seconds.")]
    SVC_001,
    [DrabeTiaValidationMessage("Unknown market data type.")]
    SVC_002,
    [DrabeTiaValidationMessage("Unknown layout style.")]
    SVC_003,
    [DrabeTiaValidationMessage("Maximum cache size must be between {0} and {1} MB.")]
    SVC_004,
    [DrabeTiaValidationMessage("Unknown time zone.")]
    SVC_005,
    [DrabeTiaValidationMessage("Unknown chart live update mode.")]
    SVC_006,
    [DrabeTiaValidationMessage("Chart redraw interval must be between {0} and {1} ms.")]
    SVC_007,
    /// <summary>
    /// SVC_008 to SVC_011 cover importing a layout file: one that isn't a layout file at all, one
    /// over the size limit in MB, one whose layout version is too new, or one with damaged
    /// contents.
    /// </summary>
    [DrabeTiaValidationMessage("This file is not a Limitless Workstation layout file.")]
    SVC_008,
    [DrabeTiaValidationMessage("The file is larger than {0} MB.")]
    SVC_009,

    /// <summary>
    /// Worked example: a file declaring layout version 5, read by a copy that handles up to 4, gets
    /// this code with 5 in {0} and 4 in {1}.
    /// </summary>
    [DrabeTiaValidationMessage("This layout was exported by a newer version of Limitless Workstation (layout version {0}; this version reads up to {1}). Update the app to import it.")]
    SVC_010,
    [DrabeTiaValidationMessage("The layout file is damaged or incomplete.")]
    SVC_011,
    [DrabeTiaValidationMessage("Footprint imbalance must be between {0} and {1} %.")]
    SVC_012,
    /// <summary>
    /// Per the text, a retention of 0 keeps every item, so 0 is a setting of its own and not the
    /// shortest possible retention.
    /// </summary>
    [DrabeTiaValidationMessage("News archive retention must be between {0} and {1} days (0 keeps everything).")]
    SVC_013,
    [DrabeTiaValidationMessage("News alert keywords can be at most {0} characters.")]
    SVC_014,
    [DrabeTiaValidationMessage("UI scale must be between {0} and {1} %.")]
    SVC_015,
    /// <summary>
    /// The same check as SVC_006 but on one ticker's own setting, with the ticker named in {0}; its
    /// alias is TickerInvalidChartLiveUpdateMode.
    /// </summary>
    [DrabeTiaValidationMessage("Unknown chart live update mode for {0}.")]
    SVC_016,

    /// <summary>
    /// The text requires a contract the broker has already resolved, carrying its contract id,
    /// before a ticker setting is accepted.
    /// </summary>
    [DrabeTiaValidationMessage("A ticker setting needs a contract IB has resolved (with a conId).")]
    SVC_017,
    /// <summary>
    /// Duplicate check: {0} names the contract that has more than one ticker setting.
    /// </summary>
    [DrabeTiaValidationMessage("{0} has more than one ticker setting.")]
    SVC_018,
    [DrabeTiaValidationMessage("An economic event needs its country and name to be shown on charts.")]
    SVC_019,
    [DrabeTiaValidationMessage("An economic event's country and name can be at most {0} characters each.")]
    SVC_020,
    [DrabeTiaValidationMessage("The release price-move ticker must look like a symbol, e.g. SPY or US500.")]
    SVC_021,
    [DrabeTiaValidationMessage("The default order type must be market or limit.")]
    SVC_022,
    /// <summary>
    /// Empty is accepted alongside 0 to {0}, so the default size has an unset state distinct from
    /// every number.
    /// </summary>
    [DrabeTiaValidationMessage("The default size must be empty or between 0 and {0}.")]
    SVC_023,
    [DrabeTiaValidationMessage("Unknown default time in force.")]
    SVC_024,

    /// <summary>
    /// "Above 0" excludes a zero step and "at most" includes the limit: with 10 in {0}, 0 fails,
    /// 0.5 and 10 pass, and 10.1 fails.
    /// </summary>
    [DrabeTiaValidationMessage("Percent steps must be above 0 and at most {0} %.")]
    SVC_025,
    [DrabeTiaValidationMessage("Price steps must be above 0 and at most {0}.")]
    SVC_026,
    [DrabeTiaValidationMessage("Unknown default side.")]
    SVC_027,
    [DrabeTiaValidationMessage("Unknown calendar source.")]
    SVC_028,
    [DrabeTiaValidationMessage("Unknown earnings data source.")]
    SVC_029,

    // Names callers use for the codes above.
    [DrabeTiaValidationMessage("UI scale must be between {0} and {1} %.")]
    UiScaleOutOfRange = SVC_015,
    /// <summary>
    /// Every numbered code has exactly one alias in this block, in no set order. With two names on
    /// each value, Enum.ToString may return either, and each alias repeats its code's text, so a
    /// text edit goes in both places.
    /// </summary>
    [DrabeTiaValidationMessage("Unknown earnings data source.")]
    InvalidEarningsSource = SVC_029,
    [DrabeTiaValidationMessage("Unknown calendar source.")]
    InvalidCalendarSource = SVC_028,
    [DrabeTiaValidationMessage("The file is larger than {0} MB.")]
    LayoutFileTooLarge = SVC_009,
    [DrabeTiaValidationMessage("The layout file is damaged or incomplete.")]
    InvalidLayoutFile = SVC_011,
    [DrabeTiaValidationMessage("This file is not a Limitless Workstation layout file.")]
    LayoutFileWrongFormat = SVC_008,
    [DrabeTiaValidationMessage("This layout was exported by a newer version of Limitless Workstation (layout version {0}; this version reads up to {1}). Update the app to import it.")]
    LayoutFileUnsupportedVersion = SVC_010,
    [DrabeTiaValidationMessage("An economic event needs its country and name to be shown on charts.")]
    ChartEventMissingNameOrCountry = SVC_019,
    [DrabeTiaValidationMessage("An economic event's country and name can be at most {0} characters each.")]
    ChartEventNameOrCountryTooLong = SVC_020,
    [DrabeTiaValidationMessage("Heartbeat interval must be between {0} and {1} seconds.")]
    HeartbeatSecondsOutOfRange = SVC_001,
    [DrabeTiaValidationMessage("Unknown market data type.")]
    InvalidMarketDataType = SVC_002,
    [DrabeTiaValidationMessage("Unknown layout style.")]
    InvalidLayoutStyle = SVC_003,
    [DrabeTiaValidationMessage("Maximum cache size must be between {0} and {1} MB.")]
    CacheMaxSizeMbOutOfRange = SVC_004,
    [DrabeTiaValidationMessage("Unknown chart live update mode.")]
    InvalidChartLiveUpdateMode = SVC_006,
    [DrabeTiaValidationMessage("Chart redraw interval must be between {0} and {1} ms.")]
    ChartRedrawIntervalMsOutOfRange = SVC_007,
    [DrabeTiaValidationMessage("Footprint imbalance must be between {0} and {1} %.")]
    ChartFootprintImbalancePercentOutOfRange = SVC_012,
    [DrabeTiaValidationMessage("A ticker setting needs a contract IB has resolved (with a conId).")]
    TickerNotResolved = SVC_017,
    [DrabeTiaValidationMessage("Unknown chart live update mode for {0}.")]
    TickerInvalidChartLiveUpdateMode = SVC_016,
    [DrabeTiaValidationMessage("{0} has more than one ticker setting.")]
    PortfolioHasDuplicate = SVC_018,
    [DrabeTiaValidationMessage("News archive retention must be between {0} and {1} days (0 keeps everything).")]
    NewsRetentionDaysOutOfRange = SVC_013,
    [DrabeTiaValidationMessage("News alert keywords can be at most {0} characters.")]
    NewsAlertKeywordsTooLong = SVC_014,
    [DrabeTiaValidationMessage("The release price-move ticker must look like a symbol, e.g. SPY or US500.")]
    ReleaseStatsTickerInvalid = SVC_021,
    [DrabeTiaValidationMessage("Unknown time zone.")]
    InvalidDisplayTimeZoneId = SVC_005,
    [DrabeTiaValidationMessage("Unknown default side.")]
    DefaultSideInvalid = SVC_027,
    [DrabeTiaValidationMessage("The default order type must be market or limit.")]
    DefaultOrderTypeInvalid = SVC_022,
    [DrabeTiaValidationMessage("The default size must be empty or between 0 and {0}.")]
    DefaultQuantityInvalid = SVC_023,
    [DrabeTiaValidationMessage("Unknown default time in force.")]
    DefaultTimeInForceInvalid = SVC_024,
    [DrabeTiaValidationMessage("Percent steps must be above 0 and at most {0} %.")]
    PercentStepOutOfRange = SVC_025,
    [DrabeTiaValidationMessage("Price steps must be above 0 and at most {0}.")]
    PointStepOutOfRange = SVC_026,
}
