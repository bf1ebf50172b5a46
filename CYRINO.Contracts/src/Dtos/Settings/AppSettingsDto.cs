using CYRINO.Contracts.Dtos.Contracts;
using CYRINO.Contracts.Enums;

namespace CYRINO.Contracts.Dtos.Settings;

/// <summary>
/// Per-ticker settings for a contract that differ from the app-wide defaults.
/// The DTO carries the full contract so restore does not need another lookup.
/// </summary>
public class TickerSettingsDto
{
    /// <summary>
    /// The ticker's live-redraw strategy, overriding <see cref="AppSettingsDto.ChartLiveUpdateMode"/>.
    /// </summary>
    public ChartLiveUpdateMode ChartLiveUpdateMode { get; set; }
    /// <summary>
    /// Carries the whole contract rather than a key, so a saved override can be restored without
    /// looking the contract up again.
    /// </summary>
    public ContractDto Contract { get; set; } = new();
}

/// <summary>
/// App-wide settings persisted as one object. Flags and numbers take the language defaults (false,
/// 0) unless an initializer says otherwise, so a missing field reads as off or zero.
/// </summary>
public class AppSettingsDto
{
    /// <summary>
    /// Which market-data feed type the session requests.
    /// </summary>
    public MarketDataType MarketDataType { get; set; }
    public bool AutoReconnect { get; set; }
    /// <summary>
    /// Interval between connection heartbeats, in seconds.
    /// </summary>
    public int HeartbeatSeconds { get; set; }
    public bool StopGatewayOnExit { get; set; }
    public bool CheckForUpdates { get; set; }
    /// <summary>
    /// Overall layout style applied to the workspace.
    /// </summary>
    public LayoutStyle LayoutStyle { get; set; }

    /// <summary>Master on/off for the on-device disk cache.</summary>
    public bool CacheEnabled { get; set; }

    /// <summary>Cache historical chart bars (key: contract + timeframe).</summary>
    public bool CacheChartBars { get; set; }

    /// <summary>Cache contract definitions.</summary>
    public bool CacheContracts { get; set; }

    /// <summary>Cache option contracts &amp; chains.</summary>
    public bool CacheOptionChains { get; set; }

    /// <summary>Cache trade executions &amp; commissions for analysis.</summary>
    public bool CacheExecutions { get; set; }

    /// <summary>Cache end-of-day portfolio snapshots (key: date).</summary>
    public bool CacheSnapshots { get; set; }

    /// <summary>Cache the economic calendar.</summary>
    public bool CacheEconomicCalendar { get; set; }

    /// <summary>Cache the calendar event feeds.</summary>
    public bool CacheCalendarEvents { get; set; }

    /// <summary>Cache earnings release statistics (per ticker).</summary>
    public bool CacheReleaseStats { get; set; }

    /// <summary>Cache byte budget in MB; 0 = unlimited.</summary>
    public int CacheMaxSizeMb { get; set; }
    /// <summary>
    /// App-wide live-redraw strategy; a matching entry in TickerSettings overrides it for that
    /// ticker.
    /// </summary>
    public ChartLiveUpdateMode ChartLiveUpdateMode { get; set; }
    /// <summary>
    /// Redraw period in milliseconds used by the live-update mode.
    /// </summary>
    public int ChartRedrawIntervalMs { get; set; }
    /// <summary>
    /// Imbalance threshold for footprint charts, as a whole-number percent.
    /// </summary>
    public int ChartFootprintImbalancePercent { get; set; }

    /// <summary>Time-zone id chosen by the user; null = use the system zone.</summary>
    public string? DisplayTimeZoneId { get; set; }

    /// <summary>Stock ticker the Release Stats widget analyses; null = none.</summary>
    public string? ReleaseStatsTicker { get; set; }

    /// <summary>Play a sound when an order fills.</summary>
    public bool PlayFillSound { get; set; }

    /// <summary>Users can enable or disable the calendar feeds.</summary>
    public bool CalendarNasdaq { get; set; }
    /// <summary>
    /// Each calendar feed has its own toggle, independent of the others.
    /// </summary>
    public bool CalendarWallStreetHorizon { get; set; }
    public bool CalendarForexFactory { get; set; }

    /// <summary>Users can enable or disable the earnings feeds.</summary>
    public bool EarningsResultsSec { get; set; }
    /// <summary>
    /// Each earnings source has its own toggle, independent of the others.
    /// </summary>
    public bool EarningsResultsYahoo { get; set; }
    public bool EarningsResultsNasdaq { get; set; }
    public bool EarningsHistoryYahoo { get; set; }
    /// <summary>
    /// Master toggle for the news feeds.
    /// </summary>
    public bool NewsFeeds { get; set; }

    /// <summary>How many days of news are kept.</summary>
    public int NewsRetentionDays { get; set; }
    /// <summary>
    /// Raise news alerts for symbols on the watchlist.
    /// </summary>
    public bool NewsAlertWatchlist { get; set; }
    /// <summary>
    /// Play a sound when a news alert fires.
    /// </summary>
    public bool NewsAlertSound { get; set; }

    /// <summary>Keywords that light the News widget badge.</summary>
    public string NewsAlertKeywords { get; set; } = string.Empty;

    /// <summary>Write the verbose diagnostic log alongside the operational log.</summary>
    public bool DetailedLogging { get; set; }

    /// <summary>Collect the opt-in telemetry group.</summary>
    public bool DetailedTelemetry { get; set; }

    /// <summary>Collect the opt-out telemetry group; defaults to enabled.</summary>
    public bool Telemetry { get; set; } = true;

    /// <summary>
    /// Saved per-symbol chart settings. Each entry carries the full
    /// <see cref="LT.Contracts.Dtos.Contracts.ContractDto"/> so no second lookup is needed on restore.
    /// </summary>
    public IReadOnlyList<TickerSettingsDto> TickerSettings { get; set; } = [];
}
