using CYRINO.Indicators.Sdk;

namespace CYRINO.Indicators.Scripting.BuiltIns;

/// <summary>
/// Moving average of the volume (SMA), for comparing the current volume
/// against its recent norm.
/// </summary>
public sealed class VolumeMaIndicator : Indicator
{
    public VolumeMaIndicator()
    {
        Name = "Volume moving average";
        ShortName = "Vol MA";
        Pane = PaneKind.Volume;
        Decimals = 0;
    }

    protected override void Compute()
    {
        int length = Input("Length", 20, 1, 1000);
        // Averages the raw volume over the last Length bars, 20 by default, within the shared
        // volume pane.
        Plot("Volume MA", Ta.Sma(Volume, length), Colors.Yellow);
    }
}
