namespace CYRINO.Contracts.Dtos.Performance;

/// <summary>
/// One day's worth of performance analysis: the round-trips of
/// <see cref="Day"/> plus aggregate stats.
/// Open positions are included with <see cref="RoundTripDto.IsClosed"/>
/// false so the widget can show what's still on the book.
/// </summary>
public class DayPerformanceDto
{
    /// <summary>
    /// The trading day these trades belong to.
    /// </summary>
    public DateOnly Day { get; set; }
    /// <summary>
    /// Includes still-open trades; OpenTrades counts those.
    /// </summary>
    public IReadOnlyList<RoundTripDto> Trades { get; set; } = [];
    /// <summary>
    /// Aggregate statistics for the day.
    /// </summary>
    public TradeStatsDto Stats { get; set; } = new();

    /// <summary>Total fills observed during the day.</summary>
    public int FillCount { get; set; }

    /// <summary>Number of <see cref="Trades"/> that are still open.</summary>
    public int OpenTrades { get; set; }
}
