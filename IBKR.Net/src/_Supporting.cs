/*
 * Defines enums with fixed integer values and two immutable records, one for tick-by-tick data and
 * one for a request's options.
 */
namespace IBKR.Net;

/// <summary>
/// Values are set explicitly, so reordering members keeps each value; default(MarketDataType) is 0,
/// which matches no named member.
/// </summary>
public enum MarketDataType
{
    Live = 1,
    Frozen = 2,
    Delayed = 3,
    DelayedFrozen = 4,
}

public enum MarketDepthOperation
{
    Insert = 0,
    Update = 1,
    Delete = 2,
}

public enum MarketDepthSide
{
    Ask = 0,
    Bid = 1,
}

public enum HistoricalTickType
{
    Trades = 1,
    BidAsk = 2,
    MidPoint = 3,
}

public enum TickByTickType
{
    Last = 1,
    AllLast = 2,
    BidAsk = 3,
    MidPoint = 4,
}

public enum NewsArticleType
{
    Text = 0,
    Binary = 1,
    HtmlCiteRef = 2,
}

/// <summary>
/// One record shape serves every TickByTickType; properties an initializer omits stay zero, false
/// or empty, so Type decides which fields mean anything.
/// </summary>
public sealed record TickByTick(TickByTickType Type, DateTimeOffset Time)
{
    public double Price { get; init; }
    public decimal Size { get; init; }
    public string Exchange { get; init; } = "";
    public string SpecialConditions { get; init; } = "";
    public bool PastLimit { get; init; }
    public bool Unreported { get; init; }
    public double BidPrice { get; init; }
    public double AskPrice { get; init; }
    public decimal BidSize { get; init; }
    public decimal AskSize { get; init; }
    public bool BidPastLow { get; init; }
    public bool AskPastHigh { get; init; }
    public bool IsHistorical { get; init; }
}

/// <summary>
/// Nullable properties keep an unset value distinct from zero or an empty filter.
/// </summary>
public sealed record WshEventDataRequest
{
    public int? ConId { get; init; }
    public string? Filter { get; init; }
    public bool FillWatchlist { get; init; }
    public bool FillPortfolio { get; init; }
    public bool FillCompetitors { get; init; }
    public DateOnly? StartDate { get; init; }
    public DateOnly? EndDate { get; init; }
    public int? TotalLimit { get; init; }
}
