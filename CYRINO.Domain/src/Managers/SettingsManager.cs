using DrabeTia.Mapper.Domain;
using DrabeTia.Validation.Domain;
using CYRINO.Contracts.Dtos.Calendar;
using CYRINO.Contracts.Dtos.Flex;
using CYRINO.Contracts.Dtos.Settings;
using CYRINO.Contracts.Entities;
using CYRINO.Contracts.Enums;
using CYRINO.Contracts.Helpers;
using CYRINO.Contracts.Interfaces.IApiClients;
using CYRINO.Contracts.Interfaces.IManagers;
using CYRINO.Contracts.Interfaces.IRepositories;
using CYRINO.Contracts.Requests.Flex;
using CYRINO.Contracts.Requests.Settings;
using Microsoft.Extensions.Logging;

namespace CYRINO.Domain.Managers;

/// <summary>
/// "Главная логика" — единый хост настроек: читает и сохраняет <see cref="SettingsEntity"/>, присылая
/// окну только DTO. Сохраняет выборочно. Публикует типизированные
/// события об изменениях, на которые подписались окна.
/// </summary>
public class SettingsManager : ISettingsManager
{
    private ISettingsRepository _settingsRepository;
    private IIbkrApiClient _ibkrApiClient;
    private ILogger<SettingsManager> _logger;

    /// <summary>
    /// Constructor
    /// </summary>
    /// <param name="settingsRepository"></param>
    /// <param name="ibkrApiClient"></param>
    /// <param name="logger"></param>
    public SettingsManager(ISettingsRepository settingsRepository, IIbkrApiClient ibkrApiClient, ILogger<SettingsManager> logger)
    {
        _settingsRepository = settingsRepository;
        _ibkrApiClient = ibkrApiClient;
        _logger = logger;
    }

    /// <summary>
    /// Событие: изменились общее или данные трейдинга — подписчик получает <see cref="AppSettingsDto"/>
    /// </summary>
    public event Action<AppSettingsDto>? AppSettingsChanged;

    /// <summary>
    /// Событие: изменились Flex-настройки — подписчик получает <see cref="FlexSettingsDto"/>
    /// </summary>
    public event Action<FlexSettingsDto>? FlexSettingsChanged;

    /// <summary>
    /// Событие: изменились настройки формы заявки — подписчик получает <see cref="OrderTicketSettingsDto"/>
    /// </summary>
    public event Action<OrderTicketSettingsDto>? OrderTicketSettingsChanged;


    /// <summary>
    /// Получить общие и данные трейдинга
    /// </summary>
    /// <returns></returns>
    public AppSettingsDto GetAppSettings()
        => _settingsRepository.Read(x => x.General.ToMapped<GeneralSettingsEntity, AppSettingsDto>());


    /// <summary>
    /// Сохранить общие настройки (и данные трейдинга): валидация, запись, затем живое обновление подключения и событие об изменении
    /// </summary>
    /// <param name="request"></param>
    public void SaveAppSettings(SaveAppSettingsRequest request)
    {
        request.Validate();
        var settings = _settingsRepository.Get();
        settings.General.MarketDataType = request.MarketDataType;
        settings.General.AutoReconnect = request.AutoReconnect;
        settings.General.HeartbeatSeconds = request.HeartbeatSeconds;
        settings.General.StopGatewayOnExit = request.StopGatewayOnExit;
        settings.General.CheckForUpdates = request.CheckForUpdates;
        settings.General.LayoutStyle = request.LayoutStyle;
        settings.General.CacheEnabled = request.CacheEnabled;
        settings.General.CacheChartBars = request.CacheChartBars;
        settings.General.CacheContracts = request.CacheContracts;
        settings.General.CacheOptionChains = request.CacheOptionChains;
        settings.General.CacheExecutions = request.CacheExecutions;
        settings.General.CacheSnapshots = request.CacheSnapshots;
        settings.General.CacheEconomicCalendar = request.CacheEconomicCalendar;
        settings.General.CacheCalendarEvents = request.CacheCalendarEvents;
        settings.General.CacheReleaseStats = request.CacheReleaseStats;
        settings.General.CacheMaxSizeMb = request.CacheMaxSizeMb;
        settings.General.ChartLiveUpdateMode = request.ChartLiveUpdateMode;
        settings.General.ChartRedrawIntervalMs = request.ChartRedrawIntervalMs;
        settings.General.ChartFootprintImbalancePercent = request.ChartFootprintImbalancePercent;
        settings.General.TickerSettings = request.TickerSettings.ToMappedList<TickerSettingsDto, TickerSettingsEntity>();
        // Blank or whitespace input is stored as null rather than an empty string, so readers only
        // have to check for null.
        settings.General.DisplayTimeZoneId = string.IsNullOrWhiteSpace(request.DisplayTimeZoneId) ? null : request.DisplayTimeZoneId;
        // The ticker is trimmed and upper-cased before storing, so "  spy " and "SPY" count as the
        // same value; blank input becomes null.
        settings.General.ReleaseStatsTicker = string.IsNullOrWhiteSpace(request.ReleaseStatsTicker) ? null : request.ReleaseStatsTicker.Trim().ToUpperInvariant();
        settings.General.PlayFillSound = request.PlayFillSound;
        settings.General.CalendarNasdaq = request.CalendarNasdaq;
        settings.General.CalendarWallStreetHorizon = request.CalendarWallStreetHorizon;
        settings.General.CalendarForexFactory = request.CalendarForexFactory;
        settings.General.EarningsResultsSec = request.EarningsResultsSec;
        settings.General.EarningsResultsYahoo = request.EarningsResultsYahoo;
        settings.General.EarningsResultsNasdaq = request.EarningsResultsNasdaq;
        settings.General.EarningsHistoryYahoo = request.EarningsHistoryYahoo;
        settings.General.NewsFeeds = request.NewsFeeds;
        settings.General.NewsRetentionDays = request.NewsRetentionDays;
        // A null keyword string is stored as empty and surrounding spaces are removed, so readers
        // never see null here.
        settings.General.NewsAlertKeywords = (request.NewsAlertKeywords ?? string.Empty).Trim();
        settings.General.NewsAlertWatchlist = request.NewsAlertWatchlist;
        settings.General.NewsAlertSound = request.NewsAlertSound;
        settings.General.DetailedLogging = request.DetailedLogging;
        settings.General.Telemetry = request.Telemetry;
        settings.General.DetailedTelemetry = request.DetailedTelemetry;
        // Every general field is copied from the request before one save, so any field the request
        // leaves at its default overwrites the stored value.
        _settingsRepository.Save(settings);

        // The market data type is pushed live only while connected; when disconnected it is stored
        // and applied on the next connect through the saved settings.
        if (_ibkrApiClient.IsConnected)
        {
            _ibkrApiClient.SetMarketDataType(request.MarketDataType);
        }

        // Subscribers receive a fresh DTO mapped from the saved entity, not the request, so they
        // see the normalised values.
        AppSettingsChanged?.Invoke(settings.General.ToMapped<GeneralSettingsEntity, AppSettingsDto>());
    }

    /// <summary>
    /// Save one calendar source's switch, changing only that source's field
    /// </summary>
    /// <param name="request"></param>
    public void SaveCalendarSource(SaveCalendarSourceRequest request)
    {
        request.Validate();
        var settings = _settingsRepository.Get();
        // A source with no matching case changes nothing, yet the settings are still saved and the
        // event still fires.
        switch (request.Source)
        {
            case CalendarSource.WallStreetHorizon:
                settings.General.CalendarWallStreetHorizon = request.Enabled;
                break;
            case CalendarSource.Nasdaq:
                settings.General.CalendarNasdaq = request.Enabled;
                break;
            case CalendarSource.ForexFactory:
                settings.General.CalendarForexFactory = request.Enabled;
                break;
        }
        _settingsRepository.Save(settings);

        _logger.LogInformation("Calendar source {Source} {State}", request.Source, request.Enabled ? "on" : "off");

        AppSettingsChanged?.Invoke(settings.General.ToMapped<GeneralSettingsEntity, AppSettingsDto>());
    }

    /// <summary>
    /// Save one earnings source's switch, changing only that source's field
    /// </summary>
    /// <param name="request"></param>
    public void SaveEarningsDataSource(SaveEarningsDataSourceRequest request)
    {
        request.Validate();
        var settings = _settingsRepository.Get();
        switch (request.Source)
        {
            case EarningsDataSource.SecResults:
                settings.General.EarningsResultsSec = request.Enabled;
                break;
            case EarningsDataSource.YahooResults:
                settings.General.EarningsResultsYahoo = request.Enabled;
                break;
            case EarningsDataSource.NasdaqResults:
                settings.General.EarningsResultsNasdaq = request.Enabled;
                break;
            // The consensus source is stored in the Yahoo earnings history field; the other cases
            // follow their own names.
            case EarningsDataSource.YahooHistory:
                settings.General.EarningsHistoryYahoo = request.Enabled;
                break;
        }
        _settingsRepository.Save(settings);

        _logger.LogInformation("Earnings data source {Source} {State}", request.Source, request.Enabled ? "on" : "off");

        AppSettingsChanged?.Invoke(settings.General.ToMapped<GeneralSettingsEntity, AppSettingsDto>());
    }

    /// <summary>
    /// Получить Flex-настройки
    /// </summary>
    /// <returns></returns>
    public FlexSettingsDto GetFlexSettings()
        => _settingsRepository.Read(x => x.Flex.ToMapped<FlexSettingsEntity, FlexSettingsDto>());

    /// <summary>
    /// Сохранить Flex-настройки: нормализация, валидация, запись и событие об изменении.
    /// Идентичный сохраняемый набор — нет-опа без ввода-вывода и события
    /// </summary>
    /// <param name="request"></param>
    public void SaveFlexSettings(SaveFlexSettingsRequest request)
    {
        // Токен и Query ID приходят как набранная пользователем строка; приводим к каноническому
        // значению до валидации и сохранения.
        request.Token = FlexHelpers.NormalizeToken(request.Token);
        // Query IDs are extracted before validation, so the validator checks the canonical form
        // rather than what the user typed.
        request.ActivityQueryId = FlexHelpers.ExtractQueryId(request.ActivityQueryId);
        request.TradeConfirmQueryId = FlexHelpers.ExtractQueryId(request.TradeConfirmQueryId);
        request.Validate();
        var settings = _settingsRepository.Get();
        var flex = settings.Flex;
        // Compared after normalisation, so a value that differs only in formatting counts as
        // unchanged, and the method returns with no write and no event.
        if (flex.Token == request.Token && flex.ActivityQueryId == request.ActivityQueryId && flex.TradeConfirmQueryId == request.TradeConfirmQueryId)
        {
            return;
        }

        flex.Token = request.Token;
        flex.ActivityQueryId = request.ActivityQueryId;
        flex.TradeConfirmQueryId = request.TradeConfirmQueryId;
        _settingsRepository.Save(settings);

        FlexSettingsChanged?.Invoke(flex.ToMapped<FlexSettingsEntity, FlexSettingsDto>());
    }

    /// <summary>
    /// Получить раскладку внешнего вида
    /// </summary>
    /// <returns></returns>
    public LayoutDto GetLayout()
        => _settingsRepository.Read(x => x.Layout.ToMapped<LayoutEntity, LayoutDto>());

    /// <summary>
    /// Сохранить раскладку внешнего вида. Тихо: без события об изменении
    /// </summary>
    /// <param name="layout"></param>
    public void SaveLayout(LayoutDto layout)
    {
        var settings = _settingsRepository.Get();
        // The layout is replaced wholesale, and no change event fires, so open windows are not
        // told about it.
        settings.Layout = layout.ToMapped<LayoutDto, LayoutEntity>();
        _settingsRepository.Save(settings);

        _logger.LogInformation("Layout saved");
    }

    /// <summary>
    /// Export the current layout together with the chart templates and the default chart template as a layout file
    /// </summary>
    /// <returns>The layout file JSON</returns>
    public string ExportLayout()
    {
        var settings = _settingsRepository.Get();
        var templates = ChartTemplateHelpers.GetTemplates(settings);
        _logger.LogInformation("Layout exported with {Count} chart templates", templates.Count);

        return LayoutFileHelpers.SerializeFile(settings.Layout, templates, settings.DefaultChartTemplateId);
    }

    /// <summary>
    /// Import a layout file — replaces the current layout and imports its chart templates —
    /// then save once and return the accepted layout
    /// </summary>
    /// <param name="request"></param>
    /// <returns>The accepted appearance</returns>
    public LayoutDto ImportLayout(ImportLayoutRequest request)
    {
        request.Validate();
        _logger.LogInformation("Layout imported from a file ({Length} characters)", request.Json.Length);

        var settings = _settingsRepository.Get();
        // Parsing happens before anything is assigned; if it throws, the settings stay unchanged
        // and nothing is saved.
        var file = LayoutFileHelpers.ParseFile(request.Json);
        settings.Layout = file.Layout;
        // Templates are merged into the loaded settings before the single save, so the layout and
        // the templates are persisted together.
        var (added, replaced) = LayoutFileHelpers.ImportChartTemplates(settings, file);
        _settingsRepository.Save(settings);
        _logger.LogInformation("Chart templates from the layout file: {Added} added, {Replaced} replaced", added, replaced);

        return settings.Layout.ToMapped<LayoutEntity, LayoutDto>();
    }

    /// <summary>
    /// Получить сохранённый выбранный счёт (отображение)
    /// </summary>
    /// <returns></returns>
    public string? GetSelectedAccount()
        => _settingsRepository.Read(x => x.SelectedAccount);


    /// <summary>
    /// Сохранить выбранный счёт (отображение); null — все счета
    /// </summary>
    /// <param name="account"></param>
    public void SaveSelectedAccount(string? account)
    {
        var settings = _settingsRepository.Get();
        settings.SelectedAccount = account;
        _settingsRepository.Save(settings);

        // The account number is masked in the log; null is logged as "all".
        _logger.LogInformation("Selected account: {Account}", account == null ? "all" : LogRedactionHelpers.MaskAccount(account));
    }


    /// <summary>
    /// Получить состояние режима конфиденциальности (значения счёта скрыты)
    /// </summary>
    /// <returns></returns>
    public bool GetHideSensitiveValues()
        => _settingsRepository.Read(x => x.HideSensitiveValues);


    /// <summary>
    /// Сохранить состояние режима конфиденциальности
    /// </summary>
    /// <param name="hide"></param>
    public void SaveHideSensitiveValues(bool hide)
    {
        var settings = _settingsRepository.Get();
        settings.HideSensitiveValues = hide;
        _settingsRepository.Save(settings);

        _logger.LogInformation("Privacy mode {State}", hide ? "on" : "off");
    }

    /// <summary>
    /// Get the saved user interface text scale percentage, clamped to the allowed range
    /// so a hand-edited store can only restore a well-formed value
    /// </summary>
    /// <returns></returns>
    public int GetUiScalePercent()
        => UiScaleHelpers.Clamp(_settingsRepository.Read(x => x.UiScalePercent));

    /// <summary>
    /// Save the user interface text scale percentage
    /// </summary>
    /// <param name="request"></param>
    public void SaveUiScale(SaveUiScaleRequest request)
    {
        request.Validate();

        var settings = _settingsRepository.Get();
        settings.UiScalePercent = request.Percent;
        _settingsRepository.Save(settings);

        _logger.LogInformation("UI scale {Percent} %", request.Percent);
    }

    /// <summary>
    /// The stored shown decisions of the economic events in the chart dialog, keyed by event
    /// </summary>
    /// <returns></returns>
    public IReadOnlyDictionary<EconomicEventKeyDto, bool> GetChartEconomicEvents()
        => _settingsRepository.Read(x =>
        {
            var decisions = new Dictionary<EconomicEventKeyDto, bool>();
            // A later row with the same country and name overwrites an earlier one, so duplicate
            // stored rows cannot make the lookup fail.
            foreach (var row in x.ChartEconomicEvents)
            {
                decisions[new EconomicEventKeyDto(row.Country, row.Name)] = row.Shown;
            }
            return decisions;
        });

    /// <summary>
    /// Save one economic event's shown decision. A decision equal to the default is not stored, so the
    /// list only ever holds what the user actually changed
    /// </summary>
    /// <param name="request"></param>
    public void SaveChartEconomicEvent(SaveChartEconomicEventRequest request)
    {
        request.Validate();

        var settings = _settingsRepository.Get();
        // Any existing row for the event is removed first, so repeated saves never leave more than
        // one row per event.
        settings.ChartEconomicEvents.RemoveAll(x => x.Country == request.Country && x.Name == request.Name);

        var eventKey = new EconomicEventKeyDto(request.Country, request.Name);
        // Only a decision that differs from the default is stored; switching back to the default
        // deletes the row instead of keeping an explicit one.
        if (request.Shown != ChartEconomicEventHelpers.IsShownByDefault(eventKey))
        {
            settings.ChartEconomicEvents.Add(new ChartEconomicEventEntity { Country = request.Country, Name = request.Name, Shown = request.Shown });
        }
        _settingsRepository.Save(settings);

        _logger.LogInformation("Chart economic event {Country} {Name} {State}", request.Country, request.Name, request.Shown ? "on" : "off");
    }

    /// <summary>
    /// Получить сохранённые настройки формы заявки
    /// </summary>
    /// <returns></returns>
    public OrderTicketSettingsDto GetOrderTicketSettings()
        => OrderTicketHelpers.Sanitize(_settingsRepository.Get().OrderTicket.ToMapped<OrderTicketSettingsEntity, OrderTicketSettingsDto>());

    /// <summary>
    /// Сохранить настройки формы заявки — сторону и тип заявки по умолчанию, количество, TIF, ввод в сумме,
    /// шаги кнопок в процентах/пунктах и мгновенное подтверждение. Затем рассылается событие
    /// с сохранённым набором
    /// </summary>
    /// <param name="request"></param>
    public void SaveOrderTicketSettings(SaveOrderTicketSettingsRequest request)
    {
        request.Validate();
        var settings = _settingsRepository.Get();
        // A new entity replaces the old one, so every order ticket field is taken from the
        // request, including fields the caller did not intend to change.
        settings.OrderTicket = new OrderTicketSettingsEntity
        {
            DefaultSide = request.DefaultSide,
            DefaultOrderType = request.DefaultOrderType,
            DefaultQuantity = request.DefaultQuantity,
            DefaultTimeInForce = request.DefaultTimeInForce,
            DefaultInAmount = request.DefaultInAmount,
            InstantConfirm = request.InstantConfirm,
            PercentStepSmall = request.PercentStepSmall,
            PercentStepLarge = request.PercentStepLarge,
            PointStepSmall = request.PointStepSmall,
            PointStepLarge = request.PointStepLarge
        };
        _settingsRepository.Save(settings);

        _logger.LogInformation("Order ticket settings saved: instant confirm {InstantConfirm}", request.InstantConfirm ? "on" : "off");

        // Broadcast the stored, sanitized set rather than the request itself
        OrderTicketSettingsChanged?.Invoke(GetOrderTicketSettings());
    }
}
