/*
 * Immutable status snapshot, where IsDone reports whether the status is one of four fixed strings.
 */
namespace IBKR.Net;

/// <summary>
/// IsDone uses exact, case-sensitive matches, so any other casing, value or null gives false.
/// </summary>
public sealed record OrderStatus(int OrderId, string Status, decimal Filled, decimal Remaining, double AverageFillPrice, long PermId, int ParentId, double LastFillPrice, int ClientId, string WhyHeld, double? MarketCapPrice) { public bool IsDone => Status is "Filled" or "Cancelled" or "ApiCancelled" or "Inactive"; }
