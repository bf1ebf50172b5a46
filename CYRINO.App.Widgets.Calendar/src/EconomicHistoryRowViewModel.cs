using System;
using System.Collections.Generic;
using System.Globalization;
using CommunityToolkit.Mvvm.ComponentModel;
using CYRINO.Contracts.Dtos.Calendar;
using CYRINO.Contracts.Dtos.Charts;
using CYRINO.Contracts.Helpers;

namespace CYRINO.App.Widgets.Calendar;

public sealed partial class EconomicHistoryRowViewModel : ObservableObject
{
    private readonly Func<DateTimeOffset, string> _formatTime;

    /// <summary>
    /// Every published figure and the time are fixed at construction · only Stats and StatsNote
    /// change afterwards, so only they raise change notices.
    /// </summary>
    public EconomicHistoryRowViewModel(EconomicReleaseDto release, TimeZoneInfo zone)
    {
        Release = release;
        // The formatter is kept so MomentText can render a Stats.Moment that arrives later in the
        // same zone as the row's own time, always as 24-hour HH:mm whatever the culture.
        _formatTime = x => TimeZoneInfo.ConvertTime(x, zone)
            .ToString("HH:mm", CultureInfo.InvariantCulture);

        // The shown day comes from the helper together with the time, so a release near midnight
        // lands on its local day in this zone rather than on its UTC day.
        var (day, timeText) = EconomicReleaseTimeHelpers.GetShownTime(release, zone);
        DateText = EconomicHistoryHelpers.FormatDay(day);
        TimeText = timeText;
        IsTimeUncertain = EconomicReleaseTimeHelpers.IsUncertain(release);
        ActualText = EconomicHistoryHelpers.FormatFigure(release.Actual);
        ConsensusText = EconomicHistoryHelpers.FormatFigure(release.Consensus);
        PreviousText = EconomicHistoryHelpers.FormatFigure(release.Previous);
    }

    public EconomicReleaseDto Release { get; }

    public string DateText { get; }

    public string TimeText { get; }

    /// <summary>
    /// The shown time may be an hour off · TimeToolTip says why.
    /// </summary>
    public bool IsTimeUncertain { get; }

    /// <summary>Hover words over an uncertain time · null over a settled one.</summary>
    public string? TimeToolTip => IsTimeUncertain
        ? "This day was fetched from Nasdaq just after a US clock change, when it may answer with an older copy: the time can be an hour off. History asks for it again in a couple of days."
        : null;

    public string ActualText { get; }

    public string ConsensusText { get; }

    public string PreviousText { get; }

    /// <summary>
    /// null while this symbol's stats are unknown.
    /// </summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(PriorDayText))]
    [NotifyPropertyChangedFor(nameof(IsPriorDayUp))]
    [NotifyPropertyChangedFor(nameof(IsPriorDayDown))]
    [NotifyPropertyChangedFor(nameof(DayText))]
    [NotifyPropertyChangedFor(nameof(IsDayUp))]
    [NotifyPropertyChangedFor(nameof(IsDayDown))]
    [NotifyPropertyChangedFor(nameof(Change15Text))]
    [NotifyPropertyChangedFor(nameof(IsChange15Up))]
    [NotifyPropertyChangedFor(nameof(IsChange15Down))]
    [NotifyPropertyChangedFor(nameof(Range15Text))]
    [NotifyPropertyChangedFor(nameof(Change30Text))]
    [NotifyPropertyChangedFor(nameof(IsChange30Up))]
    [NotifyPropertyChangedFor(nameof(IsChange30Down))]
    [NotifyPropertyChangedFor(nameof(Range30Text))]
    [NotifyPropertyChangedFor(nameof(StatsTitle))]
    [NotifyPropertyChangedFor(nameof(MomentText))]
    [NotifyPropertyChangedFor(nameof(HasPath))]
    [NotifyPropertyChangedFor(nameof(Path))]
    [NotifyPropertyChangedFor(nameof(Moment))]
    [NotifyPropertyChangedFor(nameof(ReferencePrice))]
    public partial CalendarEventStatsDto? Stats { get; set; }

    /// <summary>
    /// Why these cells are empty.
    /// </summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(HasStatsNote))]
    public partial string? StatsNote { get; set; }

    public bool HasStatsNote => StatsNote is not null;

    /// <summary>
    /// A null change on stats that are not final stays blank, meaning still unfilled · once final,
    /// the helper is asked to format the null too, so a missing figure shows as settled.
    /// </summary>
    public string PriorDayText => FormatStat(Stats?.PriorDayChangePercent, CalendarStatsHelpers.FormatChange);

    /// <summary>
    /// The up and down marks are both false on null or zero, so a flat or unknown move carries no
    /// arrow.
    /// </summary>
    public bool IsPriorDayUp => CalendarStatsHelpers.GetSign(Stats?.PriorDayChangePercent) is > 0;

    public bool IsPriorDayDown => CalendarStatsHelpers.GetSign(Stats?.PriorDayChangePercent) is < 0;

    public string DayText => FormatStat(Stats?.DayChangePercent, CalendarStatsHelpers.FormatChange);

    public bool IsDayUp => CalendarStatsHelpers.GetSign(Stats?.DayChangePercent) is > 0;

    public bool IsDayDown => CalendarStatsHelpers.GetSign(Stats?.DayChangePercent) is < 0;

    /// <summary>
    /// The 15m and 30m cells go through FormatMove, not FormatStat, because only they depend on a
    /// move path that outside hours never has.
    /// </summary>
    public string Change15Text => FormatMove(Stats?.Change15Percent, CalendarStatsHelpers.FormatChange);

    public bool IsChange15Up => CalendarStatsHelpers.GetSign(Stats?.Change15Percent) is > 0;

    public bool IsChange15Down => CalendarStatsHelpers.GetSign(Stats?.Change15Percent) is < 0;

    public string Range15Text => FormatMove(Stats?.Range15Percent, CalendarStatsHelpers.FormatRange);

    public string Change30Text => FormatMove(Stats?.Change30Percent, CalendarStatsHelpers.FormatChange);

    public bool IsChange30Up => CalendarStatsHelpers.GetSign(Stats?.Change30Percent) is > 0;

    public bool IsChange30Down => CalendarStatsHelpers.GetSign(Stats?.Change30Percent) is < 0;

    public string Range30Text => FormatMove(Stats?.Range30Percent, CalendarStatsHelpers.FormatRange);

    /// <summary>A number that has nothing to say says nothing · an unfilled stat and a flat one differ.</summary>
    private string FormatStat(double? value, Func<double?, string> format)
        => Stats is not null && (value is not null || Stats.IsFinal) ? format(value) : string.Empty;

    /// <summary>
    /// Outside trading hours there is no move path · its four move cells never fill, so they
    /// say so with a dash instead of staying blank.
    /// </summary>
    private string FormatMove(double? value, Func<double?, string> format)
        => Stats?.IsOutsideHours is true ? "—" : FormatStat(value, format);

    public string StatsTitle => Stats is not null
        ? $"Price moves · {Stats.Symbol}"
        : string.Empty;

    /// <summary>
    /// When the 15m / 30m windows measure from · or why there is nothing to measure.
    /// </summary>
    public string MomentText
    {
        get
        {
            // The stats row says what it measured and why the moves are blank.
            if (Stats?.IsOutsideHours is true)
            {
                return ReleaseStatsHelpers.FormatOutsideHoursHistoryNote(Stats.Symbol);
            }

            // Three outcomes · a moment gives the window start, stats with no moment mean only day
            // changes exist, and no stats yet gives an empty line.
            return Stats?.Moment is { } moment
                ? "15m / 30m from " + _formatTime(moment)
                : Stats is not null ? "No time of day: only the day changes" : string.Empty;
        }
    }

    /// <summary>The bars the stats were measured from · empty before the bars have arrived.</summary>
    public IReadOnlyList<BarDto> Path => Stats?.Path ?? [];

    /// <summary>
    /// Follows Path, which falls back to an empty list, so this is false both before stats arrive
    /// and when they carry no bars.
    /// </summary>
    public bool HasPath => Path.Count > 0;

    /// <summary>The timestamp the numbers measure from.</summary>
    public DateTimeOffset? Moment => Stats?.Moment;

    /// <summary>The price the moves are measured against.</summary>
    public double? ReferencePrice => Stats?.ReferencePrice;
}
