using CYRINO.Indicators.Sdk;

namespace CYRINO.Indicators.Scripting.BuiltIns;

/// <summary>
/// Relative strength index in its own pane, fixed to 0-100 with the usual
/// 30/70 (and 50) reference lines.
/// </summary>
public sealed class RsiIndicator : Indicator
{
    public RsiIndicator()
    {
        Name = "Relative strength index (RSI)";
        ShortName = "RSI";
        Pane = PaneKind.Separate;
        // The scale is pinned to 0 to 100 so the 30, 50 and 70 levels stay at fixed heights.
        ScaleMin = 0;
        ScaleMax = 100;
        Decimals = 2;
    }

    protected override void Compute()
    {
        int length = Input("Length", 14, 1, 1000);

        Plot("RSI", Ta.Rsi(Close, length), Colors.Purple, 1.5);
        // Null colour leaves the overbought and oversold lines to the default colour.
        Level("Overbought", 70d, null, LineStyle.Dashed);
        Level("Middle", 50d, Colors.Gray.WithOpacity(0.5), LineStyle.Dotted);
        Level("Oversold", 30d, null, LineStyle.Dashed);
    }
}
