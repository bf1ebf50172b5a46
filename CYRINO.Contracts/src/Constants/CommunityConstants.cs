/*
 * Holds fixed timings: a 20-second timeout, a 30-second retry delay, and a four-step delay list
 * running from zero up to 30 seconds.
 */
namespace CYRINO.Contracts.Constants;

public static class CommunityConstants
{
    public static readonly TimeSpan HttpTimeout = TimeSpan.FromSeconds(20);
    public static readonly TimeSpan HubStartRetryDelay = TimeSpan.FromSeconds(30);

    public static readonly IReadOnlyList<TimeSpan> HubReconnectDelays =
    [
        TimeSpan.Zero, TimeSpan.FromSeconds(2), TimeSpan.FromSeconds(10), TimeSpan.FromSeconds(30)
    ];
}
