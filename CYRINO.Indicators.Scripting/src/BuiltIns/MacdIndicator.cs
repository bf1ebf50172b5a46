using CYRINO.Indicators.Sdk;

namespace CYRINO.Indicators.Scripting.BuiltIns;

/// <summary>
/// MACD in its own pane: the gap between a fast and a slow exponential
/// moving average of the close, its signal line, and the histogram between
/// them.
/// </summary>
public sealed class MacdIndicator : Indicator
{
    public MacdIndicator()
    {
        Name = "MACD";
        ShortName = "MACD";
        Pane = PaneKind.Separate;
    }

    protected override void Compute()
    {
        // Fast is not checked against slow, so a fast length above slow is accepted as given.
        int fast = Input("Fast", 12, 1, 1000);
        int slow = Input("Slow", 26, 1, 1000);
        int signal = Input("Signal", 9, 1, 1000);

        (Series? macd, Series? signalLine, Series? histogram) = Ta.Macd(Close, fast, slow, signal);

        // The histogram goes before the lines so MACD and signal are drawn over the bars.
        Histogram("Histogram", histogram!, Colors.Teal.WithOpacity(0.7), Colors.Red.WithOpacity(0.7));
        Plot("MACD", macd!, Colors.Blue, 1.5);
        Plot("Signal", signalLine!, Colors.Orange, 1.5);
        Level("Zero", 0d, Colors.Gray.WithOpacity(0.5), LineStyle.Dotted);
    }
}
