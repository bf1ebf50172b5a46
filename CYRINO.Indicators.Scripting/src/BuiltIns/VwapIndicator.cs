using CYRINO.Indicators.Sdk;

namespace CYRINO.Indicators.Scripting.BuiltIns;

/// <summary>
/// Volume weighted average price of the typical price, restarting at each
/// session so it does not flatten as the run of bars lengthens.
/// </summary>
public sealed class VwapIndicator : Indicator
{
    public VwapIndicator()
    {
        Name = "VWAP";
        ShortName = "VWAP";
    }

    protected override void Compute()
    {
        // The NewSession flag resets the running sums, so each session starts its own average.
        Plot("VWAP", Ta.Vwap(Hlc3, Volume, NewSession), Colors.Pink, 2);
    }
}
