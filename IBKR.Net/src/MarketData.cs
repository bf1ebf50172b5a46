/*
 * Immutable value records for market data: single ticks, option greeks, price bars and order-book
 * depth changes, compared by value.
 */
using System;

namespace IBKR.Net;

/// <summary>
/// Field identifies the tick; each payload member defaults to null, so a caller sets only those the
/// tick carries.
/// </summary>
public sealed record MarketDataTick(
    int Field,
    double? Price = null,
    decimal? Size = null,
    double? Value = null,
    string? StringValue = null,
    OptionComputation? Option = null);

public sealed record OptionComputation(
    double? ImpliedVolatility,
    double? Delta,
    double? OptionPrice,
    double? PresentValueDividend,
    double? Gamma,
    double? Vega,
    double? Theta,
    double? UnderlyingPrice);

public sealed record Bar(
    DateTimeOffset Time,
    double Open,
    double High,
    double Low,
    double Close,
    decimal Volume,
    decimal Wap,
    int Count);

/// <summary>
/// MarketMaker defaults to null and IsSmartDepth to false when omitted.
/// </summary>
public sealed record MarketDepthUpdate(
    int Position,
    MarketDepthOperation Operation,
    MarketDepthSide Side,
    double Price,
    decimal Size,
    string? MarketMaker = null,
    bool IsSmartDepth = false);
