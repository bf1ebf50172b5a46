/*
 * Watchlist sort columns; None is zero and Custom follows, then one per quote, volume or market
 * cap column up to Sparkline.
 */
namespace CYRINO.Contracts.Enums;

public enum WatchlistSortColumn
{
    None,
    Custom,
    Symbol,
    Last,
    Change,
    ChangePercent,
    Bid,
    Ask,
    BidAsk,
    High,
    Low,
    Volume,
    AverageVolume,
    VolumeRate,
    AverageVolumeRate,
    MarketCap,
    Sparkline,
}
