/*
 * Carries the full set of application settings as one flat request object. The property
 * initializers set the values a new request starts with, so a field a sender leaves unassigned
 * keeps that default rather than the type's zero value. Boolean flags without an initializer, such
 * as AutoReconnect, start false, enums start at their zero member, and HeartbeatSeconds starts at
 * zero.
 */
using CYRINO.Contracts.Dtos.Settings;
using CYRINO.Contracts.Enums;

namespace CYRINO.Contracts.Requests.Settings;

public class SaveAppSettingsRequest
{
    public MarketDataType MarketDataType { get; set; }

    public bool AutoReconnect { get; set; }

    public int HeartbeatSeconds { get; set; }

    public bool StopGatewayOnExit { get; set; }

    public bool CheckForUpdates { get; set; }

    /// <summary>
    /// All cache switches start on, so a flag left unassigned keeps that source cached.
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

    /// <summary>
    /// Starts at 500 megabytes when not assigned.
    /// </summary>
    public int CacheMaxSizeMb { get; set; } = 500;

    public LayoutStyle LayoutStyle { get; set; }

    public ChartLiveUpdateMode ChartLiveUpdateMode { get; set; }

    public int ChartRedrawIntervalMs { get; set; } = 1000;

    public int ChartFootprintImbalancePercent { get; set; } = 300;

    /// <summary>
    /// This has no initializer, so it stays null when not assigned, as does ReleaseStatsTicker;
    /// NewsAlertKeywords, by contrast, starts as an empty string.
    /// </summary>
    public string DisplayTimeZoneId { get; set; }

    public string ReleaseStatsTicker { get; set; }

    public bool CalendarWallStreetHorizon { get; set; }

    /// <summary>
    /// Starts as an empty list, so readers can enumerate it without a null check.
    /// </summary>
    public List<TickerSettingsDto> TickerSettings { get; set; } = new();

    public bool PlayFillSound { get; set; } = true;

    public bool CalendarNasdaq { get; set; } = true;

    public bool CalendarForexFactory { get; set; } = true;

    public bool EarningsResultsSec { get; set; } = true;

    public bool EarningsResultsYahoo { get; set; } = true;

    public bool EarningsResultsNasdaq { get; set; } = true;

    public bool EarningsHistoryYahoo { get; set; } = true;

    public bool NewsFeeds { get; set; } = true;

    public int NewsRetentionDays { get; set; } = 365;

    public string NewsAlertKeywords { get; set; } = string.Empty;

    public bool NewsAlertWatchlist { get; set; }

    public bool NewsAlertSound { get; set; }

    public bool Telemetry { get; set; } = true;

    public bool DetailedLogging { get; set; }

    public bool DetailedTelemetry { get; set; }
}
