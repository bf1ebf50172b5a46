/*
 * Locates the chart bar that holds a given time and derives break-even prices from position costs.
 * FindBarIndex binary-searches bars expected in ascending start-time order, and the collection
 * overload of GetBreakEvenPrice weights each position's own break-even by its quantity.
 */
using System.Globalization;
using CYRINO.Contracts.Dtos.Charts;
using CYRINO.Contracts.Dtos.Positions;
using CYRINO.Contracts.Enums;

namespace CYRINO.Contracts.Helpers;

public static class ChartTradeHelpers
{
    public static int FindBarIndex(
        IReadOnlyList<BarDto> bars,
        DateTimeOffset time,
        ChartTimeframe timeframe,
        TimeZoneInfo tradeDayZone)
    {
        if (bars.Count == 0)
        {
            return -1;
        }

        // Daily and longer bars match by trade date: the time is shifted into tradeDayZone, and
        // that local date is stamped as midnight at offset zero.
        if (!ChartTimeframeHelpers.IsIntraday(timeframe))
        {
            var tradeDay = TimeZoneInfo.ConvertTime(time, tradeDayZone).Date;
            time = new DateTimeOffset(tradeDay, TimeSpan.Zero);
        }

        int low = 0, high = bars.Count - 1, found = -1;

        while (low <= high)
        {
            var mid = low + ((high - low) / 2);

            if (bars[mid].Time <= time)
            {
                found = mid;
                low = mid + 1;
            }
            else
            {
                high = mid - 1;
            }
        }

        if (found < 0)
        {
            return -1;
        }

        // found is the last bar starting at or before time; a time at or past that bar's end falls
        // in a gap, so -1.
        return time >= ChartTimeframeHelpers.GetBarEnd(timeframe, bars[found].Time) ? -1 : found;
    }

    public static double? GetBreakEvenPrice(PositionDto position)
    {
        if (position.Quantity == 0 || position.AverageCost <= 0)
        {
            return null;
        }

        // An unparseable, zero or negative multiplier counts as 1; average cost 5,000 with
        // multiplier "50" gives 100.
        var multiplier = double.TryParse(
            position.Contract.Multiplier,
            NumberStyles.Float,
            CultureInfo.InvariantCulture,
            out var parsed) && parsed > 0 ? parsed : 1;

        return position.AverageCost / multiplier;
    }

    public static double? GetBreakEvenPrice(IReadOnlyCollection<PositionDto> positions)
    {
        if (positions.Count == 1)
        {
            return GetBreakEvenPrice(positions.First());
        }

        var quantity = PositionHelpers.GetNetQuantity(positions);
        if (quantity == 0)
        {
            return null;
        }

        var notional = 0d;
        foreach (var position in positions)
        {
            if (position.Quantity == 0)
            {
                continue;
            }

            if (GetBreakEvenPrice(position) is not { } price)
            {
                return null;
            }

            notional += (double)position.Quantity * price;
        }

        // 2 at 100 and 1 at 130 give 330 over a net quantity of 3, so 110.
        return notional / (double)quantity;
    }
}
