using CYRINO.Indicators.Sdk;

namespace CYRINO.Indicators.Scripting.BuiltIns;

/// <summary>
/// Volume histogram in its own pane, up bars teal and down bars red.
/// </summary>
public sealed class VolumeIndicator : Indicator
{
    /// <summary>
    /// Volume bars are one third opaque so candles in the same area stay visible.
    /// </summary>
    private static readonly Color Up = Colors.Teal.WithOpacity(1 / 3d);
    private static readonly Color Down = Colors.Red.WithOpacity(1 / 3d);

    public VolumeIndicator()
    {
        Name = "Volume";
        ShortName = "Vol";
        Pane = PaneKind.Volume;
        Decimals = 0;
    }

    protected override void Compute()
    {
        var bars = new Color[BarCount];

        for (int i = 0; i < BarCount; i++)
        {
            // A bar that closes level with its open counts as up and gets the teal colour.
            bars[i] = Close[i] >= Open[i] ? Up : Down;
        }

        ColoredHistogram("Volume", Volume, bars, Colors.Teal);
    }
}
