namespace CYRINO.Contracts.Constants;

public static class ConnectionConstants
{
    public static readonly TimeSpan ConnectTimeout = TimeSpan.FromSeconds(10);

    /// <summary>The wait before each reconnect attempt; the last one repeats.</summary>
    public static readonly IReadOnlyList<TimeSpan> ReconnectDelays =
    [
        TimeSpan.FromSeconds(2), TimeSpan.FromSeconds(5), TimeSpan.FromSeconds(10), TimeSpan.FromSeconds(30),
        TimeSpan.FromMinutes(1)
    ];
}
