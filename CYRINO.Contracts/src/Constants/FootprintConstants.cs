/*
 * Holds a five-minute span and a ten-second interval, set once.
 */
namespace CYRINO.Contracts.Constants;

public static class FootprintConstants
{
    public static readonly TimeSpan TapeHistoricalSettle = TimeSpan.FromMinutes(5);
    public static readonly TimeSpan TapeLiveFlushInterval = TimeSpan.FromSeconds(10);
}
