/*
 * Plots one simple moving average of the close, with a Length user input that defaults to 20 and
 * is bounded to 1 through 1000, drawn in orange.
 */
using CYRINO.Indicators.Sdk;

namespace CYRINO.Indicators.Scripting.BuiltIns;

/// <summary>
/// Simple moving average of the close.
/// </summary>
public sealed class SmaIndicator : Indicator
{
    public SmaIndicator()
    {
        Name = "Moving average (SMA)";
        ShortName = "SMA";
    }

    protected override void Compute()
    {
        int length = Input("Length", 20, 1, 1000);
        Plot("SMA", Ta.Sma(Close, length), Colors.Orange, 1.5);
    }
}
