/*
 * Builds the settings dialog's state. It creates one setting view model per option, seeds each
 * from the settings manager's stored app and Flex settings and the onboarding status, arranges
 * them in a tree of pages and tabs, and filters that tree by SearchText into VisiblePages.
 * SaveAsync writes every field back through Save. When a different broker was picked, it first
 * asks for confirmation if logged in, then stops the old gateway and switches the connection.
 * Handlers on the UI scale store, the settings manager and the Flex import manager keep the open
 * dialog in step, and Dispose detaches them. Work reported from the managers or from the
 * background import is posted to the Avalonia UI thread before it touches any view model.
 */
using System.Collections.ObjectModel;
using Avalonia.Threading;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using CYRINO.App.Helpers;
using CYRINO.App.Stores;
using CYRINO.App.ViewModels;
using CYRINO.Contracts.Dtos.Settings;
using CYRINO.Contracts.Enums;
using CYRINO.Contracts.Helpers;
using CYRINO.Contracts.Interfaces.IManagers;
using CYRINO.Contracts.Requests.Flex;
using CYRINO.Contracts.Requests.Settings;
using Microsoft.Extensions.Logging;

namespace CYRINO.App.Widgets.Settings;

/// <summary>
/// The settings dialog: a tree of pages, each with tabs of settings, filtered by a
/// search box. Saving can also switch the broker the app connects to.
/// </summary>
public partial class SettingsViewModel : ViewModelBase, IDisposable
{
	private readonly ISettingsManager                  _settingsManager;
	private readonly ICacheManager                   _cacheManager;
	private readonly IFlexImportManager               _flexImportManager;
	private readonly INewsManager                  _newsManager;
	/// <summary>
	/// Optional. Without it SaveAsync never switches brokers, IsLoggedIn is false, the active
	/// broker is taken as BrokerKind.InteractiveBrokers and every capability is offered.
	/// </summary>
	private readonly IConnectionManager?            _connectionManager;
	/// <summary>
	/// Optional. Without it the broker list comes from OnboardingHelpers.Brokers, the
	/// ask-for-broker box starts on, and the remember-broker choice is not written back.
	/// </summary>
	private readonly IOnboardingManager?            _onboardingManager;
	/// <summary>
	/// Optional. Used only to stop the gateway before leaving BrokerKind.InteractiveBrokers, and to
	/// count a running gateway as logged in.
	/// </summary>
	private readonly IGatewayManager?         _gatewayManager;
	private readonly DisplayTimeStore                   _displayTime;
	private readonly UiScaleStore                           _uiScaleStore;
	private readonly GuideSettingViewModel            _flexSetup;
	private readonly TextSettingViewModel           _flexToken;

	private readonly TextSettingViewModel          _flexActivityQuery;

	private readonly TextSettingViewModel          _flexTradeConfirmQuery;

	private readonly ActionSettingViewModel       _flexImport;

	private readonly ChoiceSettingViewModel _marketDataType;

	private readonly ChoiceSettingViewModel            _layoutStyle;

	private readonly ChoiceSettingViewModel _displayTimeZone;

	private readonly ChoiceSettingViewModel _uiScale;
	private readonly TickerSettingsSettingViewModel          _tickerSettings;

	/// <summary>
	/// Holds BrokerOption values; SaveAsync compares the selected option's Kind with the connection
	/// manager's active broker to decide whether to switch.
	/// </summary>
	private readonly ChoiceSettingViewModel                 _broker;

	private readonly CtraderSettingViewModel                 _ctrader;

	private readonly BoolSettingViewModel                   _autoReconnect;

	private readonly NumberSettingViewModel               _heartbeatSeconds;

	private readonly BoolSettingViewModel                     _askForBroker;

	private readonly BoolSettingViewModel                     _stopGatewayOnExit;


	private readonly BoolSettingViewModel           _checkForUpdates;

	private readonly BoolSettingViewModel                   _playFillSound;
	private readonly BoolSettingViewModel            _detailedLogging;

	private readonly BoolSettingViewModel                   _telemetry;

	private readonly BoolSettingViewModel           _detailedTelemetry;

	private readonly BoolSettingViewModel              _calendarNasdaq;

	private readonly BoolSettingViewModel          _calendarWallStreetHorizon;

	private readonly BoolSettingViewModel              _calendarForexFactory;

	private readonly BoolSettingViewModel          _earningsResultsSec;

	private readonly BoolSettingViewModel       _earningsResultsYahoo;

	private readonly BoolSettingViewModel       _earningsResultsNasdaq;

	private readonly BoolSettingViewModel       _earningsHistoryYahoo;


	private readonly BoolSettingViewModel                          _newsFeeds;

	private readonly NumberSettingViewModel                              _newsRetentionDays;

	private readonly ActionSettingViewModel                        _clearNewsArchive;

	private readonly TextSettingViewModel                             _newsAlertKeywords;

	private readonly BoolSettingViewModel                       _newsAlertWatchlist;
	private readonly BoolSettingViewModel                           _newsAlertSound;

	private readonly BoolSettingViewModel                      _cacheEnabled;
	private readonly BoolSettingViewModel                       _cacheChartBars;

	private readonly BoolSettingViewModel                       _cacheContracts;
	private readonly BoolSettingViewModel                    _cacheOptionChains;
	private readonly BoolSettingViewModel                      _cacheExecutions;
	private readonly BoolSettingViewModel                     _cacheSnapshots;
	private readonly BoolSettingViewModel                 _cacheEconomicCalendar;
	private readonly BoolSettingViewModel                      _cacheCalendarEvents;
	private readonly BoolSettingViewModel                      _cacheReleaseStats;
	private readonly NumberSettingViewModel                      _cacheMaxSizeMb;
	private readonly ActionSettingViewModel                      _clearCache;
	private readonly ChoiceSettingViewModel              _chartLiveUpdates;
	private readonly TextSettingViewModel                  _releaseStatsTicker;
	private readonly NumberSettingViewModel             _chartRedrawInterval;

	private readonly NumberSettingViewModel             _chartFootprintImbalance;
	private readonly XAccountsSettingViewModel                     _xAccounts;
	private readonly LicenseSettingViewModel                          _license;

	private readonly ILogger<SettingsViewModel> _logger;

	/// <summary>
	/// Each calendar and earnings source box, paired with its getter on AppSettingsDto and the
	/// value last saved. OnAppSettingsChanged uses the pairs to tell the user's unsaved edits from
	/// changes saved elsewhere.
	/// </summary>
	private readonly IReadOnlyList<SavedSwitch> _sourceSwitches;

	/// <summary>
	/// Builds every setting box first, then reads the stored values into them, then assembles the
	/// page tree and applies the empty search. Some steps depend on this order: RefreshFlexStatus
	/// needs _flexImport, the size refreshes need the clear actions, and ApplySearch needs Pages.
	/// </summary>
	public SettingsViewModel(ISettingsManager settingsManager, ICacheManager cacheManager, IFlexImportManager flexImportManager, INewsManager newsManager,
		IContractManager contractManager, IXAccountManager xAccountManager, ILicenseManager licenseManager, DisplayTimeStore displayTime, UiScaleStore uiScaleStore,
		ILogger<SettingsViewModel> logger, IConnectionManager? connectionManager = null, IOnboardingManager? onboardingManager = null,
		ICtraderLoginManager? ctraderLoginManager = null, IGatewayManager? gatewayManager = null)
	{
		_flexSetup = FlexSetupGuide.Create();
		// The last argument is a normaliser passed with the box: FlexHelpers.NormalizeToken for
		// the token, FlexHelpers.ExtractQueryId for the two query ids.
		_flexToken = new TextSettingViewModel("Flex Web Service token", true, "token from Flex Web Service Configuration",
			"Stored in settings.json on this computer; it can only read reports, not trade. Leave all three empty to turn the import off.",
			"flex token secret", FlexHelpers.NormalizeToken);
		_flexActivityQuery = new TextSettingViewModel("Activity Flex query ID", false, "e.g. 123456",
			"Daily NAV, deposits / withdrawals and trades. Imported back to the account's start once, then daily (it covers through the previous business day).",
			"flex query activity nav history", FlexHelpers.ExtractQueryId);
		_flexTradeConfirmQuery = new TextSettingViewModel("Trade Confirmation Flex query ID (optional)", false, "e.g. 123457",
			"Today's trades, a few minutes after each fill; imported every 5 minutes while the app runs and on F5.",
			"flex query trade confirmation today fills executions", FlexHelpers.ExtractQueryId);
		// The options are the enum's values boxed as object, so Save casts the selected value back
		// to MarketDataType; LayoutStyle below works the same way.
		_marketDataType = new ChoiceSettingViewModel("Market data type", [.. Enum.GetValues<MarketDataType>().Cast<object>()],
			"Delayed still shows live data for instruments you have a subscription for. Applies to new subscriptions.",
			"live frozen delayed quotes subscription");
		_layoutStyle = new ChoiceSettingViewModel("Layout style", [.. Enum.GetValues<LayoutStyle>().Cast<object>()],
			"Cards: widgets are rounded tiles with gaps between them. Flush: widgets fill the window edge to edge, split by thin lines.",
			"theme look appearance rounded corners gaps spacing compact edge");
		_autoReconnect = new BoolSettingViewModel("Reconnect automatically when the connection drops", null, "auto reconnect retry backoff");
		_heartbeatSeconds = new NumberSettingViewModel("Heartbeat interval (seconds)", 2, 60,
			"How often the connection is checked; a missed heartbeat counts as a dropped connection.", "ping keepalive health");
		_askForBroker = new BoolSettingViewModel("Ask for the broker on every start",
			"On, every start opens the broker picker with the last broker preselected. Off (the picker's \"Remember my choice\"), every start opens the broker above's log-in.",
			"broker picker ask choose start launch remember choice");
		_stopGatewayOnExit = new BoolSettingViewModel("Stop IB Gateway when the app closes",
			"Off by default: the Gateway stays logged in between runs and the next start reuses it without logging in again.",
			"login 2fa exit quit close");
		_checkForUpdates = new BoolSettingViewModel("Check for updates",
			"On start and every 5 minutes; a newer version shows in the title bar. Installing always waits for you.",
			"version release upgrade");
		_playFillSound = new BoolSettingViewModel("Play a sound when an order fills",
			"Every new fill (each partial fill too) on any account, from this app or TWS. Fills are checked every 30 seconds, so the sound can come up to that late; those IB replays on connect stay silent.",
			"sound audio beep chime alert notification fill execution trade");
		_detailedLogging = new BoolSettingViewModel("Detailed logging (Debug)",
			"The log file also gets each IB request, throttle waits and expected failures. Applies right away; turn it on to reproduce a problem, then Menu → Export logs… for the report. Account ids, amounts and secrets are masked either way. Files: " + AppPathHelpers.GetLogsDirectory(),
			"log logs logging debug detailed verbose diagnostics troubleshoot bug report file");
		_telemetry = new BoolSettingViewModel("Telemetry",
			"Each second the app writes how busy it was (CPU, memory, garbage collection, how late the UI answered) and what kept it busy (IB messages, widget updates, HTTP requests) to its own files, and marks the moments it spiked. Menu → Open telemetry viewer shows them and copies them for a report. Light; no account ids, amounts or secrets. Files: " + AppPathHelpers.GetTelemetryDirectory(),
			"telemetry performance cpu memory gc lag slow freeze spike profiling diagnostics");
		_detailedTelemetry = new BoolSettingViewModel("Detailed telemetry",
			"Every source in every sample (not only the top ones) and the UI thread probed twice as often. Bigger files; turn it on to chase a slowdown.",
			"telemetry detailed verbose performance cpu lag slow freeze spike profiling");
		_calendarNasdaq = new BoolSettingViewModel("Nasdaq",
			"Earnings dates (with the time and the EPS estimate), ex-dividend dates, splits and economic releases from nasdaq.com's public calendars. No account or setup. Unofficial: Nasdaq may change it without notice.",
			"calendar nasdaq earnings dividends splits economic releases macro source");
		_calendarWallStreetHorizon = new BoolSettingViewModel("IB Wall Street Horizon",
			"Corporate events from IB (earnings, dividends, conferences, meetings …). Needs IB's paid \"Wall Street Horizon Corporate Event Data\" subscription and a connection; without it IB refuses and the calendar says so. Events both sources report are shown once.",
			"calendar wsh wall street horizon ib corporate events subscription source");
		_calendarForexFactory = new BoolSettingViewModel("Forex Factory",
			"Economic releases from forexfactory.com's calendar: currency, impact (low / medium / high, bank holidays), forecast, previous and actual. No account or setup. Unofficial: Forex Factory may change it or turn the app away without notice; then only this week's releases (without actuals) are shown. History and average moves stay with Nasdaq's releases.",
			"calendar forex factory forexfactory ff economic releases macro fx currency impact source");
		_earningsResultsSec = new BoolSettingViewModel("SEC EDGAR results",
			"Earnings rows without a reported EPS show that the results are out as soon as the company files its results 8-K with the SEC, with a link to the filing. Checked every 30 s while results come out.",
			"calendar earnings results sec edgar 8-k filing source");
		_earningsResultsYahoo = new BoolSettingViewModel("Yahoo Finance results",
			"Earnings rows without a reported EPS take the EPS and surprise from Yahoo Finance's earnings calendar. Unofficial: Yahoo may change it without notice.",
			"calendar earnings results yahoo finance eps surprise source");
		_earningsResultsNasdaq = new BoolSettingViewModel("Nasdaq results",
			"Earnings rows without a reported EPS take the EPS and surprise from Nasdaq's earnings calendar of the day.",
			"calendar earnings results nasdaq eps surprise source");
		_earningsHistoryYahoo = new BoolSettingViewModel("Yahoo Finance past earnings",
			"Right-click → History on an earnings row lists the stock's past reports from Yahoo Finance, with the price moves around them from IB. Off: the earnings rows have no History.",
			"calendar earnings history past reports yahoo finance source");
		_newsFeeds = new BoolSettingViewModel("Limitless Workstation",
			"The app's own news, fetched by this computer from public feeds: SEC filings (8-K and a symbol's filings, tagged with tickers), press releases (PR Newswire, Business Wire), the Federal Reserve, BLS releases, FDA, CNBC, MarketWatch, and per-symbol news from Yahoo Finance and Seeking Alpha. No account, no IB connection. SEC, PR Newswire, Fed and BLS are on by default; the unofficial ones only once picked as a chip in a News widget. Each headline links to the story on the web.",
			"news feeds rss sec edgar filings press releases pr newswire business wire fed federal reserve bls fda cnbc marketwatch yahoo seeking alpha source limitlessworkstation");
		_newsRetentionDays = new NumberSettingViewModel("Keep news for (days)", 0, 3650,
			"Every headline the app sees (IB's too) is kept on this computer, so history and search work later and offline. Older days are deleted on start; 0 keeps everything.",
			"news archive history retention days keep delete disk");
		_newsAlertKeywords = new TextSettingViewModel("Keywords", false, "e.g. FDA approval, acquire, guidance",
			"Words or phrases, separated by commas: a headline (or its summary) with any of them, as a whole word, is a match. Matches are marked in News widgets; \"Matches\" there shows only them.",
			"news alert keywords filter words match highlight", null);
		_newsAlertWatchlist = new BoolSettingViewModel("Headlines about a watchlist symbol",
			"A headline about a symbol on any watchlist is a match (SEC filings and press releases are tagged with the tickers they name).",
			"news alert watchlist symbols filter match");
		_newsAlertSound = new BoolSettingViewModel("Play a sound on a matching headline",
			"When a new headline matches (one sound for several at once); not for the backlog a feed lists when the app starts.",
			"news alert sound audio chime notification match keyword");
		_cacheEnabled = new BoolSettingViewModel("Cache data on disk",
			"Keeps data fetched from IB to open things faster and to show the last known values, marked as cached, while IB can't be reached. Off: nothing is read from or written to the cache.",
			"cache offline disk storage");
		_cacheChartBars = new BoolSettingViewModel("Chart bars", "Historical bars: about a minute for intraday charts, 30 minutes for daily and weekly.", "cache history candles historical");
		_cacheContracts = new BoolSettingViewModel("Contract lookups", "Ticker and symbol searches, for 3 days.", "cache symbol ticker search instrument");
		_cacheOptionChains = new BoolSettingViewModel("Option chain structure", "Expirations and strikes, for a day. Prices and greeks are always live.", "cache options strikes expirations");
		_cacheExecutions = new BoolSettingViewModel("Executions", "Fills, for 10 seconds; shown as cached while IB can't be reached.", "cache trades fills");
		_cacheSnapshots = new BoolSettingViewModel("Last-known positions, orders and account",
			"Shown only while disconnected, marked as cached, per account. Never used for orders.",
			"cache snapshot offline positions orders account summary");
		_cacheEconomicCalendar = new BoolSettingViewModel("Economic calendar history",
			"Past days of Nasdaq's economic calendar, for an event's History; past days don't change.",
			"cache economic calendar history releases nasdaq");
		_cacheCalendarEvents = new BoolSettingViewModel("Calendar events",
			"The Calendar widget's last answers, shown at once on start while it fetches again.",
			"cache calendar events earnings dividends economic nasdaq wsh startup");
		_cacheReleaseStats = new BoolSettingViewModel("Economic release price moves",
			"How SPY (or a History window's ticker) moved around past economic releases: the calendar's averages and History's rows, without measuring them again.",
			"cache economic release price moves averages history spy calendar");
		_cacheMaxSizeMb = new NumberSettingViewModel("Maximum cache size (MB)", 10, 10240,
			"Over this, the least recently written entries are deleted.", "cache disk space limit megabytes");
		_chartRedrawInterval = new NumberSettingViewModel("Chart redraw interval (ms)", 250, 5000,
			"Only for the throttled modes: the least time between two redraws of a chart.",
			"chart redraw throttle interval milliseconds refresh");
		_chartFootprintImbalance = new NumberSettingViewModel("Footprint imbalance (%)", 110, 1000,
			"Footprint bars: a cell is highlighted once its volume is at least this share of the cell diagonally opposite — the ask against the bid one price lower (blue, buyers), the bid against the ask one price higher (red, sellers). 300 % is the usual default. Open footprint charts redraw when this changes.",
			"chart footprint imbalance ratio percent diagonal bid ask order flow");
		VisiblePages = new ObservableCollection<SettingsPageViewModel>();

		_logger            = logger;
		_connectionManager = connectionManager;
		_onboardingManager = onboardingManager;
		_gatewayManager    = gatewayManager;

		// Only brokers marked IsAvailable become options. The list comes from the onboarding
		// manager when there is one, else from the static list.
		var brokers = (onboardingManager?.GetBrokers() ?? OnboardingHelpers.Brokers)
			.Where(x => x.IsAvailable)
			.Select(x => new BrokerOption(x.Kind, x.Name))
			.ToList();
		// With no connection manager the dialog behaves as if BrokerKind.InteractiveBrokers is
		// active.
		var activeBroker = connectionManager?.ActiveBroker ?? BrokerKind.InteractiveBrokers;

		// Preselects the option for the active broker, else the first option. With an empty list
		// the value is null, SaveAsync reads a null broker and does not switch.
		_broker = new ChoiceSettingViewModel("Broker", brokers,
			"The broker the app connects to. Save switches to the one picked here and opens its log-in. While connected to the other one it asks first, as switching disconnects it.",
			"broker interactive brokers ib ibkr ctrader ftmo switch change login log in account")
		{
			Value = brokers.FirstOrDefault(x => x.Kind == activeBroker) ?? brokers.FirstOrDefault()
		};
		// Inverse of RememberBroker; Save writes the inverse back. With no onboarding manager
		// RememberBroker counts as false, so the box starts on.
		_askForBroker.Value = !(onboardingManager?.Status.RememberBroker ?? false);
		_ctrader = new CtraderSettingViewModel(ctraderLoginManager, logger, "cTrader ID sign-in",
			"Sign in with your cTrader ID in the browser and pick the account to connect. Sign out forgets the saved sign-in at once; the access itself is revoked in your cTrader ID's settings. Changes here apply at once.",
			"ctrader sign in sign out log in log out token grant cTrader id account ftmo open api app client id secret redirect port");

		// Without a connection every capability is offered.
		var capabilities = connectionManager?.Capabilities ?? ~default(BrokerCapabilities);
		// The saved mode is passed with the capabilities when the offered options are built below.
		var liveMode     = settingsManager.GetAppSettings().ChartLiveUpdateMode;

		// The placeholder is the reference ticker for these capabilities when no ticker is typed.
		// The lambda maps " spy " to "SPY".
		_releaseStatsTicker = new TextSettingViewModel("Release price-move ticker", false, CalendarStatsHelpers.GetReferenceTicker(null, capabilities),
			"The ticker the calendar measures economic releases on: the 15m / 30m averages and History's chart. Empty: SPY with Interactive Brokers, US500 with cTrader. Set your broker's name for an index or pair if it differs (FTMO: e.g. US500.cash, or EURUSD). Each ticker keeps its own averages.",
			"calendar economic release price move averages ticker spy us500 reference instrument history",
			x => x.Trim().ToUpperInvariant());
		_chartLiveUpdates = new ChoiceSettingViewModel("Chart live updates", [.. ChartLiveUpdateOption.GetOffered(capabilities, liveMode)],
			"5-second bars: IB's real-time bars, the chart moves every 5 seconds. Every trade: the last bar also follows each last-trade price (the midpoint for forex), like TWS. Quotes take one market data line per ticker, shared by its charts. Tick-by-tick is IB's own trade-by-trade feed with IB's timestamps; IB allows only 5 at a time (charts of one ticker share one), so further tickers use quotes. Without a free line a chart stays on 5-second bars; the status line shows the source in use. Throttled: redrawn at most once per redraw interval. Tickers listed in Ticker settings use their own mode instead. Open charts reload when this changes.",
			"chart live real-time realtime bars quotes ticks trades update speed refresh line");

		_settingsManager   = settingsManager;
		_cacheManager      = cacheManager;
		_flexImportManager = flexImportManager;
		_newsManager       = newsManager;
		_displayTime       = displayTime;
		_uiScaleStore      = uiScaleStore;

		// Options and the current choice come from the store; Save writes the chosen percent back
		// to it.
		_uiScale = new ChoiceSettingViewModel("UI scale", [.. uiScaleStore.Options],
			"Makes everything in the app bigger or smaller: text, widgets, menus and dialogs, on top of the system's display scaling. Also in the status bar, next to the clock.",
			"ui scale zoom size text font bigger larger smaller small tiny readable dpi")
		{
			Value = uiScaleStore.Selected
		};
		// Both handlers are detached in Dispose, so the stores don't keep this dialog alive after
		// it closes.
		_uiScaleStore.PropertyChanged       += OnUiScaleStoreChanged;
		settingsManager.AppSettingsChanged  += OnAppSettingsChanged;

		// The button runs ImportFlexNow, which saves only the three Flex fields, not the rest of
		// the dialog.
		_flexImport = new ActionSettingViewModel("Flex import", "Save & import now", ImportFlexNow,
			"Saves the three Flex fields right away and imports what is due, plus today's trades. The first import fetches a year at a time back to the account's start (IB allows 10 requests a minute), so it can take a few minutes.",
			"flex import now test status last error");

		// The Flex fields are seeded from their own stored settings, separate from the app
		// settings read below.
		var flex = settingsManager.GetFlexSettings();
		_flexToken.Value             = flex.Token;
		_flexActivityQuery.Value     = flex.ActivityQueryId;
		_flexTradeConfirmQuery.Value = flex.TradeConfirmQueryId;
		// Fills the import status line now; the StatusChanged handler added next keeps it current
		// while the dialog is open.
		RefreshFlexStatus();
		flexImportManager.StatusChanged += OnFlexStatusChanged;

		// Clearing acts right away through the cache manager. RefreshCacheSize below writes the
		// used size into this action's status.
		_clearCache = new ActionSettingViewModel("Cache on disk", "Clear cache", ClearCache,
			"Clearing deletes every cached entry right away; it doesn't wait for Save.",
			"cache clear delete size used disk space");
		_clearNewsArchive = new ActionSettingViewModel("News archive", "Clear news archive", ClearNewsArchive,
			"Deletes every kept headline and article right away; it doesn't wait for Save. The feeds still list their latest items, so a few come back.",
			"news archive clear delete size disk");

		// Read again here, after the Flex and ui-scale setup; every value below comes from this
		// one snapshot.
		var settings  = settingsManager.GetAppSettings();
		var timeZones = TimeZoneOption.CreateAll(settings.DisplayTimeZoneId);

		// Falls back to the first zone when the saved id matches none, so CreateAll must return at
		// least one option.
		_displayTimeZone = new ChoiceSettingViewModel("Time zone", timeZones,
			"Every time the app shows (charts, news, fills, status lines) is in this zone. Exchange time is New York, where US markets trade. Trading days stay counted in New York time whatever is picked here.",
			"time zone clock local exchange new york eastern utc display")
		{
			Value = timeZones.FirstOrDefault(x => x.Id == settings.DisplayTimeZoneId) ?? timeZones[0]
		};

		_marketDataType.Value            = settings.MarketDataType;
		_autoReconnect.Value             = settings.AutoReconnect;
		// Number boxes hold decimals. Save casts them back to int, truncating toward zero and
		// taking null as 0, e.g. 2.9 saves as 2.
		_heartbeatSeconds.Value          = (decimal)settings.HeartbeatSeconds;
		_stopGatewayOnExit.Value         = settings.StopGatewayOnExit;
		_checkForUpdates.Value           = settings.CheckForUpdates;
		_playFillSound.Value             = settings.PlayFillSound;
		_detailedLogging.Value           = settings.DetailedLogging;
		_telemetry.Value                 = settings.Telemetry;
		_detailedTelemetry.Value         = settings.DetailedTelemetry;
		_calendarNasdaq.Value            = settings.CalendarNasdaq;
		_calendarWallStreetHorizon.Value = settings.CalendarWallStreetHorizon;
		_calendarForexFactory.Value      = settings.CalendarForexFactory;
		_earningsResultsSec.Value        = settings.EarningsResultsSec;
		_earningsResultsYahoo.Value      = settings.EarningsResultsYahoo;
		_earningsResultsNasdaq.Value     = settings.EarningsResultsNasdaq;
		_earningsHistoryYahoo.Value      = settings.EarningsHistoryYahoo;

		_sourceSwitches =
		[
			new SavedSwitch(_calendarNasdaq,            x => x.CalendarNasdaq),
			new SavedSwitch(_calendarForexFactory,      x => x.CalendarForexFactory),
			new SavedSwitch(_calendarWallStreetHorizon, x => x.CalendarWallStreetHorizon),
			new SavedSwitch(_earningsResultsSec,        x => x.EarningsResultsSec),
			new SavedSwitch(_earningsResultsYahoo,      x => x.EarningsResultsYahoo),
			new SavedSwitch(_earningsResultsNasdaq,     x => x.EarningsResultsNasdaq),
			new SavedSwitch(_earningsHistoryYahoo,      x => x.EarningsHistoryYahoo)
		];

		// The baseline is taken from the same snapshot that seeded the boxes, so every switch
		// starts as unedited.
		foreach (var s in _sourceSwitches)
			s.Saved = s.Get(settings);

		_newsFeeds.Value             = settings.NewsFeeds;
		_newsRetentionDays.Value     = (decimal)settings.NewsRetentionDays;
		_newsAlertKeywords.Value     = settings.NewsAlertKeywords;
		_newsAlertWatchlist.Value    = settings.NewsAlertWatchlist;
		_newsAlertSound.Value        = settings.NewsAlertSound;
		_layoutStyle.Value           = settings.LayoutStyle;
		_cacheEnabled.Value          = settings.CacheEnabled;
		_cacheChartBars.Value        = settings.CacheChartBars;
		_cacheContracts.Value        = settings.CacheContracts;
		_cacheOptionChains.Value     = settings.CacheOptionChains;
		_cacheExecutions.Value       = settings.CacheExecutions;
		_cacheSnapshots.Value        = settings.CacheSnapshots;
		_cacheEconomicCalendar.Value = settings.CacheEconomicCalendar;
		_cacheCalendarEvents.Value   = settings.CacheCalendarEvents;
		_cacheReleaseStats.Value     = settings.CacheReleaseStats;
		_cacheMaxSizeMb.Value        = (decimal)settings.CacheMaxSizeMb;

		// Finds, among the options actually offered, the one for the saved mode.
		_chartLiveUpdates.Value = ChartLiveUpdateOption.Find([.. _chartLiveUpdates.Options.OfType<ChartLiveUpdateOption>()], settings.ChartLiveUpdateMode);

		_chartRedrawInterval.Value     = (decimal)settings.ChartRedrawIntervalMs;
		// A null stored ticker is shown as an empty box.
		_releaseStatsTicker.Value      = settings.ReleaseStatsTicker ?? string.Empty;
		_chartFootprintImbalance.Value = (decimal)settings.ChartFootprintImbalancePercent;

		// Gets the same capabilities as the global chart option so per-ticker modes are offered on
		// the same terms.
		_tickerSettings = new TickerSettingsSettingViewModel(contractManager, settings.TickerSettings, _logger, "Chart live updates per ticker",
			"Charts of a listed ticker use its mode instead of Charts › Chart live updates; every other ticker keeps that one. Each contract is its own entry, so an option is set apart from its underlying (pick it from the recent tickers once it has been charted). Typical use: tick-by-tick for the few tickers you trade, as IB allows only 5 tick-by-tick streams; all charts of one ticker share one. Charts of a changed ticker reload on Save.",
			"ticker symbol contract per ticker override chart live real-time tick-by-tick quotes bars mode option",
			capabilities);

		// Sets the redraw box's enabled state for the initial choice, and again on every later
		// change of the choice. A change of the interval value itself does not re-run it.
		UpdateChartRedrawInterval();
		_chartLiveUpdates.PropertyChanged += (_, e) =>
		{
			// Other property notifications of the choice box are ignored.
			if (e.PropertyName == nameof(ChoiceSettingViewModel.Value))
				UpdateChartRedrawInterval();
		};

		// Fills both "MB used" status lines when the dialog opens.
		RefreshCacheSize();
		RefreshNewsArchiveSize();

		// The login-window option is offered only where XLoginDialog reports it is supported.
		_xAccounts = new XAccountsSettingViewModel(xAccountManager, displayTime, _logger, "X (Twitter)",
			"Posts of the X accounts you add here, in News widgets as one chip per account (@handle): live, history, the whole post with its repost or quote, and Linked mode by $TICKER cashtags. The app reads x.com's own web API with your X session, the way x.com's page does: unofficial and against X's terms, so X may lock the account, and it stops working when X changes its site (Settings shows it). It only reads (profiles and timelines); it never posts, likes, follows or sends messages. The session cookies are kept in settings.json on this computer, in plain text like the Flex token; Disconnect deletes them. Changes here apply at once.",
			"x twitter tweets posts social accounts handle follow login session cookie auth_token ct0 cashtag news source")
		{
			CanUseLoginWindow = CYRINO.App.Widgets.XLogin.XLoginDialog.IsSupported
		};
		// The day count in the text is GracePeriod's TotalDays cast to int, so a grace period of
		// 7.9 days would read 7.
		_license = new LicenseSettingViewModel(licenseManager, displayTime, _logger, "Subscription",
			$"A monthly subscription, sold through Polar. The key is checked at start and every 6 hours; without a connection the app keeps working for {(int)CYRINO.Contracts.Constants.LicenseConstants.GracePeriod.TotalDays} days after the last successful check. A fixed-term key works the same until its expiry (shown here), then ends; it can't be extended, and a subscription key can be entered over it. A license that ends never stops the app while it runs: it asks for a key on the next start. The key is kept on this computer only (encrypted on Windows, readable only by you elsewhere) and never logged. Changes here apply at once.",
			"license licence key subscription polar activate deactivate machine computer billing renew portal fixed term expiry expires");

		// Each page takes a title, its tabs and its child pages, with null where it has none.
		// Grouping pages such as "General" and "Widgets" have children only, and leaf pages have
		// tabs only. FindPage and IsVisible walk this tree.
		Pages =
		[
			new SettingsPageViewModel("General", null,
			[
				new SettingsPageViewModel("Updates",    [new SettingsTabViewModel("Updates",   [_checkForUpdates])], null),
				new SettingsPageViewModel("Time zone",  [new SettingsTabViewModel("Time zone", [_displayTimeZone])], null),
				new SettingsPageViewModel("Appearance", [new SettingsTabViewModel("Layout",    [_uiScale, _layoutStyle])], null),
				new SettingsPageViewModel("Logs",
				[
					new SettingsTabViewModel("Log file",  [_detailedLogging]),
					new SettingsTabViewModel("Telemetry", [_telemetry, _detailedTelemetry])
				], null)
			]),
			new SettingsPageViewModel("Connection",
			[
				new SettingsTabViewModel("Broker",    [_broker, _askForBroker]),
				new SettingsTabViewModel("Reconnect", [_autoReconnect, _heartbeatSeconds])
			],
			[
				new SettingsPageViewModel("Interactive Brokers",
				[
					new SettingsTabViewModel("IB Gateway",  [_stopGatewayOnExit]),
					new SettingsTabViewModel("Market data", [_marketDataType])
				],
				[
					new SettingsPageViewModel("Account history",
						[new SettingsTabViewModel("IB Flex", [_flexSetup, _flexToken, _flexActivityQuery, _flexTradeConfirmQuery, _flexImport])], null)
				]),
				new SettingsPageViewModel("cTrader", [new SettingsTabViewModel("Sign-in", [_ctrader])], null)
			]),
			new SettingsPageViewModel("Widgets", null,
			[
				new SettingsPageViewModel("Alerts", [new SettingsTabViewModel("Fills", [_playFillSound])], null),
				new SettingsPageViewModel("Calendar",
				[
					new SettingsTabViewModel("Sources",             [_calendarNasdaq, _calendarForexFactory, _calendarWallStreetHorizon]),
					new SettingsTabViewModel("Earnings data",       [_earningsResultsSec, _earningsResultsYahoo, _earningsResultsNasdaq, _earningsHistoryYahoo]),
					new SettingsTabViewModel("Release price moves", [_releaseStatsTicker])
				], null),
				new SettingsPageViewModel("Charts",
				[
					new SettingsTabViewModel("Live updates", [_chartLiveUpdates, _chartRedrawInterval]),
					new SettingsTabViewModel("Footprint",    [_chartFootprintImbalance])
				],
				[
					new SettingsPageViewModel("Ticker settings", [new SettingsTabViewModel("Live updates", [_tickerSettings])], null)
				]),
				new SettingsPageViewModel("News",
				[
					new SettingsTabViewModel("Sources", [_newsFeeds]),
					new SettingsTabViewModel("Alerts",  [_newsAlertKeywords, _newsAlertWatchlist, _newsAlertSound]),
					new SettingsTabViewModel("Archive", [_newsRetentionDays, _clearNewsArchive])
				],
				[
					new SettingsPageViewModel("X accounts", [new SettingsTabViewModel("X", [_xAccounts])], null)
				])
			]),
			new SettingsPageViewModel("License", [new SettingsTabViewModel("License", [_license])], null),
			new SettingsPageViewModel("Cache",
			[
				new SettingsTabViewModel("Cache", [_cacheEnabled, _cacheChartBars, _cacheContracts, _cacheOptionChains, _cacheExecutions,
					_cacheSnapshots, _cacheEconomicCalendar, _cacheCalendarEvents, _cacheReleaseStats]),
				new SettingsTabViewModel("Disk",  [_cacheMaxSizeMb, _clearCache])
			], null)
		];

		// SearchText is still null here, so this fills VisiblePages from the unfiltered tree and
		// selects the first page.
		ApplySearch();
	}

	/// <summary>
	/// Asks the user to confirm: title, heading, message and the confirming button's text;
	/// true to go on.
	/// </summary>
	public Func<string, string, string, string, Task<bool>>? Confirm { get; set; }

	/// <summary>
	/// The broker this dialog switched to on saving; null when it didn't switch.
	/// </summary>
	public BrokerKind? SwitchedBroker { get; private set; }

	/// <summary>
	/// Returns false when the user declines the switch, when Save fails, or when switching throws;
	/// ErrorMessage is set in the last two cases. Settings are written before any switch starts, so
	/// a failed switch still leaves them saved.
	/// </summary>
	public async Task<bool> SaveAsync()
	{
		// Null when no broker option is selected.
		var broker = (_broker.Value as BrokerOption)?.Kind;
		// A switch needs a connection manager, a selected broker and one other than the active
		// broker.
		bool switching = _connectionManager != null && broker.HasValue && broker != _connectionManager.ActiveBroker;

		// Remembered before switching, since ActiveBroker changes once the switch runs.
		var from = _connectionManager?.ActiveBroker;

		// Switching while connected drops the connection, so the user is asked first.
		if (switching && IsLoggedIn)
		{
			// from has a value here because switching required a connection manager, and broker
			// has one because switching required HasValue.
			string loggingOut = BrokerCapabilityHelpers.GetBrokerName(from!.Value);
			string switchTo   = BrokerCapabilityHelpers.GetBrokerName(broker!.Value);

			// With no Confirm delegate set, the switch counts as declined and nothing is saved.
			if (Confirm is null || !(await Confirm("Switch broker", $"Switch to {switchTo}?", $"This logs out of {loggingOut}, then opens {switchTo}'s log-in.", "Log out and switch")))
				return false;
		}

		// Saving comes before switching, so a refused save leaves the broker unchanged.
		if (!Save())
			return false;

		// Without a switch, a successful save ends here with SwitchedBroker left null.
		if (!switching)
			return true;

		try
		{
			// IB Gateway of the previous broker is stopped first.
			if (from == BrokerKind.InteractiveBrokers && _gatewayManager != null)
				await _gatewayManager.StopAsync();

			// The gateway stop and the switch are awaited in order, so the old broker is shut down
			// before the new connection is made.
			await _connectionManager!.SwitchBrokerAsync(new CYRINO.Contracts.Requests.Connection.SwitchBrokerRequest { Broker = broker!.Value });
			
			// Records the new broker with the onboarding manager when one exists.
			_onboardingManager?.ChooseBroker(new CYRINO.Contracts.Requests.Onboarding.ChooseBrokerRequest { Broker = broker.Value });

			// Set only after both calls return, so callers reading it know the switch went
			// through.
			SwitchedBroker = broker;

			return true;
		}
		catch (Exception ex)
		{
			// The settings were already saved by this point, but the call still returns false and
			// shows the error.
			_logger.LogCaught(ex);
			ErrorMessage = ErrorMessageHelpers.ToUserMessage(ex);

			return false;
		}
	}
	/// <summary>Whether the active broker is logged in, or, for Interactive Brokers, IB Gateway is running.</summary>
	private bool IsLoggedIn
	{
		get
		{
			// Null without a connection manager, and then none of the states below match.
			var connection = _connectionManager?.Status.State;
			// Connected, Syncing and CryptoUnavailable all count as logged in.
			if (connection is ConnectionState.Connected or ConnectionState.Syncing or ConnectionState.CryptoUnavailable) return true;

			// For BrokerKind.InteractiveBrokers, any gateway state other than Stopped or Failed
			// also counts, so a running gateway alone triggers the confirmation.
			if (_connectionManager?.ActiveBroker == BrokerKind.InteractiveBrokers && _gatewayManager?.Status.State is { } gateway)
				return gateway is not (GatewayState.Stopped or GatewayState.Failed);

			return false;
		}
	}

	/// <summary>
	/// The whole tree, fixed after construction; searching never changes it.
	/// </summary>
	public IReadOnlyList<SettingsPageViewModel> Pages { get; }

	/// <summary>
	/// The top-level pages that pass the current search, rebuilt by ApplySearch.
	/// </summary>
	public ObservableCollection<SettingsPageViewModel> VisiblePages { get; }

	/// <summary>
	/// Each change runs ApplySearch through the generated OnSearchTextChanged hook.
	/// </summary>
	[ObservableProperty]
	public partial string?   SearchText  { get; set; }

	/// <summary>
	/// The node selected in the tree; OnSelectedNodeChanged moves SelectedPage to that node's
	/// FirstPage.
	/// </summary>
	[ObservableProperty]
	public partial SettingsPageViewModel?  SelectedNode  { get; set; }

	/// <summary>
	/// The page whose tabs are shown. Changing it also raises HasPage.
	/// </summary>
	[ObservableProperty]
	[NotifyPropertyChangedFor(nameof(HasPage))]
	public partial SettingsPageViewModel? SelectedPage { get; set; }

	public bool HasPage => SelectedPage != null;

	/// <summary>
	/// Not an observable property itself, so ApplySearch raises its change by hand after rebuilding
	/// VisiblePages.
	/// </summary>
	public bool HasNoResults
		=> VisiblePages.Count == 0;

	[ObservableProperty]
	public partial string? ErrorMessage { get; set; }

	/// <summary>
	/// Opens the page with this title. The search is cleared so the page is shown.
	/// </summary>
	public void ShowPage(string title)
	{
		// Clearing the search runs ApplySearch at once when a filter was set, so every top-level
		// page is visible again before the selection moves.
		SearchText = null;

		// Searches the whole tree, not only VisiblePages; an unknown title leaves the selection as
		// it was.
		var page = FindPage(Pages, title);
		if (page == null) return;

		// Setting the node already selects its FirstPage through OnSelectedNodeChanged. The next
		// line sets it again for the case where the node was already selected and no change hook
		// ran.
		SelectedNode = page;
		SelectedPage = page.FirstPage;
	}

	/// <summary>
	/// Depth-first and parent before children; the first title match wins, so a page would shadow a
	/// deeper page with the same title.
	/// </summary>
	private static SettingsPageViewModel? FindPage(IEnumerable<SettingsPageViewModel> pages, string title)
	{
		foreach (var page in pages)
		{
			if (page.Title == title) return page;
			if (FindPage(page.Children, title) is { } found) return found;
		}

		return null;
	}

	public void Dispose()
	{
		// Detaches the three handlers added in the constructor and disposes the two child view
		// models built there.
		_flexImportManager.StatusChanged -= OnFlexStatusChanged;
		_uiScaleStore.PropertyChanged    -= OnUiScaleStoreChanged;
		_settingsManager.AppSettingsChanged -= OnAppSettingsChanged;
		_xAccounts.Dispose(); _license.Dispose();
	}

	/// <summary>The scale was changed elsewhere: show it.</summary>
	private void OnUiScaleStoreChanged(object? sender, System.ComponentModel.PropertyChangedEventArgs e)
	{
		// Only a Percent change is mirrored; Selected is read after the store has updated.
		if (e.PropertyName == nameof(UiScaleStore.Percent)) _uiScale.Value = _uiScaleStore.Selected;
	}

	private void OnAppSettingsChanged(AppSettingsDto settings)
	{
		// A source switch still at the value last saved follows the new one;
		// one changed here keeps its change.
		Dispatcher.UIThread.Post(() =>
		{
			// For example, if the first switch was saved as true and the user unchecked it here,
			// an event still carrying true leaves the box unchecked. An event carrying false sets
			// the box to false. Either way the new value becomes the baseline, and an event raised
			// by this dialog's own Save moves the baseline to what was just saved.
			foreach (var s in _sourceSwitches)
			{
				bool value = s.Get(settings);

				if (value != s.Saved)
					s.Box.Value = value;

				s.Saved = value;
			}
		});
	}


	/// <summary>Writes every field of the dialog; false (with ErrorMessage set) when the settings are refused.</summary>
	private bool Save()
	{
		// The app settings, the Flex settings, the remember-broker flag and the UI scale are
		// written in that order. An exception at any step stops the later ones and is shown
		// through ErrorMessage.
		try
		{
			// Boxed choices are cast back to their enums, and number boxes are truncated to int
			// with null taken as 0. A missing live-update choice saves as
			// ChartLiveUpdateMode.Auto.
			_settingsManager.SaveAppSettings(new SaveAppSettingsRequest
			{
				MarketDataType                 = (MarketDataType)_marketDataType.Value!,
				AutoReconnect                  = _autoReconnect.Value,
				HeartbeatSeconds               = (int)(_heartbeatSeconds.Value ?? 0),
				StopGatewayOnExit              = _stopGatewayOnExit.Value,
				CheckForUpdates                = _checkForUpdates.Value,
				CacheEnabled                   = _cacheEnabled.Value,
				CacheChartBars                 = _cacheChartBars.Value,
				CacheContracts                 = _cacheContracts.Value,
				CacheOptionChains              = _cacheOptionChains.Value,
				CacheExecutions                = _cacheExecutions.Value,
				CacheSnapshots                 = _cacheSnapshots.Value,
				CacheEconomicCalendar          = _cacheEconomicCalendar.Value,
				CacheCalendarEvents            = _cacheCalendarEvents.Value,
				CacheReleaseStats              = _cacheReleaseStats.Value,
				CacheMaxSizeMb                 = (int)(_cacheMaxSizeMb.Value ?? 0),
				LayoutStyle                    = (LayoutStyle)_layoutStyle.Value!,
				ChartLiveUpdateMode            = SelectedChartLiveUpdateMode,
				ChartRedrawIntervalMs          = (int)(_chartRedrawInterval.Value ?? 0),
				ChartFootprintImbalancePercent = (int)(_chartFootprintImbalance.Value ?? 0),
				DisplayTimeZoneId              = (_displayTimeZone.Value as TimeZoneOption)?.Id!,
				ReleaseStatsTicker             = _releaseStatsTicker.Value!,
				TickerSettings                 = _tickerSettings.ToDtos(),
				PlayFillSound                  = _playFillSound.Value,
				CalendarNasdaq                 = _calendarNasdaq.Value,
				CalendarWallStreetHorizon      = _calendarWallStreetHorizon.Value,
				CalendarForexFactory           = _calendarForexFactory.Value,
				EarningsResultsSec             = _earningsResultsSec.Value,
				EarningsResultsYahoo           = _earningsResultsYahoo.Value,
				EarningsResultsNasdaq          = _earningsResultsNasdaq.Value,
				EarningsHistoryYahoo           = _earningsHistoryYahoo.Value,
				NewsFeeds                      = _newsFeeds.Value,
				NewsRetentionDays              = (int)(_newsRetentionDays.Value ?? 0),
				NewsAlertKeywords              = _newsAlertKeywords.Value ?? string.Empty,
				NewsAlertWatchlist             = _newsAlertWatchlist.Value,
				NewsAlertSound                 = _newsAlertSound.Value,
				Telemetry                      = _telemetry.Value,
				DetailedLogging                = _detailedLogging.Value,
				DetailedTelemetry              = _detailedTelemetry.Value
			});
			_settingsManager.SaveFlexSettings(GetFlexRequest());
			// Stores the inverse of the ask box, the reverse of how the constructor seeded it.
			_onboardingManager?.SetRememberBroker(!_askForBroker.Value);
			// Skipped when no scale option is selected. Setting Percent raises the store's
			// PropertyChanged, which OnUiScaleStoreChanged reflects back into _uiScale.
			if (_uiScale.Value is UiScaleOption scale) _uiScaleStore.Percent = scale.Percent;
			// A successful save clears any error left from an earlier attempt.
			ErrorMessage = null;
			return true;
		}
		catch (Exception ex)
		{
			_logger.LogCaught(ex);
			ErrorMessage = ErrorMessageHelpers.ToUserMessage(ex);
			return false;
		}
	}

	/// <summary>
	/// Acts immediately, without Save, then re-reads the size so the status shows the emptied
	/// cache.
	/// </summary>
	private void ClearCache()
	{
		_cacheManager.Clear();
		RefreshCacheSize();
	}

	private void ClearNewsArchive()
	{
		_newsManager.ClearArchive();
		RefreshNewsArchiveSize();
	}

	/// <summary>
	/// Bytes are shown as mebibytes with one decimal: 1,572,864 bytes reads "1.5 MB used".
	/// </summary>
	private void RefreshCacheSize()
		=> _clearCache.Status = $"{_cacheManager.GetSizeBytes() / (1024.0 * 1024.0):0.0} MB used";

	private void RefreshNewsArchiveSize()
		=> _clearNewsArchive.Status = $"{_newsManager.GetArchiveSizeBytes() / (1024.0 * 1024.0):0.0} MB used";

	/// <summary>
	/// Reads the three Flex boxes as they are now; Save and ImportFlexNow both send this request.
	/// </summary>
	private SaveFlexSettingsRequest GetFlexRequest()
		=> new()
		{
			Token              = _flexToken.Value,
			ActivityQueryId    = _flexActivityQuery.Value,
			TradeConfirmQueryId = _flexTradeConfirmQuery.Value
		};

	private void ImportFlexNow()
	{
		// The import reads the saved fields, so the typed ones go in first.
		try
		{
			// A refused save shows the error and returns before the import starts, leaving the
			// busy flag and status untouched.
			_settingsManager.SaveFlexSettings(GetFlexRequest());
			ErrorMessage = null;
		}
		catch (Exception ex)
		{
			_logger.LogCaught(ex);
			ErrorMessage = ErrorMessageHelpers.ToUserMessage(ex);
			
			return;
		}

		// Marked busy before the background work starts, so the button reflects the request at
		// once.
		_flexImport.IsBusy = true;
		_flexImport.Status = "Starting the import…";

		// The import runs on the thread pool. The continuation runs however the task ends,
		// completed or faulted, and posts RefreshFlexStatus to the UI thread, which resets IsBusy
		// from the manager's own status.
		_ = Task.Run(() => _flexImportManager.ImportNowAsync()).ContinueWith(_ => Dispatcher.UIThread.Post(RefreshFlexStatus));
	}

	/// <summary>
	/// The manager's event is handled by posting the refresh to the UI thread, where the status box
	/// can be changed.
	/// </summary>
	private void OnFlexStatusChanged()
		=> Dispatcher.UIThread.Post(RefreshFlexStatus);

	private void RefreshFlexStatus()
	{
		// The status line and the busy flag both come from one status read, with times shown in
		// the display zone.
		var status = _flexImportManager.GetStatus();

		_flexImport.Status = FlexStatusHelpers.Describe(status, _displayTime.Zone, _displayTime.Now);
		_flexImport.IsBusy = status.IsRunning;
	}

	/// <summary>
	/// Falls back to ChartLiveUpdateMode.Auto when nothing, or some other kind of option, is
	/// selected.
	/// </summary>
	private ChartLiveUpdateMode SelectedChartLiveUpdateMode
		=> (_chartLiveUpdates.Value as ChartLiveUpdateOption)?.Mode ?? ChartLiveUpdateMode.Auto;

	/// <summary>
	/// The redraw box is enabled only when GetRedrawInterval returns more than zero for the chosen
	/// mode and the typed interval, with null taken as 0.
	/// </summary>
	private void UpdateChartRedrawInterval()
		=> _chartRedrawInterval.IsEnabled = ChartLiveUpdateHelpers.GetRedrawInterval(SelectedChartLiveUpdateMode, (int)(_chartRedrawInterval.Value ?? 0)) > TimeSpan.Zero;

	private void ApplySearch()
	{
		// VisiblePages is rebuilt from scratch on every search.
		VisiblePages.Clear();

		foreach (var page in Pages)
		{
			// Each top-level page's Filter decides whether it matches; a page that doesn't match
			// is left out with its whole subtree.
			if (page.Filter(SearchText, false))
				VisiblePages.Add(page);
		}

		// Raised after the rebuild, since HasNoResults is computed from VisiblePages.
		OnPropertyChanged(nameof(HasNoResults));

		// Keep the shown page while it matches, else the first that does.
		if (SelectedPage is { VisibleTabs.Count: > 0 } current && IsVisible(current))
			return;

		// The first visible top-level page that has a FirstPage. When nothing matches this is
		// null, which clears both selections and makes HasPage false.
		var first = VisiblePages.Select(x => x.FirstPage).FirstOrDefault(x => x != null);
		// A non-null node also sets SelectedPage through OnSelectedNodeChanged. For null the hook
		// does nothing, so the next line is what clears SelectedPage.
		SelectedNode = first;
		SelectedPage = first;
	}

	/// <summary>
	/// A page is visible only if every level above it is. For example, "Ticker settings" must be in
	/// Charts' VisibleChildren, Charts in Widgets' VisibleChildren, and Widgets in VisiblePages.
	/// </summary>
	private bool IsVisible(SettingsPageViewModel page)
	{
		var parent = page.Parent;
		if (parent == null) return VisiblePages.Contains(page);
		return parent.VisibleChildren.Contains(page) && IsVisible(parent);
	}

	/// <summary>
	/// Generated hook: every change of SearchText, including the clear in ShowPage, refilters the
	/// tree.
	/// </summary>
	partial void OnSearchTextChanged(string? value)
		=> ApplySearch();

	/// <summary>
	/// A null node, as when the tree selection is cleared, leaves SelectedPage as it was.
	/// </summary>
	partial void OnSelectedNodeChanged(SettingsPageViewModel? value)
	{
		if (value != null)
			SelectedPage = value.FirstPage;
	}

	/// <summary>A source switch and the value last saved for it.</summary>
	private sealed class SavedSwitch
	{
		/// <summary>
		/// Box is the dialog's switch, Get reads the same switch from an AppSettingsDto, and Saved
		/// is the baseline OnAppSettingsChanged compares against.
		/// </summary>
		public SavedSwitch(BoolSettingViewModel box, Func<AppSettingsDto, bool> get)
		{
			Box = box;
			Get = get;
		}

		public BoolSettingViewModel Box { get; }

		public Func<AppSettingsDto, bool> Get { get; }

		/// <summary>
		/// Starts from the constructor's snapshot and follows each later AppSettingsChanged event.
		/// </summary>
		public bool Saved { get; set; }
	}
}
