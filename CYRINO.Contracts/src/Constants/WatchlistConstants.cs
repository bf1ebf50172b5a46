/*
 * Sets watchlist sparkline timing: a refresh every five minutes, and a retry one minute after an
 * error.
 */
namespace CYRINO.Contracts.Constants;

public static class WatchlistConstants
{
    public static readonly TimeSpan SparklineRefreshInterval = TimeSpan.FromMinutes(5);
    public static readonly TimeSpan SparklineErrorRetry = TimeSpan.FromMinutes(1);
}
