/*
 * Holds two timings: a one-minute delay and a ten-second interval.
 */
namespace CYRINO.Contracts.Constants;

public static class PriceAlertConstants
{
    public static readonly TimeSpan RetryDelay = TimeSpan.FromMinutes(1);
    public static readonly TimeSpan AlarmRepeatInterval = TimeSpan.FromSeconds(10);
}
