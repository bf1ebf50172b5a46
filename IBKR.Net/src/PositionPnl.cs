namespace IBKR.Net;

/// <summary>P&amp;L for one position.</summary>
public sealed record PositionPnl(decimal Position, double? DailyPnl, double? UnrealizedPnl, double? RealizedPnl, double? MarketValue);
