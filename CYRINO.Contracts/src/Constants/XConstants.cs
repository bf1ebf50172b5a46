namespace CYRINO.Contracts.Constants;

public static class XConstants
{
    /// <summary>X's rate-limit window; the timeline budget is spread over it.</summary>
    public static readonly TimeSpan RateLimitWindow = TimeSpan.FromMinutes(15);
    public static readonly TimeSpan MinPollInterval = TimeSpan.FromSeconds(30);
    public static readonly TimeSpan RequestSpacing = TimeSpan.FromSeconds(2);
    public static readonly TimeSpan DefaultRateLimitWait = TimeSpan.FromMinutes(15);
    public static readonly TimeSpan MaxRateLimitWait = TimeSpan.FromHours(1);
    public static readonly TimeSpan SessionErrorRetry = TimeSpan.FromMinutes(5);
    public static readonly TimeSpan ErrorRetry = TimeSpan.FromMinutes(1);
    public static readonly TimeSpan UnavailableAccountRetry = TimeSpan.FromHours(6);

    /// <summary>File-name parts of the web app's script chunks that hold the profile and timeline queries.</summary>
    public static readonly IReadOnlyList<string> BundleChunkPatterns = ["Profile", "UserTweets", "Timeline", "Viewer"];
}
