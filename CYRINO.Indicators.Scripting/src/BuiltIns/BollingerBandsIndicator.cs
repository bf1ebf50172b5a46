using CYRINO.Indicators.Sdk;

namespace CYRINO.Indicators.Scripting.BuiltIns;

/// <summary>
/// Bollinger Bands: a middle moving average (basis) plus upper and lower
/// bands the given number of standard deviations away.
/// </summary>
public sealed class BollingerBandsIndicator : Indicator
{
    public BollingerBandsIndicator()
    {
        Name = "Bollinger Bands";
        ShortName = "BB";
    }

    protected override void Compute()
    {
        int length = Input("Length", 20, 1, 1000);
        // Deviations run from 0.1 to 10 in steps of 0.1; 2.0 puts the bands two standard
        // deviations out.
        double deviations = Input("Deviations", 2.0, 0.1, 10, step: 0.1);

        (Series? basis, Series? upper, Series? lower) = Ta.BollingerBands(Close, length, deviations);

        // The band goes first so the basis line is drawn over its fill.
        Band("Bands", upper!, lower!, Colors.Blue, 0.12);
        Plot("Basis", basis!, Colors.Orange);
    }
}
