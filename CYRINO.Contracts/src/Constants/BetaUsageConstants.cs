namespace CYRINO.Contracts.Constants;

/// <summary>
/// Futures and options type matching ignores case, so "fut" counts too.
/// </summary>
public static class BetaUsageConstants
{
    /// <summary>Security types counted as futures or options.</summary>
    public static readonly IReadOnlySet<string> FuturesOrOptionsTypes =
        new HashSet<string>(StringComparer.OrdinalIgnoreCase) { "FUT", "CONTFUT", "OPT", "FOP" };

    public static readonly TimeSpan Period = TimeSpan.FromHours(1);
    /// <summary>
    /// Seven days is 168 one-hour periods.
    /// </summary>
    public static readonly TimeSpan MaxAge = TimeSpan.FromDays(7);
    public static readonly TimeSpan SendDelay = TimeSpan.FromMinutes(5);
}
