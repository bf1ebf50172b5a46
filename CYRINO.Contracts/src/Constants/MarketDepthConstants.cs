/*
 * Holds one 100 ms interval, set once at type initialization.
 */
namespace CYRINO.Contracts.Constants;

public static class MarketDepthConstants
{
    public static readonly TimeSpan UiFlushInterval = TimeSpan.FromMilliseconds(100);
}
