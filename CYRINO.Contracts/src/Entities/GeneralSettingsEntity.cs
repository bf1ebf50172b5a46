/*
 * Holds the application-wide preferences, each property starting at its default, so a new
 * instance, or one read from JSON with a property absent, carries that default. Most feature flags
 * start true. With the default footprint imbalance of 300, a level is flagged when ask at P
 * reaches four times the bid one tick below, since 1 + 300/100 = 4.
 */
using System.Text.Json.Serialization;
using CYRINO.Contracts.Enums;

namespace CYRINO.Contracts.Entities;

public class GeneralSettingsEntity
{
    public MarketDataType MarketDataType { get; set; } = MarketDataType.Live;

    public bool AutoReconnect { get; set; } = true;

    public int HeartbeatSeconds { get; set; } = 5;

    public bool CheckForUpdates { get; set; } = true;

    public LayoutStyle LayoutStyle { get; set; } = LayoutStyle.Flush;

    /// <summary>
    /// CacheEnabled and every per-category cache flag below start true, with CacheMaxSizeMb
    /// starting at 500.
    /// </summary>
    public bool CacheEnabled { get; set; } = true;

    public bool CacheChartBars { get; set; } = true;

    public bool CacheContracts { get; set; } = true;

    public bool CacheOptionChains { get; set; } = true;

    public bool CacheExecutions { get; set; } = true;

    public bool CacheSnapshots { get; set; } = true;

    public bool CacheEconomicCalendar { get; set; } = true;

    public bool CacheCalendarEvents { get; set; } = true;

    public bool CacheReleaseStats { get; set; } = true;

    public int CacheMaxSizeMb { get; set; } = 500;

    /// <summary>
    /// StopGatewayOnExit has no initializer, so it starts false.
    /// </summary>
    public bool StopGatewayOnExit { get; set; }

    /// <summary>
    /// No initializer, so the mode starts at the enum's zero value.
    /// </summary>
    public ChartLiveUpdateMode ChartLiveUpdateMode { get; set; }

    public int ChartRedrawIntervalMs { get; set; } = 1000;

    /// <summary>
    /// Imbalance ratio (percent) for footprint buy/sell diagonal comparison.
    /// A level is flagged when ask[P] >= bid[P-tick] * (1 + ratio/100) or bid[P] >= ask[P+tick] * (1 + ratio/100).
    /// </summary>
    public int ChartFootprintImbalancePercent { get; set; } = 300;

    public string? DisplayTimeZoneId { get; set; }

    /// <summary>
    /// Starts as an empty list, not null, so entries can be added without a null check.
    /// </summary>
    public List<TickerSettingsEntity> TickerSettings { get; set; } = [];

    /// <summary>
    /// The user's chosen sticky representative for embargoed market-wide releases. Null until the
    /// user picks one.
    /// </summary>
    [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
    public string? ReleaseStatsTicker { get; set; }

    public bool PlayFillSound { get; set; } = true;

    /// <summary>
    /// Wall Street Horizon is the only calendar source here that starts false; Nasdaq and Forex
    /// Factory start true.
    /// </summary>
    public bool CalendarWallStreetHorizon { get; set; }

    public bool CalendarNasdaq { get; set; } = true;

    public bool CalendarForexFactory { get; set; } = true;

    public bool EarningsResultsSec { get; set; } = true;

    public bool EarningsResultsYahoo { get; set; } = true;

    public bool EarningsResultsNasdaq { get; set; } = true;

    public bool EarningsHistoryYahoo { get; set; } = true;

    public bool NewsFeeds { get; set; } = true;

    /// <summary>
    /// NewsAlertWatchlist and NewsAlertSound start false, while NewsFeeds starts true.
    /// </summary>
    public bool NewsAlertWatchlist { get; set; }

    /// <summary>
    /// Retention starts at 365 days.
    /// </summary>
    public int NewsRetentionDays { get; set; } = 365;

    public bool NewsAlertSound { get; set; }

    /// <summary>
    /// An empty string, not null, when no keywords are set.
    /// </summary>
    public string NewsAlertKeywords { get; set; } = string.Empty;

    public bool DetailedLogging { get; set; }

    public bool Telemetry { get; set; } = true;

    /// <summary>
    /// DetailedTelemetry starts false even though Telemetry starts true.
    /// </summary>
    public bool DetailedTelemetry { get; set; }
}
