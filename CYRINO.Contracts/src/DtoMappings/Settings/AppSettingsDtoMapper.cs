/*
 * Builds the settings DTO from the stored general-settings entity. Every scalar setting is copied
 * across unchanged. The per-ticker settings list is rebuilt element by element through
 * TickerSettingsDtoMapper. The work is one object initializer with no shared state, so the result
 * depends only on the source argument and the mapper can be created and called freely.
 */
using System.Linq;
using DrabeTia.Mapper.Contracts;
using CYRINO.Contracts.Dtos.Settings;
using CYRINO.Contracts.Entities;

namespace CYRINO.Contracts.DtoMappings.Settings;

/// <summary>
/// Only the entity-to-DTO direction lives in this class. TickerSettings is the one member that
/// passes through another mapper; everything else is assigned as it stands.
/// </summary>
public class AppSettingsDtoMapper : ILSCoreMapper<GeneralSettingsEntity, AppSettingsDto> {

    /// <summary>
    /// Precondition: source and source.TickerSettings must be non-null. LINQ Select throws
    /// ArgumentNullException on a null sequence, and a null source fails on the first member
    /// access. Ticker entries keep their order, so three entity tickers become three ticker DTOs in
    /// the same positions.
    /// </summary>
    public AppSettingsDto ToMapped(GeneralSettingsEntity source) {
        return new AppSettingsDto {
            MarketDataType = source.MarketDataType,
            AutoReconnect = source.AutoReconnect,
            HeartbeatSeconds = source.HeartbeatSeconds,
            StopGatewayOnExit = source.StopGatewayOnExit,
            CheckForUpdates = source.CheckForUpdates,
            LayoutStyle = source.LayoutStyle,
            CacheEnabled = source.CacheEnabled,
            CacheChartBars = source.CacheChartBars,
            CacheContracts = source.CacheContracts,
            CacheOptionChains = source.CacheOptionChains,
            CacheExecutions = source.CacheExecutions,
            CacheSnapshots = source.CacheSnapshots,
            CacheEconomicCalendar = source.CacheEconomicCalendar,
            CacheCalendarEvents = source.CacheCalendarEvents,
            CacheReleaseStats = source.CacheReleaseStats,
            CacheMaxSizeMb = source.CacheMaxSizeMb,
            ChartLiveUpdateMode = source.ChartLiveUpdateMode,
            ChartRedrawIntervalMs = source.ChartRedrawIntervalMs,
            ChartFootprintImbalancePercent = source.ChartFootprintImbalancePercent,
            TickerSettings = source.TickerSettings.Select(new TickerSettingsDtoMapper().ToMapped).ToList(),
            DisplayTimeZoneId = source.DisplayTimeZoneId,
            ReleaseStatsTicker = source.ReleaseStatsTicker,
            PlayFillSound = source.PlayFillSound,
            CalendarNasdaq = source.CalendarNasdaq,
            CalendarWallStreetHorizon = source.CalendarWallStreetHorizon,
            CalendarForexFactory = source.CalendarForexFactory,
            EarningsResultsSec = source.EarningsResultsSec,
            EarningsResultsYahoo = source.EarningsResultsYahoo,
            EarningsResultsNasdaq = source.EarningsResultsNasdaq,
            EarningsHistoryYahoo = source.EarningsHistoryYahoo,
            NewsFeeds = source.NewsFeeds,
            NewsRetentionDays = source.NewsRetentionDays,
            NewsAlertKeywords = source.NewsAlertKeywords,
            NewsAlertWatchlist = source.NewsAlertWatchlist,
            NewsAlertSound = source.NewsAlertSound,
            DetailedLogging = source.DetailedLogging,
            Telemetry = source.Telemetry,
            DetailedTelemetry = source.DetailedTelemetry
        };
    }
}
