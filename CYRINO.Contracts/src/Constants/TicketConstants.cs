namespace CYRINO.Contracts.Constants;

public static class TicketConstants
{
    /// <summary>The log line counts a support ticket may attach.</summary>
    public static readonly IReadOnlyList<int> LogLineCounts = [200, 500, 1000, 2000];
    public static readonly TimeSpan SendTimeout = TimeSpan.FromSeconds(60);
}
