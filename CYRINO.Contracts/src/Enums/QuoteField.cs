/*
 * Quote fields: prices, sizes, volume, last time, 52-week range, extra data and model greeks; Bid
 * is zero.
 */
namespace CYRINO.Contracts.Enums;

public enum QuoteField
{
    Bid,
    Ask,
    Last,
    High,
    Low,
    Close,
    Open,
    BidSize,
    AskSize,
    LastSize,
    Volume,
    LastTime,
    Week52Low,
    Week52High,
    AverageVolume,
    VolumeRate,
    Halted,
    OptionImpliedVolatility,
    CallOpenInterest,
    PutOpenInterest,
    ModelGreeks,
}
