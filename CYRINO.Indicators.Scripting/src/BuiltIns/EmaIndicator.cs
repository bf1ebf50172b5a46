/*
 * Plots one exponential moving average of the close, with a Length user input that defaults to 9
 * and is bounded to 1 through 1000, drawn in aqua.
 */
using CYRINO.Indicators.Sdk;

namespace CYRINO.Indicators.Scripting.BuiltIns;

/// <summary>
/// Exponential moving average of the close.
/// </summary>
public sealed class EmaIndicator : Indicator
{
    public EmaIndicator()
    {
        Name = "Exponential moving average (EMA)";
        ShortName = "EMA";
    }

    protected override void Compute()
    {
        int length = Input("Length", 9, 1, 1000);
        Plot("EMA", Ta.Ema(Close, length), Colors.Aqua, 1.5);
    }
}
