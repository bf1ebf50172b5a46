using System.Globalization;
using CommunityToolkit.Mvvm.ComponentModel;
using CYRINO.Contracts.Dtos.Calendar;
using CYRINO.Contracts.Helpers;

namespace CYRINO.App.Widgets.Calendar;

/// <summary>One report row in the earnings history table.</summary>
public sealed class EarningsHistoryRowViewModel : ObservableObject
{
    /// <summary>
    /// Initializes a new instance of the <see cref="EarningsHistoryRowViewModel"/> class.
    /// </summary>
    /// <param name="row">The report row.</param>
    /// <param name="today">The trading day used to tell an upcoming report from one missing its actual EPS.</param>
    /// <param name="isMeasured">Whether the series' fetch finished, so an absent return means a failure.</param>
    public EarningsHistoryRowViewModel(EarningsHistoryRowDto row, DateOnly today, bool isMeasured)
    {
        // Kept whole so the up and down flags below can read the raw percentages on demand.
        Row = row;
        // Set before the format calls below, since FormatMove and FormatValue read it.
        IsMeasured = isMeasured;

        var report = row.Report;
        DateText = report.Date.FormatDay();
        SessionText = report.Time.FormatSession();
        // With a reported time the tip shows the session label and the clock time in New York,
        // e.g. "…, 16:05 New York".
        SessionToolTip = report.ReportedAt is { } reportedAt
            ? $"{report.Time.FormatTime(string.Empty)}, {reportedAt.ToString("HH:mm", CultureInfo.InvariantCulture)} New York"
            : "Yahoo gives no time: taken to move the stock on its day, like a report before the open";

        // A past report with no actual EPS is not upcoming; it stays a row whose actual cell
        // formats the null value.
        IsUpcoming = report.EpsActual is null && report.Date >= today;

        EstimateText = report.EpsEstimate.FormatEps();
        ActualText = report.EpsActual.FormatEps();
        SurpriseText = report.EpsSurprisePercent.FormatSurprise();
        // A null surprise makes both comparisons false, so a row with no surprise is neither beat
        // nor miss.
        IsBeat = report.EpsSurprisePercent > 0;
        IsMiss = report.EpsSurprisePercent < 0;

        // The price columns share one rule: blank before the series is measured, a formatted value
        // or dash once it is.
        PriorDayText = FormatMove(row.PriorDayChangePercent);
        GapText = FormatMove(row.GapPercent);
        ReactionText = FormatMove(row.ReactionChangePercent);
        WeekText = FormatMove(row.WeekChangePercent);
        // Blank only while nothing was fetched; once the fetch finished, a missing close shows as
        // a dash instead.
        PriceText = FormatValue(row.PreReportClose, EarningsHistoryHelpers.FormatPrice);

        // Trailing EPS does not come from the price fetch, so unlike the price columns it never
        // turns blank.
        TrailingEpsText = row.TrailingEps.FormatEps();

        // A negative or zero EPS gives a ratio whose sign says nothing, so "neg." stands there instead.
        PriceEarningsText = row.TrailingEps is <= 0 && row.PreReportClose is not null
            ? "neg."
            : FormatValue(row.PriceEarnings, EarningsHistoryHelpers.FormatPriceEarnings);

        // Null when no reaction session is known, so the reaction cell shows no tool tip at all.
        ReactionToolTip = row.ReactionDate is { } reactionDate
            ? $"Reaction session {reactionDate.FormatDay()}, against the close before the report"
            : null;
    }

    /// <summary>Gets the report row this view displays.</summary>
    public EarningsHistoryRowDto Row { get; }

    /// <summary>Gets a value indicating whether the series' fetch has finished.</summary>
    public bool IsMeasured { get; }

    /// <summary>Gets a value indicating whether the report is upcoming: dated today or later, with no actual EPS.</summary>
    public bool IsUpcoming { get; }

    /// <summary>
    /// The display strings are computed once here and never change, so no change notification is
    /// raised for them.
    /// </summary>
    public string DateText { get; }

    public string SessionText { get; }

    public string? SessionToolTip { get; }

    public string EstimateText { get; }

    public string ActualText { get; }

    public string SurpriseText { get; }

    /// <summary>Gets a value indicating whether the report beat its estimate.</summary>
    public bool IsBeat { get; }

    /// <summary>Gets a value indicating whether the report missed its estimate.</summary>
    public bool IsMiss { get; }

    public string PriorDayText { get; }

    /// <summary>Gets a value indicating whether the day before the report closed higher.</summary>
    public bool IsPriorDayUp => Row.PriorDayChangePercent.GetSign() > 0;

    /// <summary>Gets a value indicating whether the day before the report closed lower.</summary>
    public bool IsPriorDayDown => Row.PriorDayChangePercent.GetSign() < 0;

    public string GapText { get; }

    /// <summary>Gets a value indicating whether the reaction day opened above the prior close.</summary>
    public bool IsGapUp => Row.GapPercent.GetSign() > 0;

    /// <summary>Gets a value indicating whether the reaction day opened below the prior close.</summary>
    public bool IsGapDown => Row.GapPercent.GetSign() < 0;

    public string ReactionText { get; }

    /// <summary>Gets a value indicating whether the reaction day closed higher.</summary>
    public bool IsReactionUp => Row.ReactionChangePercent.GetSign() > 0;

    /// <summary>Gets a value indicating whether the reaction day closed lower.</summary>
    public bool IsReactionDown => Row.ReactionChangePercent.GetSign() < 0;

    public string? ReactionToolTip { get; }

    public string WeekText { get; }

    /// <summary>Gets a value indicating whether the week from the report rose.</summary>
    public bool IsWeekUp => Row.WeekChangePercent.GetSign() > 0;

    /// <summary>Gets a value indicating whether the week from the report fell.</summary>
    public bool IsWeekDown => Row.WeekChangePercent.GetSign() < 0;

    public string PriceText { get; }

    public string TrailingEpsText { get; }

    public string PriceEarningsText { get; }

    /// <summary>Formats a session return, blank for a report with no price action at all.</summary>
    /// <param name="percent">The return in percent, or <see langword="null"/>.</param>
    /// <returns>The signed percentage, an em dash, or an empty string.</returns>
    private string FormatMove(double? percent) => percent is not null || IsMeasured
        ? percent.FormatChange()
        : string.Empty;

    /// <summary>Formats a price or ratio, blank for a report with no price action at all.</summary>
    /// <param name="value">The value, or <see langword="null"/>.</param>
    /// <param name="format">The formatter for a number.</param>
    /// <returns>The formatted value, an em dash, or an empty string.</returns>
    private string FormatValue(double? value, Func<double?, string> format) => value is not null || IsMeasured
        ? format(value)
        : string.Empty;
}
