namespace CYRINO.Contracts.Constants;

public static class AppConstants
{
    public static readonly TimeSpan UpdateCheckInterval = TimeSpan.FromMinutes(5);
    public static readonly TimeSpan ShutdownTimeout = TimeSpan.FromSeconds(10);
    public static readonly TimeSpan UpdateDownloadTimeout = TimeSpan.FromMinutes(10);
    /// <summary>
    /// Thirty seconds after start, against a five-minute check interval.
    /// </summary>
    public static readonly TimeSpan UpdateStartupDelay = TimeSpan.FromSeconds(30);
}
