/*
 * Turns one calendar event into the strings and flags a list row binds to, then layers on two
 * later inputs: the fetched earnings result, and the release-move averages with their ticker.
 * Setting either raises change notices for the derived properties named on its field, so the row
 * updates without being rebuilt. The event, time text and economic-event key are fixed at
 * construction. Wherever the event and the fetched result both carry a figure, the event's figure
 * wins.
 */
using System.Linq;
using CommunityToolkit.Mvvm.ComponentModel;
using CYRINO.Contracts.Dtos.Calendar;
using CYRINO.Contracts.Helpers;

namespace CYRINO.App.Widgets.Calendar;

/// <summary>
/// One row's view of a <see cref="CalendarEventDto"/>: formatting for the
/// template and drawing, but no analysis. Events and their results expire at
/// different times, so the row keeps the event and the reaction apart.
/// </summary>
public sealed partial class CalendarEventRowViewModel : CalendarItemViewModel
{
    /// SPY until the post asks the session which ticker is relevant.
    [ObservableProperty, NotifyPropertyChangedFor(nameof(OutsideHoursText),
                                                  nameof(MoveWarningText),
                                                  nameof(Move15ToolTip),
                                                  nameof(Move30ToolTip))]
    private string _moveTicker = "SPY";

    /// <summary>
    /// Used only for the result description in the tooltip; by default it writes invariant 24-hour
    /// time, so 9:05 PM becomes 21:05.
    /// </summary>
    private readonly Func<DateTimeOffset, string> _formatTime;

    /// <summary>
    /// Null until averages arrive; while null, the four cells are empty and both move tooltips and
    /// the warning text are null.
    /// </summary>
    [ObservableProperty, NotifyPropertyChangedFor(nameof(ShowsMoveAverages),
                                                  nameof(ShowsMoveWarning),
                                                  nameof(MoveWarningText),
                                                  nameof(Up15),
                                                  nameof(Down15),
                                                  nameof(Up30),
                                                  nameof(Down30),
                                                  nameof(Move15ToolTip),
                                                  nameof(Move30ToolTip))]
    private CalendarStatsAveragesDto? _moveAverages;

    /// <summary>
    /// On a row that names an economic event, this hides both the averages and the missing-averages
    /// warning.
    /// </summary>
    [ObservableProperty, NotifyPropertyChangedFor(nameof(ShowsOutsideHours),
                                                  nameof(ShowsMoveAverages),
                                                  nameof(ShowsMoveWarning))]
    private bool _isOutsideHours;

    /// The window is the main session, though a short session ran longer.
    [ObservableProperty, NotifyPropertyChangedFor(nameof(ShowsMoveWarning))]
    private bool _isExtendedHours;

    /// Whether the Drawer renders a chart-line toggle on this row. Only a row
    /// naming a catalogued print can carry one - one lone release has no
    /// history to draw.
    public bool HasChartToggle => EconomicEvent is not null;

    /// On every intraday chart, or persisted through one.
    [ObservableProperty, NotifyPropertyChangedFor(nameof(ChartToggleToolTip))]
    private bool _isOnChart;

    public string ChartToggleToolTip =>
        IsOnChart
        ? "On charts: every intraday chart draws a line when this releases. Click to hide it."
        : "Not on charts. Click to draw a line on every intraday chart when this releases.";

    /// Shows the asterisk and its tooltip next to the section heading.
    public bool ShowsOutsideHours => EconomicEvent is not null && IsOutsideHours;

    public string? OutsideHoursText => ReleaseStatsHelpers.FormatOutsideHoursNote(MoveTicker);

    public bool ShowsMoveAverages
    {
        get
        {
            // The outside-hours note replaces the averages; otherwise they show only when the
            // helper finds usable values.
            if (ShowsOutsideHours)
                return false;
            return MoveAverages is { } d && ReleaseStatsHelpers.HasCalendarAverages(d);
        }
    }

    public bool ShowsMoveWarning
    {
        get
        {
            // Extended hours suppress only the warning, so extended hours with averages that lack
            // data show neither averages nor warning.
            if (ShowsOutsideHours || IsExtendedHours)
                return false;
            return MoveAverages is { } d && !ReleaseStatsHelpers.HasCalendarAverages(d);
        }
    }

    public string? MoveWarningText =>
        MoveAverages is { } d ? ReleaseStatsHelpers.FormatMissingAveragesNote(d, MoveTicker) : null;

    /// <summary>
    /// Each cell reads one side, Up or Down, at one horizon, Change15 or Change30; a missing
    /// average yields an empty cell.
    /// </summary>
    public EconomicHistoryAverageCell Up15 => Cell(MoveAverages?.Up.Change15, isUp: true);

    public EconomicHistoryAverageCell Down15 => Cell(MoveAverages?.Down.Change15, isUp: false);

    public EconomicHistoryAverageCell Up30 => Cell(MoveAverages?.Up.Change30, isUp: true);

    public EconomicHistoryAverageCell Down30 => Cell(MoveAverages?.Down.Change30, isUp: false);

    public string? Move15ToolTip => MoveToolTip(isLong: false);

    public string? Move30ToolTip => MoveToolTip(isLong: true);

    /// <summary>
    /// Move30ToolTip passes isLong true and Move15ToolTip passes false; both are null until
    /// averages exist.
    /// </summary>
    private string? MoveToolTip(bool isLong) =>
        MoveAverages is { } d
        ? ReleaseStatsHelpers.FormatCalendarAverageNote(d, isLong, MoveTicker)
        : null;

    /// <summary>
    /// Arguments are stored as given: an empty timeText turns HasTime off, and isPast is not
    /// checked against passedAt.
    /// </summary>
    public CalendarEventRowViewModel
    (
        CalendarEventDto item,
        string timeText,
        DateTimeOffset passedAt,
        bool isPast,
        Func<DateTimeOffset, string>? formatTime = null
    )
    {
        // Event must be assigned first, because HasHistory, read below to build the economic-event
        // key, goes through it.
        Event = item;
        _formatTime = formatTime
            ?? (x => x.ToString("HH:mm", System.Globalization.CultureInfo.InvariantCulture));
        TimeText = timeText;
        PassedAt = passedAt;
        IsPast = isPast;
        // Only economic events get a flag code, looked up from TypeName; any other kind leaves it
        // null.
        FlagCode = item.Kind == Contracts.Enums.CalendarEventKind.Economic
            ? Contracts.Helpers.CountryFlagHelpers.GetCode(item.TypeName)
            : null;

        // The chart-line switch rides on a scheduled print, so only a row
        // naming one carries it. Nothing else is drawable.
        EconomicEvent = HasHistory && ReleaseStatsHelpers.HasClockTime(item)
            ? new EconomicEventKeyDto(item.TypeName, item.Company)
            : null;
    }

    /// <summary>
    /// Set once in the constructor, so HasChartToggle and the event half of ShowsOutsideHours never
    /// change for this row.
    /// </summary>
    public EconomicEventKeyDto? EconomicEvent { get; }

    /// <summary>
    /// A count of zero still shows the formatted text, but the cell is marked neither up nor down.
    /// </summary>
    private static EconomicHistoryAverageCell Cell(PriceMoveAverageDto? average, bool isUp) =>
        average is not null
        ? new EconomicHistoryAverageCell
            (
            CalendarStatsHelpers.FormatAverage(average, isChange: true),
            ToolTip: null,
            IsUp: isUp && average.Count > 0,
            IsDown: !isUp && average.Count > 0
            )
        : new EconomicHistoryAverageCell(string.Empty);

    public override bool IsSelectable => true;

    public CalendarEventDto Event { get; }

    /// <summary>
    /// Null until a result arrives; figures already on the event still take precedence over it.
    /// </summary>
    [ObservableProperty, NotifyPropertyChangedFor(nameof(ShowsFigures),
                                                  nameof(ShowsDetail),
                                                  nameof(ActualText),
                                                  nameof(SurpriseText),
                                                  nameof(IsBeat),
                                                  nameof(IsMiss),
                                                  nameof(FilingUrl),
                                                  nameof(ShowsFilingLink),
                                                  nameof(ToolTipText),
                                                  nameof(IsReported))]
    private EarningsResultDto? _result;

    public string MarketCapText => CYRINO.App.Helpers.FormatHelpers.MarketCap(Event.MarketCap);

    [ObservableProperty]
    public partial bool IsSelected { get; set; }

    /// <summary>
    /// The event's own actual wins, and the result is consulted only when the event has none.
    /// </summary>
    public decimal? EpsActual => Event.EpsActual ?? Result?.EpsActual;

    /// <summary>
    /// Uses the same source as EpsActual: with an event actual, the event's surprise is used as is;
    /// otherwise it is computed from the estimate and the result.
    /// </summary>
    public decimal? EpsSurprisePercent =>
        Event.EpsActual is { }
        ? Event.EpsSurprisePercent
        : EarningsResultHelpers.GetSurprisePercent(Event.EpsEstimate, Result);

    public bool IsReported => EpsActual is not null;

    public string? FilingUrl => Result?.FilingUrl;

    /// <summary>
    /// The link is offered only while no actual is known; once EPS arrives, the figures replace it.
    /// </summary>
    public bool ShowsFilingLink => !EpsActual.HasValue && FilingUrl is not null;

    public string TimeText { get; }

    public DateTimeOffset PassedAt { get; }

    [ObservableProperty] public partial bool IsPast { get; set; }

    [ObservableProperty] public partial bool IsActualFresh { get; set; }

    public string? FlagCode { get; }

    public bool HasFlag => FlagCode is not null;

    /// Earnings always have numbers; an event without any falls back to text.
    public bool ShowsFigures =>
        Event.Kind == Contracts.Enums.CalendarEventKind.Earnings &&
        (Event.EpsEstimate.HasValue || EpsActual is not null || Result is not null || Event.Detail.Length == 0);

    /// <summary>
    /// This is the exact complement of ShowsFigures. For example, an earnings event with no
    /// estimate, actual or result but with Detail text shows the detail; with empty Detail it shows
    /// figures anyway.
    /// </summary>
    public bool ShowsDetail => !ShowsFigures;

    /// <summary>
    /// A flag stands in for the type name. Earnings never show it, but economic events whose flag
    /// lookup returned null do.
    /// </summary>
    public bool ShowsTypeName => !HasFlag && Event.Kind != Contracts.Enums.CalendarEventKind.Earnings && Event.TypeName.Length > 0;

    public bool HasTime => TimeText.Length > 0;

    public bool HasHistory => Contracts.Helpers.CalendarHelpers.HasEconomicHistory(Event);

    public bool HasImpact => Event.Impact != Contracts.Enums.EconomicImpact.None;

    public bool IsHighImpact => Event.Impact == Contracts.Enums.EconomicImpact.High;

    public bool IsMediumImpact => Event.Impact == Contracts.Enums.EconomicImpact.Medium;

    public bool IsLowImpact => Event.Impact == Contracts.Enums.EconomicImpact.Low;

    public string ImpactText => Contracts.Helpers.CalendarHelpers.GetImpactName(Event.Impact);

    /// <summary>
    /// Defaults to on. Turning it off makes HasEarningsHistory false even for an earnings event
    /// with a symbol.
    /// </summary>
    public bool IsEarningsHistoryOn { get; set; } = true;

    public bool HasEarningsHistory =>
        IsEarningsHistoryOn
        && Event.Kind == Contracts.Enums.CalendarEventKind.Earnings
        && Event.Symbol.Length > 0;

    public bool HasDetail => Event.Detail.Length > 0;

    public string EstimateText => Contracts.Helpers.CalendarHelpers.FormatEps(Event.EpsEstimate);

    public string ActualText => EpsActual is { } a ? Contracts.Helpers.CalendarHelpers.FormatEps(a) : string.Empty;

    public string SurpriseText =>
        EpsActual is not null
        ? Contracts.Helpers.CalendarHelpers.FormatSurprise(EpsSurprisePercent)
        : string.Empty;

    /// <summary>
    /// A null surprise makes both comparisons false, so a reported row with no surprise is neither
    /// a beat nor a miss.
    /// </summary>
    public bool IsBeat => EpsActual is not null && EpsSurprisePercent > 0;

    public bool IsMiss => EpsActual is not null && EpsSurprisePercent < 0;

    public string ToolTipText
    {
        get
        {
            const string separator = " · ";
            // Result figures replace Detail only when the result has figures and the event has no
            // actual of its own.
            string[] parts =
            [
                Event.Company,
                Event.TypeName,
                ImpactText,
                Result is
                    { HasFigures: true } && Event.EpsActual is null
                    ? Contracts.Helpers.CalendarHelpers.FormatEarningsDetail(
                        Event.EpsEstimate,
                        EpsActual,
                        EpsSurprisePercent)
                    : Event.Detail,
                Event.MarketCap is null
                    ? string.Empty
                    : "market cap " + MarketCapText,
                "from " + Contracts.Helpers.CalendarHelpers.GetSourceName(Event.Source),
                EarningsResultHelpers.Describe(Result, _formatTime)
            ];
            // Empty parts are dropped before the join, so a missing field leaves no doubled
            // separator: the parts "A", "" and "B" give "A · B".
            return string.Join(separator, parts.Where(x => x.Length > 0));
        }
    }
}
