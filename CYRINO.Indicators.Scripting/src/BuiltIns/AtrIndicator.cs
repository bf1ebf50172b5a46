using CYRINO.Indicators.Sdk;

namespace CYRINO.Indicators.Scripting.BuiltIns;

/// <summary>
/// Average true range. Plotted in its own pane below the candles.
/// </summary>
public sealed class AtrIndicator : Indicator
{
    public AtrIndicator()
    {
        Name = "Average true range (ATR)";
        ShortName = "ATR";
        Pane = PaneKind.Separate;
    }

    protected override void Compute()
    {
        int length = Input("Length", 14, 1, 1000);
        // Length runs from 1 to 1000 bars and defaults to 14; the true range uses high, low and
        // close.
        Plot("ATR", Ta.Atr(High, Low, Close, length), Colors.Red, 1.5);
    }
}
