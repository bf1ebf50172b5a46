using CYRINO.Contracts.Dtos.Calendar;
using CYRINO.Contracts.Helpers;

namespace CYRINO.App.Widgets.Calendar;

/// <summary>
/// One cell of the averages line: its figure, its note, its sign.
/// Record · it crosses the view-model boundary and is compared when the line rebuilds.
/// </summary>
public sealed record EconomicHistoryAverageCell(string Text, string? ToolTip = null, bool IsUp = false, bool IsDown = false);

/// <summary>
/// The six averaged cells of one profile side, each change arrowed with that side.
/// </summary>
public sealed class EconomicHistoryAverageLine
{
    public EconomicHistoryAverageLine(PriceMoveSideAveragesDto side, bool isUp)
    {
        // Every change cell takes the side's direction, so a whole line is arrowed one way and
        // never by the sign of its own average.
        PriorDay = Change(side.PriorDay, isUp);
        Day = Change(side.Day, isUp);
        Change15 = Change(side.Change15, isUp);
        // The window label only feeds the note text · the two ranges differ in nothing else.
        Range15 = Range(side.Range15, "15m", isUp);
        Change30 = Change(side.Change30, isUp);
        Range30 = Range(side.Range30, "30m", isUp);
    }

    public EconomicHistoryAverageCell PriorDay { get; }

    public EconomicHistoryAverageCell Day { get; }

    public EconomicHistoryAverageCell Change15 { get; }

    public EconomicHistoryAverageCell Range15 { get; }

    public EconomicHistoryAverageCell Change30 { get; }

    public EconomicHistoryAverageCell Range30 { get; }

    /// <summary>
    /// Arrowed with the side only where there is a count to average.
    /// </summary>
    private static EconomicHistoryAverageCell Change(PriceMoveAverageDto average, bool isUp) => new(
        CalendarStatsHelpers.FormatAverage(average, true),
        CalendarStatsHelpers.FormatChangeAverageNote(average, isUp),
        isUp && average.Count > 0,
        !isUp && average.Count > 0);

    /// <summary>A range has no side · unsigned, in the cells' own neutral style.</summary>
    private static EconomicHistoryAverageCell Range(PriceMoveAverageDto average, string window, bool isUp)
        => new(
            CalendarStatsHelpers.FormatAverage(average, false),
            CalendarStatsHelpers.FormatRangeAverageNote(average, window, isUp),
            false,
            false);
}
