namespace IBKR.Net;

/// <summary>P&amp;L for the whole account.</summary>
public sealed record AccountPnl(double? DailyPnl, double? UnrealizedPnl, double? RealizedPnl);
