namespace CYRINO.Contracts.Constants;

public static class ChartConstants
{
    public static readonly TimeSpan LivePriceMaxBarAge = TimeSpan.FromMinutes(2);
    /// <summary>
    /// IB real-time bars come only in a five-second size.
    /// </summary>
    public static readonly TimeSpan RealtimeBarLength = TimeSpan.FromSeconds(5);
    public static readonly TimeSpan OlderBarsRetryDelay = TimeSpan.FromSeconds(30);
}
