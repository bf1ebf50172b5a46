/*
 * Ta.Sma with window 3 gives NaN for the first two values, then (1+2+3)/3 = 2 and (2+3+4)/3 = 3.
 */
using CYRINO.Indicators.Sdk;

namespace CYRINO.Tests.IndicatorsSdk;

public class TaTests
{
    [Fact]
    public void Sma_is_NaN_until_the_window_is_full_then_the_window_mean()
    {
        var sma = Ta.Sma(new Series([1d, 2d, 3d, 4d]), 3);

        Assert.True(double.IsNaN(sma[0]));
        Assert.True(double.IsNaN(sma[1]));
        Assert.Equal(2d, sma[2]);
        Assert.Equal(3d, sma[3]);
    }
}
