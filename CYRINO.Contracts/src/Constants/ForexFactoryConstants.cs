/*
 * Holds two waits: thirty minutes and, six times shorter, five minutes.
 */
namespace CYRINO.Contracts.Constants;

public static class ForexFactoryConstants
{
    public static readonly TimeSpan BlockedRetryAfter = TimeSpan.FromMinutes(30);
    public static readonly TimeSpan ThisWeekMinInterval = TimeSpan.FromMinutes(5);
}
