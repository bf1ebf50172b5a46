using CYRINO.Contracts.Dtos.Charts;

namespace CYRINO.Contracts.Constants;

public static class FearGreedConstants
{
    /// <summary>Every symbol the broker-computed components read (see FearGreedHelpers.GetSymbols).</summary>
    public static readonly IReadOnlyList<string> Symbols = ["SPY", "VIX", "RSP", "TLT", "HYG", "LQD"];

    /// <summary>Enough daily bars for a 125-day average and a 252-day percentile rank.</summary>
    public static readonly HistoryDurationDto HistoryDuration = HistoryDurationDto.Years(2);

    public static readonly TimeSpan RecomputeInterval = TimeSpan.FromMinutes(1);
    public static readonly TimeSpan CnnRefreshInterval = TimeSpan.FromMinutes(15);
    public static readonly TimeSpan HistoryRefreshInterval = TimeSpan.FromHours(1);
}
