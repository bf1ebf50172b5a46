/*
 * Holds the fixed list of indicators shipped with LeverScript, each paired with the short script
 * id it is known by and a factory that builds it.
 */
using CYRINO.Indicators.Sdk;

namespace CYRINO.Indicators.Scripting.BuiltIns;

/// <summary>
/// The indicators LeverScript ships with, keyed by their script id.
/// </summary>
public static class BuiltInIndicators
{
    /// <summary>
    /// Each Create call constructs a new indicator object, so two callers never get the same
    /// instance.
    /// </summary>
    public static IReadOnlyList<(string Id, Func<Indicator> Create)> All { get; } =
    [
        ("sma", () => new SmaIndicator()),
        ("ema", () => new EmaIndicator()),
        ("vwap", () => new VwapIndicator()),
        ("bb", () => new BollingerBandsIndicator()),
        ("rsi", () => new RsiIndicator()),
        ("macd", () => new MacdIndicator()),
        ("atr", () => new AtrIndicator()),
        ("volume", () => new VolumeIndicator()),
        ("volume-ma", () => new VolumeMaIndicator()),
        ("rvol", () => new RelativeVolumeIndicator())
    ];
}
