/*
 * Market data stream kinds: quote subscriptions, ticks and news.
 */
namespace CYRINO.Contracts.Enums;

public enum MarketDataStreamKind
{
    QuoteSubscription,
    Tick,
    News,
}
