using CYRINO.Contracts.Constants;
using Microsoft.AspNetCore.SignalR.Client;

namespace CYRINO.Community;

/// <summary>
/// The reconnection delays of the community hub: taken in turn from
/// <see cref="CommunityConstants.HubReconnectDelays"/>; once they are used up,
/// the last one is repeated until the connection is back.
/// </summary>
public sealed class HubRetryPolicy : IRetryPolicy
{
    /// <inheritdoc />
    public TimeSpan? NextRetryDelay(RetryContext retryContext)
    {
        // Must hold at least one entry, otherwise the index below is out of range.
        IReadOnlyList<TimeSpan> delays = CommunityConstants.HubReconnectDelays;

        // Returning a delay every time means the policy never gives up, so HubClosed is raised
        // only when the server or a dispose ends the connection. Example: with three delays,
        // retries 3, 4 and on all take the third one.
        return
            delays[(int)Math.Min(retryContext.PreviousRetryCount, delays.Count - 1)];
    }
}
