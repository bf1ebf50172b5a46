/*
 * Holds a single thirty-second interval, set at type initialization.
 */
namespace CYRINO.Contracts.Constants;

public static class OverviewConstants
{
    public static readonly TimeSpan MarketStateRefreshInterval = TimeSpan.FromSeconds(30);
}
