/*
 * Init-only record of bar-style sizing settings, where record equality makes two instances equal
 * when every value matches.
 */
using CYRINO.Contracts.Enums;

namespace CYRINO.Contracts.Dtos.Charts;

public sealed record ChartBarStyleSettingsDto
{
    /// <summary>
    /// The defaults select ATR-based sizing over 14 bars.
    /// </summary>
    public ChartBoxSizeMode BoxSizeMode { get; init; } = ChartBoxSizeMode.Atr;
    public int AtrLength { get; init; } = 14;
    public double BoxSize { get; init; } = 1.0;
    public double BoxPercent { get; init; } = 1.0;
    public int Reversal { get; init; } = 3;
    public int LineBreakCount { get; init; } = 3;
}
