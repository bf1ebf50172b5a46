/*
 * Decides how a chart keeps its latest bar live and filters the data that drives it. GetMode reads
 * the configured mode, a per-ticker setting first and then the app default. GetEffectiveMode
 * lowers that mode to what the broker capabilities allow, and IsAvailable builds on it.
 * GetLivePrice passes only quote values that changed. ShouldApplyPrice and KeepsClose weigh a live
 * price against the timing of realtime bars. SetLiveBar merges a broker-built bar into the bar
 * list.
 */
using System;
using System.Collections.Generic;
using CYRINO.Contracts.Constants;
using CYRINO.Contracts.Dtos.Charts;
using CYRINO.Contracts.Dtos.MarketData;
using CYRINO.Contracts.Dtos.Settings;
using CYRINO.Contracts.Enums;

namespace CYRINO.Contracts.Helpers;

public static class ChartLiveUpdateHelpers
{
    public static ChartLiveUpdateMode GetMode(
        AppSettingsDto settings,
        string instrumentId)
    {
        var ticker = TickerSettingsHelpers.Find(settings.TickerSettings, instrumentId);
        // With no matching ticker, or no mode set on it, the app-wide mode applies.
        return ticker?.ChartLiveUpdateMode ?? settings.ChartLiveUpdateMode;
    }

    public static ChartLiveUpdateMode GetEffectiveMode(
        ChartLiveUpdateMode mode,
        BrokerCapabilities capabilities)
    {
        // Without tick-by-tick support a tick mode drops to its quote counterpart and keeps its
        // throttling: TickByTickThrottled becomes QuotesThrottled.
        if (UsesTickByTick(mode) && !capabilities.HasFlag(BrokerCapabilities.TickByTick))
            return GetFallback(mode) ?? ChartLiveUpdateMode.Quotes;

        // Auto needs 5-second realtime bars; without them it becomes Quotes.
        if (mode == ChartLiveUpdateMode.Auto && !capabilities.HasFlag(BrokerCapabilities.RealtimeBars5s))
            return ChartLiveUpdateMode.Quotes;

        return mode;
    }

    public static bool IsAvailable(
        ChartLiveUpdateMode mode,
        BrokerCapabilities capabilities)
    {
        // A mode counts as available only when GetEffectiveMode leaves it unchanged.
        return GetEffectiveMode(mode, capabilities) == mode;
    }

    public static bool UsesLivePrices(ChartLiveUpdateMode mode)
    {
        // Every mode other than Auto streams prices, so Auto gets a null source name below.
        return mode != ChartLiveUpdateMode.Auto;
    }

    public static bool UsesTickByTick(ChartLiveUpdateMode mode)
    {
        return mode == ChartLiveUpdateMode.TickByTick || mode == ChartLiveUpdateMode.TickByTickThrottled;
    }

    public static ChartLiveUpdateMode? GetFallback(ChartLiveUpdateMode mode)
    {
        return mode switch
        {
            ChartLiveUpdateMode.TickByTick => ChartLiveUpdateMode.Quotes,
            ChartLiveUpdateMode.TickByTickThrottled => ChartLiveUpdateMode.QuotesThrottled,
            _ => null
        };
    }

    public static string? GetSourceName(ChartLiveUpdateMode mode)
    {
        if (UsesTickByTick(mode))
            return "tick-by-tick";

        return UsesLivePrices(mode) ? "quotes" : null;
    }

    public static TickByTickType GetTickByTickType(string securityType)
    {
        // CASH instruments ask for midpoint ticks, which matches GetLivePrice using the bid/ask
        // midpoint for CASH; all other types ask for last-trade ticks.
        return securityType == "CASH" ? TickByTickType.MidPoint : TickByTickType.Last;
    }

    public static TimeSpan GetRedrawInterval(
        ChartLiveUpdateMode mode,
        int redrawIntervalMs)
    {
        // Only the throttled modes get an interval, clamped so 100 becomes 250 ms and 10000
        // becomes 5000 ms; the other modes get zero.
        return mode == ChartLiveUpdateMode.QuotesThrottled ||
               mode == ChartLiveUpdateMode.TickByTickThrottled
            ? TimeSpan.FromMilliseconds(Math.Clamp(redrawIntervalMs, 250, 5000))
            : TimeSpan.Zero;
    }

    public static double? GetLivePrice(
        QuoteDto quote,
        QuoteDto? previous,
        string securityType)
    {
        // Delayed quotes never drive a live price.
        if (quote.IsDelayed)
            return null;

        if (securityType == "CASH")
        {
            var midpoint = GetMidpoint(quote);
            // The midpoint is returned only when it differs from the previous one; a null previous
            // has no midpoint, so the first valid midpoint passes. For example, bid 1.1000 and ask
            // 1.1002 give 1.1001.
            return midpoint != null && midpoint != GetMidpoint(previous) ? midpoint : null;
        }

        if (quote.Last is null or <= 0)
            return null;

        // The quote is treated as a repeat only when last, size, volume and time all match, so a
        // new trade at the same price still passes.
        if (previous != null &&
            previous.Last == quote.Last &&
            previous.LastSize == quote.LastSize &&
            previous.Volume == quote.Volume &&
            previous.LastTime == quote.LastTime)
        {
            return null;
        }

        return quote.Last;
    }

    public static bool ShouldApplyPrice(
        DateTimeOffset now,
        DateTimeOffset? lastRealtimeBarAt)
    {
        // With no realtime bar yet, or one older than LivePriceMaxBarAge, the price is not
        // applied.
        return lastRealtimeBarAt is { } last &&
               now - last <= ChartConstants.LivePriceMaxBarAge;
    }

    public static bool KeepsClose(
        DateTimeOffset? lastPriceAt,
        DateTimeOffset barTime)
    {
        // True once the last price time is at or past the end of the bar, which is barTime plus
        // RealtimeBarLength.
        return lastPriceAt is { } last &&
               last >= barTime + ChartConstants.RealtimeBarLength;
    }

    public static bool UsesLiveBars(BrokerCapabilities capabilities)
    {
        // Broker-built live bars are used only where 5-second realtime bars are missing.
        return capabilities.HasFlag(BrokerCapabilities.LiveBars) &&
               !capabilities.HasFlag(BrokerCapabilities.RealtimeBars5s);
    }

    public static IReadOnlyList<BarDto> SetLiveBar(
        IReadOnlyList<BarDto> bars,
        BarDto bar)
    {
        if (bars.Count > 0)
        {
            var last = bars[bars.Count - 1];

            // A bar older than the newest one is ignored, and an identical bar returns the same
            // list instance, so the list is rebuilt only for new or changed data.
            if (bar.Time < last.Time)
                return bars;

            if (bar.Time == last.Time &&
                bar.Open == last.Open &&
                bar.High == last.High &&
                bar.Low == last.Low &&
                bar.Close == last.Close &&
                bar.Volume == last.Volume)
            {
                return bars;
            }
        }

        return BarHelpers.ReplaceRecent(bars, [bar]);
    }

    private static double? GetMidpoint(QuoteDto? quote)
    {
        // Both sides must be positive; otherwise there is no midpoint and the result is null.
        return quote is { Bid: > 0 and var bid, Ask: > 0 and var ask }
            ? (bid + ask) / 2
            : null;
    }
}
