namespace CYRINO.Contracts.Constants;

public static class MarketDataConstants
{
    /// <summary>IB's pacing window for historical data requests (60 small-bar requests per window).</summary>
    public static readonly TimeSpan HistoricalWindow = TimeSpan.FromMinutes(10);

    public static readonly TimeSpan UiFlushInterval = TimeSpan.FromMilliseconds(250);
    public static readonly TimeSpan SnapshotTimeout = TimeSpan.FromSeconds(10);
    public static readonly TimeSpan UnderlyingPriceTimeout = TimeSpan.FromSeconds(10);

    /// <summary>New York time of day options stop trading on their expiry date.</summary>
    public static readonly TimeSpan OptionExpirationClose = new(16, 0, 0);

    public static readonly TimeSpan WatchlistSnapshotRefreshInterval = TimeSpan.FromSeconds(60);
    public static readonly TimeSpan WatchlistSnapshotCheckInterval = TimeSpan.FromSeconds(5);
    public static readonly TimeSpan WatchlistSnapshotErrorRetry = TimeSpan.FromMinutes(1);
    public static readonly TimeSpan WatchlistResortInterval = TimeSpan.FromSeconds(1);
    public static readonly TimeSpan WatchlistLiveReleaseDelay = TimeSpan.FromSeconds(30);

    /// <summary>The security types a symbol search asks for when no asset class is picked.</summary>
    public static readonly IReadOnlyList<string> SymbolSearchTypes = ["STK", "IND", "FUT", "CASH", "CRYPTO", "CMDTY"];

    public static readonly IReadOnlySet<string> SearchableSecurityTypes = new HashSet<string>
    {
        "STK", "OPT", "FUT", "CASH", "IND", "CRYPTO", "CFD", "CMDTY", "BOND", "FUND"
    };
}
