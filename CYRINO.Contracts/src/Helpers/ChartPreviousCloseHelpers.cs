using CYRINO.Contracts.Dtos.Charts;
using CYRINO.Contracts.Dtos.Contracts;
using CYRINO.Contracts.Enums;
using CYRINO.Contracts.Requests.Charts;
using System;
using System.Collections.Generic;
using System.Linq;

namespace CYRINO.Contracts.Helpers;

/// <summary>
/// Logic for <see cref="ChartPreviousCloseDto"/>.
/// </summary>
public static class ChartPreviousCloseHelpers
{
    /// <summary>The trade day today's marker is measured against.</summary>
    public static DateOnly GetToday(DateTimeOffset now, TimeZoneInfo zone) => TradeJournalHelpers.GetTradeDay(now, zone);

    /// <summary>The request for the last complete close, over regular trading hours.</summary>
    public static GetBarsBetweenRequest GetRequest(ContractDto contract, DateOnly today, TimeZoneInfo zone) =>
        new()
        {
            Contract = contract,
            Timeframe = ChartTimeframe.OneDay,
            UseRegularTradingHours = true,
            From = CalendarHelpers.GetDayStart(today.AddDays(-10), zone),
            To = CalendarHelpers.GetDayStart(today, zone),
        };

    /// <summary>The last complete close among <paramref name="bars"/>, valid until the next day starts.</summary>
    public static ChartPreviousCloseDto? FromBars(IEnumerable<BarDto> bars, DateOnly today, TimeZoneInfo zone)
    {
        // Bars with no close and today's own unfinished bar are skipped; with none left the result
        // is null.
        var bar = bars
            .Where(x => x.Close > 0 && CalendarStatsHelpers.GetBarDay(x) < today)
            .OrderBy(x => x.Time)
            .LastOrDefault();

        return bar is null
            ? null
            : new ChartPreviousCloseDto
            {
                Close = bar.Close,
                Day = CalendarStatsHelpers.GetBarDay(bar),
                ValidUntil = CalendarHelpers.GetDayStart(today.AddDays(1), zone),
            };
    }
}
