/*
 * Groups the chart bar styles for the menu and turns plain bars into the selected style. Build
 * raises the given box size with LimitBoxSize for the styles that use one, then hands the bars to
 * the helper for that style, returning them unchanged for the other styles. GetBoxSize and
 * RoundBoxSize derive a box size from the settings and the bars, and Normalize clamps stored
 * settings into range. NextTime, SplitVolume and KeepLatest deal with distinct timestamps, shared
 * volume and the 20000-bar cap.
 */
using CYRINO.Contracts.Dtos.Charts;
using CYRINO.Contracts.Enums;

namespace CYRINO.Contracts.Helpers;

public static class ChartBarStyleHelpers
{
    public const double GridEpsilon = 1e-9;

    // The dropdown reads as five compact rows instead of one long list.
    public static IReadOnlyList<IReadOnlyList<ChartBarStyle>> MenuGroups { get; } = [
        [ChartBarStyle.Candles, ChartBarStyle.HollowCandles, ChartBarStyle.HeikinAshi, ChartBarStyle.VolumeCandles],
        [ChartBarStyle.OhlcBars, ChartBarStyle.HlcBars, ChartBarStyle.HighLow, ChartBarStyle.Columns],
        [ChartBarStyle.Line, ChartBarStyle.LineWithMarkers, ChartBarStyle.StepLine, ChartBarStyle.Area, ChartBarStyle.Baseline],
        [ChartBarStyle.Renko, ChartBarStyle.LineBreak, ChartBarStyle.Kagi, ChartBarStyle.PointAndFigure, ChartBarStyle.RangeBars],
        [ChartBarStyle.Footprint, ChartBarStyle.VolumeProfile],
    ];

    public static bool IsPriceBased(this ChartBarStyle style)
        => style is ChartBarStyle.Renko or ChartBarStyle.LineBreak or ChartBarStyle.Kagi or ChartBarStyle.PointAndFigure or ChartBarStyle.RangeBars;

    public static bool IsTransformed(this ChartBarStyle style)
        => style == ChartBarStyle.HeikinAshi || IsPriceBased(style);

    // Line Break keeps a count instead of a price brick.
    public static bool UsesBoxSize(this ChartBarStyle style)
        => IsPriceBased(style) && style != ChartBarStyle.LineBreak;

    public static IReadOnlyList<BarDto> Build(IReadOnlyList<BarDto> bars, ChartBarStyle style, ChartBarStyleSettingsDto settings, double boxSize)
    {
        // Heikin Ashi and Line Break ignore boxSize, so only the box styles are limited.
        if (UsesBoxSize(style))
            boxSize = LimitBoxSize(bars, boxSize);
        return style switch
        {
            ChartBarStyle.HeikinAshi => HeikinAshiHelpers.Build(bars),
            ChartBarStyle.Renko => RenkoHelpers.Build(bars, boxSize),
            ChartBarStyle.LineBreak => LineBreakHelpers.Build(bars, settings.LineBreakCount),
            ChartBarStyle.Kagi => KagiHelpers.Build(bars, boxSize),
            ChartBarStyle.PointAndFigure => PointAndFigureHelpers.Build(bars, boxSize, settings.Reversal),
            ChartBarStyle.RangeBars => RangeBarHelpers.Build(bars, boxSize),
            _ => bars
        };
    }

    public static double GetBoxSize(IReadOnlyList<BarDto> bars, ChartBarStyleSettingsDto settings)
    {
        if (bars.Count == 0)
            return 0;
        // Any mode other than Fixed or Percent falls through to the ATR branch; Percent 2 on a
        // last close of 250 gives 5.
        var box = settings.BoxSizeMode switch
        {
            ChartBoxSizeMode.Fixed => settings.BoxSize,
            ChartBoxSizeMode.Percent => RoundBoxSize(Math.Abs(bars[^1].Close) * settings.BoxPercent / 100),
            _ => RoundBoxSize(GetAverageTrueRange(bars, settings.AtrLength))
        };
        // A zero, negative or non-finite result falls back to 1% of the last close, and to 1 when
        // even that is unusable, such as with a last close of 0.
        if (box <= 0 || !double.IsFinite(box))
            box = RoundBoxSize(Math.Abs(bars[^1].Close) * 1.0 / 100);
        return box > 0 && double.IsFinite(box) ? box : 1;
    }

    // A chart forms at most 20000 candles, so neither a box nor a ticking ATR may make one more.
    public static double LimitBoxSize(IReadOnlyList<BarDto> bars, double box)
        => Math.Max(box, GetPathLength(bars) / 20000);

    public static double GetAverageTrueRange(IReadOnlyList<BarDto> bars, int length)
    {
        if (bars.Count == 0)
            return 0;
        // length is clamped to the bar count, and the first bar of the series has no earlier
        // close, so it counts only its high-low range.
        length = Math.Clamp(length, 1, bars.Count);
        var sum = 0.0;
        for (var i = bars.Count - length; i < bars.Count; i++)
        {
            var bar = bars[i];
            var range = bar.High - bar.Low;
            if (i > 0)
            {
                var close = bars[i - 1].Close;
                range = Math.Max(range, Math.Max(Math.Abs(bar.High - close), Math.Abs(bar.Low - close)));
            }
            sum += range;
        }
        return sum / length;
    }

    public static double GetPathLength(IReadOnlyList<BarDto> bars)
    {
        var path = 0.0;
        for (var i = 0; i < bars.Count; i++)
        {
            var bar = bars[i];
            if (i > 0)
                path += Math.Abs(bar.Open - bars[i - 1].Close);
            // Each bar adds its range twice, for a move up and back down, plus any gap from the
            // previous close; a non-finite sum gives 0, so LimitBoxSize then sets no floor.
            path += 2 * (bar.High - bar.Low);
        }
        return double.IsFinite(path) ? path : 0;
    }

    public static double RoundBoxSize(double value)
    {
        if (value <= 0 || !double.IsFinite(value))
            return 0;
        // Keeps two significant digits: 1234.5 has a step of 100 and becomes 1200, while 5 has a
        // step of 0.1 and stays 5.
        var step = Math.Pow(10, Math.Floor(Math.Log10(value)) - 1);
        return Math.Round(value / step) * step;
    }

    public static ChartBarStyleSettingsDto Normalize(ChartBarStyleSettingsDto settings)
    {
        // with returns a changed copy; an undefined BoxSizeMode becomes Atr, and non-finite sizes
        // take the fallback of 1 instead of a bound.
        return settings with
        {
            BoxSizeMode = Enum.IsDefined(settings.BoxSizeMode) ? settings.BoxSizeMode : ChartBoxSizeMode.Atr,
            AtrLength = Math.Clamp(settings.AtrLength, 1, 500),
            BoxSize = ClampFinite(settings.BoxSize, 1e-6, 1e6, 1),
            BoxPercent = ClampFinite(settings.BoxPercent, 0.01, 50, 1),
            Reversal = Math.Clamp(settings.Reversal, 1, 20),
            LineBreakCount = Math.Clamp(settings.LineBreakCount, 1, 20),
        };
    }

    private static double ClampFinite(double value, double min, double max, double fallback)
        => double.IsFinite(value) ? Math.Clamp(value, min, max) : fallback;

    // A transformed candle shares its source timestamp, so equal seconds get distinct opens.
    public static DateTimeOffset NextTime(DateTimeOffset time, ref DateTimeOffset? last)
    {
        // Each result is stored in last, so a repeated or earlier time lands one tick past the
        // previous result, giving two bars at the same time opens one tick apart.
        var next = last is not null && time <= last ? last.Value.AddTicks(1) : time;
        last = next;
        return next;
    }

    public static decimal SplitVolume(decimal volume, int parts, int index)
    {
        if (parts <= 1)
            return volume;
        // The share is cut to four decimals and the last part takes the remainder, so the parts
        // add up to volume: 10 in 3 parts gives 3.3333, 3.3333 and 3.3334.
        var share = decimal.Round(volume / parts, 4, MidpointRounding.ToZero);
        return index == parts - 1 ? volume - share * (parts - 1) : share;
    }

    public static IReadOnlyList<BarDto> KeepLatest(List<BarDto> series)
        => series.Count > 20_000 ? series.GetRange(series.Count - 20_000, 20_000) : series;
}
