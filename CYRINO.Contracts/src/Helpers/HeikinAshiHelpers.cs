/*
 * Builds Heikin-Ashi bars. Each close is the average of open, high, low and close. Each open is
 * the midpoint of the previous computed bar's open and close, and high and low are widened to
 * include both.
 */
using CYRINO.Contracts.Dtos.Charts;

namespace CYRINO.Contracts.Helpers;

public static class HeikinAshiHelpers
{
    public static IReadOnlyList<BarDto> Build(IReadOnlyList<BarDto> bars)
    {
        BarDto[] result = new BarDto[bars.Count];
        for (int i = 0; i < bars.Count; i++)
        {
            BarDto bar = bars[i];
            double close = (bar.Open + bar.High + bar.Low + bar.Close) / 4;
            // The first bar has no predecessor, so it uses its own midpoint: open 10, close 12
            // gives 11.
            double open = i == 0 ? (bar.Open + bar.Close) / 2 : (result[i - 1].Open + result[i - 1].Close) / 2;
            result[i] = new BarDto
            {
                Time = bar.Time,
                Open = open,
                High = Math.Max(bar.High, Math.Max(open, close)),
                Low = Math.Min(bar.Low, Math.Min(open, close)),
                Close = close,
                Volume = bar.Volume
            };
        }
        return result;
    }
}
