/*
 * Main is the process entry point. It either hands off to the telemetry viewer or runs the trading
 * app. For the app, it moves old app data into the new folder and sets up Serilog. It then builds
 * a generic host whose container holds every manager, repository, API client, store and view
 * model. It starts the host's background services and then blocks in the Avalonia desktop lifetime
 * until the window closes. After that, ShutdownAsync stops the background services, disconnects
 * from IB and optionally stops the Gateway, all within a timeout. The static Services property
 * publishes the built container before the UI starts, and startup timing marks are recorded along
 * the way.
 */
using Avalonia;
using CYRINO.App.Logging;
using CYRINO.App.Services;
using CYRINO.App.Shell;
using CYRINO.App.Stores;
using CYRINO.App.ViewModels;
using CYRINO.App.Widgets.ConnectionBar;
using CYRINO.App.Widgets.CtraderLogin;
using CYRINO.App.Widgets.Gateway;
using CYRINO.App.Widgets.License;
using CYRINO.App.Widgets.LogExport;
using CYRINO.App.Widgets.Onboarding;
using CYRINO.App.Widgets.PatchNotes;
using CYRINO.App.Widgets.PriceAlerts;
using CYRINO.App.Widgets.Settings;
using CYRINO.App.Workspace;
using CYRINO.Cnn;
using CYRINO.Community;
using CYRINO.Contracts.Constants;
using CYRINO.Contracts.Enums;
using CYRINO.Contracts.Helpers;
using CYRINO.Contracts.Interfaces.IApiClients;
using CYRINO.Contracts.Interfaces.ICalendarSources;
using CYRINO.Contracts.Interfaces.IEarningsResultSources;
using CYRINO.Contracts.Interfaces.IManagers;
using CYRINO.Contracts.Interfaces.INewsSources;
using CYRINO.Contracts.Interfaces.IProcesses;
using CYRINO.Contracts.Interfaces.IRepositories;
using CYRINO.Contracts.Interfaces.ITelemetry;
using CYRINO.Contracts.Telemetry;
using CYRINO.Ctrader;
using CYRINO.Ctrader.Auth;
using CYRINO.Ctrader.Transport;
using CYRINO.Domain.Brokers;
using CYRINO.Domain.CalendarSources;
using CYRINO.Domain.Managers;
using CYRINO.Domain.NewsSources;
using CYRINO.Feeds;
using CYRINO.ForexFactory;
using CYRINO.Ibkr;
using CYRINO.Ibkr.Flex;
using CYRINO.Ibkr.Gateway;
using CYRINO.Indicators.Scripting;
using CYRINO.Nasdaq;
using CYRINO.Polar;
using CYRINO.Repository.Repositories;
using CYRINO.Sec;
using CYRINO.TelemetryViewer;
using CYRINO.X;
using CYRINO.Yahoo;
using DrabeTia.DependencyInjection;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;
using Serilog;
using System;
using System.Diagnostics;
using System.Linq;
using System.Threading.Tasks;
using TradingPageViewModel = CYRINO.App.Pages.TradingPage.TradingPageViewModel;

namespace CYRINO.App;

/// <summary>
/// Every member is static: Main drives the process and BuildHost assembles the container it runs.
/// </summary>
public class Program
{
    /// <summary>
    /// Assigned once, from the built host, before host.Start and before Avalonia runs. It stays
    /// null when the telemetry viewer branch returns early, and whenever BuildAvaloniaApp is used
    /// without going through Main.
    /// </summary>
    public static IServiceProvider? Services { get; private set; }

    /// <summary>
    /// Puts the main thread in a single-threaded COM apartment, which Windows UI features such as
    /// the OLE clipboard and drag-and-drop require.
    /// </summary>
    [STAThread]
    public static void Main(string[] args)
    {
        // The startup-time budget starts the instant the process begins: stopwatch and (where the OS
        // exposes it) the real process age, before logging is wired up.
        var processStart = Stopwatch.GetTimestamp();
        // Read straight after the stopwatch timestamp, so both readings describe the same moment;
        // a null here leaves the stopwatch as the only measure of startup time.
        var processAge = GetProcessAge();

        // The flag must match an argument exactly. Every copy of it is removed and the rest are
        // forwarded, so ["--telemetry-viewer", "x"] becomes ["x"]. This branch returns before the
        // data migration, logging and host setup, so none of the finally block's shutdown logging
        // runs.
        if (args.Contains("--telemetry-viewer"))
        {
            // ViewerProgram.Run is given only the remaining arguments; the app's own host and
            // Services are never built on this path.
            ViewerProgram.Run(args.Where(x => x != "--telemetry-viewer").ToArray());
            return;
        }

        // Before anything else reads settings or traces: bring forward any data the app left in the old
        // folder, or note a failure so it can be logged once logging is up.
        var appDataMigration = AppPathHelpers.MigrateLegacyAppDataDirectory(
            AppPathHelpers.GetRenamedAppDataDirectory(),
            AppPathHelpers.GetLegacyAppDataDirectory());

        // Logging is the very first thing configured, so any failure from this point on is recorded.
        AppLogging.Configure();
        // Registered right after Configure so that an unhandled exception anywhere later,
        // including during the migration report and host build, reaches the configured sinks.
        AppLogging.RegisterCrashHandlers();
        // The migration ran before logging existed, so its result and any exception were held
        // until now and are written once here.
        AppLogging.WriteAppDataMigration(appDataMigration.Result, appDataMigration.Exception);

        // Becomes true only when the shutdown sequence finishes within the timeout. It stays false
        // when the app throws or shutdown overruns, and that value is what WriteShutdown receives.
        var appExited = false;

        try
        {
            // Before any broker connects: clean up the legacy IBC folder.
            using (var migrationLoggerFactory = new Serilog.Extensions.Logging.SerilogLoggerFactory(Log.Logger))
                LegacyIbcCleanup.Run(migrationLoggerFactory.CreateLogger(typeof(LegacyIbcCleanup).FullName!));

            // The host resolves the app's dependency graph and runs the background services; the UI
            // itself runs under the Avalonia classic-desktop lifetime.
            using var host = BuildHost(args);
            // Published before hosted services start and before the UI runs, so anything started
            // afterwards can read the container through Program.Services.
            Services = host.Services;
            // The singleton container hands back the same StartupTimingManager instance registered
            // in BuildHost, so all marks go into one timeline.
            var startupTiming = host.Services.GetRequiredService<IStartupTimingManager>();
            // Begin receives the timestamp and process age captured at the top of Main. The budget
            // therefore includes the data migration, logging setup and host build that happened
            // before this call.
            startupTiming.Begin(processStart, processAge);
            startupTiming.Mark("host built");

            // Written once the container exists, because the header is built from the service
            // provider.
            AppLogging.WriteStartupHeader(host.Services);

            // Start blocks until the StartAsync of every hosted service registered in BuildHost
            // has returned; only then is the next timing mark taken.
            host.Start();
            startupTiming.Mark("background services started");

            // Blocks on this thread until the Avalonia desktop lifetime ends. Afterwards, Task.Run
            // moves the async shutdown onto the thread pool so its awaits do not need this blocked
            // thread. If ShutdownAsync faults within the timeout, Wait throws an
            // AggregateException, which the catch below logs. If the timeout passes first, Wait
            // returns false and Main carries on.
            BuildAvaloniaApp().StartWithClassicDesktopLifetime(args);

            // The Avalonia window has closed. Shut down in order, giving the whole shutdown the same
            // timeout the background services get when the host stops normally.
            appExited = Task.Run(() => ShutdownAsync(host)).Wait(AppConstants.ShutdownTimeout);
        }
        catch (Exception ex)
        {
            // Logged against Program before rethrowing, so the failure is recorded even though the
            // exception still ends the process.
            Log.ForContext<Program>().Fatal(ex, "The app failed");
            // Rethrowing with a bare throw keeps the original stack trace, and the finally block
            // still runs first.
            throw;
        }
        finally
        {
            // Runs on every path after the telemetry branch: normal exit, timed-out shutdown and
            // failure. The flag tells these apart only as finished within the timeout or not.
            AppLogging.WriteShutdown(appExited);
            // Called last so the shutdown entry written just above is flushed to the sinks before
            // the process ends.
            Log.CloseAndFlush();
        }
    }

    /// <summary>
    /// How long the process had been alive when this code ran, or null where the OS won't say.
    /// </summary>
    private static TimeSpan? GetProcessAge()
    {
        // Reading the process start time can throw on some platforms or when access is refused.
        // Only the three exception types in the filter are turned into null; any other exception
        // propagates out of Main.
        try
        {
            // The Process object wraps an OS handle, and the using releases it as soon as the age
            // is read.
            using var process = Process.GetCurrentProcess();
            // Both sides are local wall-clock times. For example, a process started at
            // 10:00:00.000 and read at 10:00:01.250 gives an age of 1.25 s.
            var age = DateTime.Now - process.StartTime;
            // A wall-clock change can put the start time after the current time. A negative result
            // is treated like an unknown age instead of being passed on as a negative budget.
            return age >= TimeSpan.Zero ? age : null;
        }
        catch (Exception e) when (e is InvalidOperationException or NotSupportedException or System.ComponentModel.Win32Exception)
        {
            // Access denied or process exited — the stopwatch alone still bounds the budget.
            return null;
        }
    }

    /// <summary>
    /// Shutdown in dependency order: stop the background services, disconnect from IB, and only stop the
    /// managed Gateway afterwards, so the Gateway close doesn't surface as a connection error. The managed
    /// Gateway is also left running while an update install is in flight.
    /// </summary>
    private static async Task ShutdownAsync(IHost host)
    {
        var logger = Log.ForContext<Program>();

        logger.Information("Shutting down: stopping background services");
        // Stops the host's hosted services first, so none of them is still running while the
        // broker connection below is taken down.
        await host.StopAsync();

        logger.Information("Shutting down: disconnecting from IB");
        // Resolved from the same singleton container, so this disconnects the ConnectionManager
        // instance the app used during the session.
        await host.Services.GetRequiredService<IConnectionManager>().ShutdownAsync();

        // This check comes after the IB disconnect. During an update install the connection is
        // still closed; only the Gateway stop is skipped, whatever the StopGatewayOnExit setting
        // says.
        if (host.Services.GetRequiredService<IUpdateManager>().Status.State == UpdateState.Installing)
        {
            return;
        }

        // The setting is read at exit, so a change made during the session takes effect. When it
        // is off, the Gateway process is left running after the app exits.
        if (host.Services.GetRequiredService<ISettingsManager>().GetAppSettings().StopGatewayOnExit)
        {
            logger.Information("Shutting down: stopping IB Gateway (Stop IB Gateway on exit is on)");
            await host.Services.GetRequiredService<IGatewayManager>().StopAsync();
        }
    }

    // Avalonia configuration, also used by designer
    public static AppBuilder BuildAvaloniaApp()
        => AppLogging.LogToFile(AppBuilder.Configure<App>()
            .UsePlatformDetect()
            .WithInterFont());

    /// <summary>
    /// Builds and returns the host without starting it. Main starts the host only after publishing
    /// its services and marking the timeline.
    /// </summary>
    internal static IHost BuildHost(string[] args)
    {
        // The application builder loads configuration from the command-line arguments, environment
        // variables and appsettings files, and adds default logging providers; the next statement
        // removes those providers again.
        var builder = Microsoft.Extensions.Hosting.Host.CreateApplicationBuilder(args);

        // Serilog is the only logging provider; the default providers are cleared.
        builder.Logging.ClearProviders()
            .SetMinimumLevel(LogLevel.Debug)
            .AddSerilog(Log.Logger, dispose: false);

        // Convention-based registrations scanned from the app's assemblies.
        AssemblyScan.AddConventionServices(
            builder.Services, typeof(Program).Assembly, AppContext.BaseDirectory, "CYRINO");

        // A single system clock instance; each factory registration below that asks for
        // TimeProvider receives this same object.
        builder.Services.AddSingleton<TimeProvider>(TimeProvider.System);
        builder.Services.AddSingleton<ISettingsRepository, SettingsRepository>();
        builder.Services.AddSingleton<ICacheRepository, FileCacheRepository>();
        builder.Services.AddSingleton<IAccountHistoryRepository, AccountHistoryRepository>();
        builder.Services.AddSingleton<ITradeJournalRepository, TradeJournalRepository>();
        builder.Services.AddSingleton<IFlexImportStateRepository, FlexImportStateRepository>();
        builder.Services.AddSingleton<ISharesOutstandingRepository, SharesOutstandingRepository>();
        builder.Services.AddSingleton<IPatchNotesRepository, PatchNotesRepository>();
        builder.Services.AddSingleton<INotesRepository, NotesRepository>();
        builder.Services.AddSingleton<IFootprintTapeRepository, FootprintTapeRepository>();
        // IBKR is registered by type, so the container builds it from its constructor. Most
        // clients that follow are built by hand in factory lambdas instead.
        builder.Services.AddSingleton<IIbkrApiClient, IbkrApiClient>();
        // The cTrader client: its streams run through TLS, or plain TCP to LT_CTRADER_ENDPOINT when set.
        builder.Services.AddSingleton<ICtraderApiClient>(services => new CtraderApiClient(
            TcpStreamFactory.FromEnvironment(Environment.GetEnvironmentVariable),
            services.GetRequiredService<TimeProvider>(),
            services.GetRequiredService<ILogger<CtraderApiClient>>()));
        // Like the other factory registrations, this builds its own HttpClient through the type's
        // static CreateHttpClient. Each client therefore owns one HttpClient that lives as long as
        // the singleton.
        builder.Services.AddSingleton<ICtraderAuthClient>(services => new CtraderAuthClient(
            CtraderAuthClient.CreateHttpClient(logger: services.GetRequiredService<ILogger<CtraderAuthClient>>()),
            services.GetRequiredService<ILogger<CtraderAuthClient>>()));
        // The factory passes only a logger, so this repository takes nothing else from the
        // container.
        builder.Services.AddSingleton<ICtraderCredentialsRepository>(services =>
            new CtraderCredentialsRepository(services.GetRequiredService<ILogger<CtraderCredentialsRepository>>()));
        builder.Services.AddSingleton<ICtraderLoginManager, CtraderLoginManager>();
        // The selector is given both broker clients in a fixed order, IBKR first and then cTrader,
        // together with the settings repository.
        builder.Services.AddSingleton<IBrokerClientSelector>(services => new BrokerClientSelector(
            [services.GetRequiredService<IIbkrApiClient>(), services.GetRequiredService<ICtraderApiClient>()],
            services.GetRequiredService<ISettingsRepository>()));
        // Consumers that ask for IBrokerClient get ActiveBrokerClient, not either concrete broker
        // client directly.
        builder.Services.AddSingleton<IBrokerClient, ActiveBrokerClient>();
        builder.Services.AddSingleton<IFlexApiClient>(services => new FlexApiClient(
            FlexApiClient.CreateHttpClient(logger: services.GetRequiredService<ILogger<FlexApiClient>>()),
            services.GetRequiredService<TimeProvider>(),
            services.GetRequiredService<ILogger<FlexApiClient>>()));
        // Unlike the clients around it, the SEC client receives no logger of its own, only the
        // HttpClient and the clock.
        builder.Services.AddSingleton<ISecApiClient>(services => new SecApiClient(
            SecApiClient.CreateHttpClient(logger: services.GetRequiredService<ILogger<SecApiClient>>()),
            services.GetRequiredService<TimeProvider>()));
        builder.Services.AddSingleton<IFeedClient>(services => new FeedClient(
            FeedClient.CreateHttpClient(logger: services.GetRequiredService<ILogger<FeedClient>>()),
            services.GetRequiredService<TimeProvider>(),
            services.GetRequiredService<ILogger<FeedClient>>()));
        builder.Services.AddSingleton<IXApiClient>(services => new XApiClient(
            XApiClient.CreateHttpClient(logger: services.GetRequiredService<ILogger<XApiClient>>()),
            services.GetRequiredService<TimeProvider>(),
            services.GetRequiredService<ILogger<XApiClient>>()));
        builder.Services.AddSingleton<INasdaqApiClient>(services => new NasdaqApiClient(
            NasdaqApiClient.CreateHttpClient(logger: services.GetRequiredService<ILogger<NasdaqApiClient>>()),
            services.GetRequiredService<TimeProvider>(),
            services.GetRequiredService<ILogger<NasdaqApiClient>>()));
        builder.Services.AddSingleton<IForexFactoryApiClient>(services => new ForexFactoryApiClient(
            ForexFactoryApiClient.CreateHttpClient(logger: services.GetRequiredService<ILogger<ForexFactoryApiClient>>()),
            services.GetRequiredService<TimeProvider>()));
        builder.Services.AddSingleton<IYahooApiClient>(services => new YahooApiClient(
            YahooApiClient.CreateHttpClient(logger: services.GetRequiredService<ILogger<YahooApiClient>>()),
            services.GetRequiredService<TimeProvider>()));
        builder.Services.AddSingleton<ICnnApiClient>(services => new CnnApiClient(
            CnnApiClient.CreateHttpClient(logger: services.GetRequiredService<ILogger<CnnApiClient>>()),
            services.GetRequiredService<TimeProvider>()));
        // Counters are registered explicitly as the shared instance, so every consumer sees the same one.
        builder.Services.AddSingleton<ITelemetryCounters>(TelemetryCounters.Shared);
        // Built through a parameterless factory, so its constructor takes nothing from the
        // container.
        builder.Services.AddSingleton<ITelemetryRepository>(_ => new TelemetryRepository());
        // The fully qualified interface name keeps this registration explicit alongside the
        // IProcesses namespace imported above.
        builder.Services.AddSingleton<CYRINO.Contracts.Interfaces.IProcesses.ITelemetryProcessReader, TelemetryProcessReader>();
        builder.Services.AddSingleton<ITelemetryManager, TelemetryManager>();
        // Registered under its concrete type only, so consumers must ask for UiLatencyProbe
        // itself.
        builder.Services.AddSingleton<UiLatencyProbe>();
        builder.Services.AddSingleton<IMessageLogManager, MessageLogManager>();
        builder.Services.AddSingleton<IConnectionManager, ConnectionManager>();
        // The process wrapper is registered before the manager that uses it; the container
        // resolves either one lazily on first request.
        builder.Services.AddSingleton<IGatewayProcess, GatewayProcess>();
        builder.Services.AddSingleton<IGatewayManager, GatewayManager>();
        builder.Services.AddSingleton<IMarketDataManager, MarketDataManager>();
        builder.Services.AddSingleton<IMarketDepthManager, MarketDepthManager>();
        // Every economic calendar feed is its own ICalendarSource; the CalendarManager consumes them all.
        builder.Services.AddSingleton<ICalendarSource, WshCalendarSource>();
        // Several registrations share ICalendarSource. Asking for an enumerable of them yields all
        // three in registration order, while asking for a single ICalendarSource returns the last
        // one registered, ForexFactory.
        builder.Services.AddSingleton<ICalendarSource, NasdaqCalendarSource>();
        builder.Services.AddSingleton<ICalendarSource, ForexFactoryCalendarSource>();
        builder.Services.AddSingleton<ICalendarManager, CalendarManager>();
        builder.Services.AddSingleton<ICalendarStatsManager, CalendarStatsManager>();
        builder.Services.AddSingleton<IReleaseStatsManager, ReleaseStatsManager>();
        builder.Services.AddSingleton<IReleaseStatsBackfillManager, ReleaseStatsBackfillManager>();
        // Every earnings results feed is its own IEarningsResultSource.
        builder.Services.AddSingleton<IEarningsResultSource,
            CYRINO.Domain.EarningsResultSources.SecEarningsResultSource>();
        // The same multi-registration rule applies: an enumerable of IEarningsResultSource yields
        // SEC, Yahoo and Nasdaq in that order.
        builder.Services.AddSingleton<IEarningsResultSource,
            CYRINO.Domain.EarningsResultSources.YahooEarningsResultSource>();
        builder.Services.AddSingleton<IEarningsResultSource,
            CYRINO.Domain.EarningsResultSources.NasdaqEarningsResultSource>();
        builder.Services.AddSingleton<IEarningsResultManager, EarningsResultManager>();
        builder.Services.AddSingleton<IEarningsHistoryManager, EarningsHistoryManager>();
        builder.Services.AddSingleton<IEconomicHistoryManager, EconomicHistoryManager>();
        builder.Services.AddSingleton<IEconomicEventManager, EconomicEventManager>();
        builder.Services.AddSingleton<ISettingsManager, SettingsManager>();
        builder.Services.AddSingleton<IOnboardingManager, OnboardingManager>();
        builder.Services.AddSingleton<IAppUpdater, AppUpdater>();
        builder.Services.AddSingleton<IUpdateManager, UpdateManager>();
        builder.Services.AddSingleton<IPatchNotesManager, PatchNotesManager>();
        // Support tickets.
        builder.Services.AddSingleton<CYRINO.Contracts.Interfaces.IApiClients.ISupportApiClient>(services =>
            new SupportApiClient(
                SupportApiClient.CreateHttpClient(null, services.GetRequiredService<ILogger<SupportApiClient>>())));
        // App accounts.
        builder.Services.AddSingleton<CYRINO.Contracts.Interfaces.IApiClients.IAccountsApiClient>(services =>
            new AccountsApiClient(
                AccountsApiClient.CreateHttpClient(null, services.GetRequiredService<ILogger<AccountsApiClient>>())));
        // The account session store sits beside the accounts API client above, and both are
        // singletons, so the app account manager sees one shared session.
        builder.Services.AddSingleton<IAccountSessionRepository, AccountSessionRepository>();
        builder.Services.AddSingleton<IAppAccountManager, AppAccountManager>();
        builder.Services.AddSingleton<ITicketManager, TicketManager>();
        // The community client gets the logger twice: once for its HttpClient and once for itself.
        builder.Services.AddSingleton<CYRINO.Contracts.Interfaces.IApiClients.ICommunityApiClient>(services =>
            new CommunityApiClient(
                CommunityApiClient.CreateHttpClient(logger: services.GetRequiredService<ILogger<CommunityApiClient>>()),
                services.GetRequiredService<ILogger<CommunityApiClient>>()));
        builder.Services.AddSingleton<ICommunityManager, CommunityManager>();
        // The license API contract is backed by PolarApiClient; code asks only for
        // ILicenseApiClient.
        builder.Services.AddSingleton<CYRINO.Contracts.Interfaces.IApiClients.ILicenseApiClient>(services =>
            new PolarApiClient(
                PolarApiClient.CreateHttpClient(logger: services.GetRequiredService<ILogger<PolarApiClient>>())));
        builder.Services.AddSingleton<ILicenseRepository, LicenseRepository>();
        builder.Services.AddSingleton<ILicenseManager, LicenseManager>();
        builder.Services.AddSingleton<IBetaUsageRepository, BetaUsageRepository>();
        builder.Services.AddSingleton<IBetaUsageManager, BetaUsageManager>();
        builder.Services.AddSingleton<ISnapshotCacheManager, SnapshotCacheManager>();
        builder.Services.AddSingleton<IAccountPerformanceManager, AccountPerformanceManager>();
        builder.Services.AddSingleton<ITradeJournalManager, TradeJournalManager>();
        builder.Services.AddSingleton<CYRINO.Contracts.Interfaces.IProcesses.ISoundPlayer, SoundPlayer>();
        builder.Services.AddSingleton<IFillAlertManager, FillAlertManager>();
        builder.Services.AddSingleton<IPriceAlertRepository, PriceAlertRepository>();
        builder.Services.AddSingleton<IPriceAlertManager, PriceAlertManager>();
        builder.Services.AddSingleton<IChartDrawingRepository, ChartDrawingRepository>();
        builder.Services.AddSingleton<IChartDrawingManager, ChartDrawingManager>();
        builder.Services.AddSingleton<IPriceAlertAlarmManager, PriceAlertAlarmManager>();
        builder.Services.AddSingleton<IFlexImportManager, FlexImportManager>();
        builder.Services.AddSingleton<ISharesOutstandingManager, SharesOutstandingManager>();
        builder.Services.AddSingleton<IFinancialsManager, FinancialsManager>();
        builder.Services.AddSingleton<IOrderManager, OrderManager>();
        builder.Services.AddSingleton<IPropRuleRepository, PropRuleRepository>();
        builder.Services.AddSingleton<IPropRuleManager, PropRuleManager>();
        builder.Services.AddSingleton<IWatchlistManager, WatchlistManager>();
        builder.Services.AddSingleton<INotesManager, NotesManager>();
        builder.Services.AddSingleton<IBrowserProfileManager, BrowserProfileManager>();
        builder.Services.AddSingleton<CYRINO.Contracts.Interfaces.IEngines.IIndicatorEngine, IndicatorEngine>();
        builder.Services.AddSingleton<IIndicatorScriptRepository, IndicatorScriptRepository>();
        builder.Services.AddSingleton<IIndicatorManager, IndicatorManager>();
        builder.Services.AddSingleton<IChartTemplateManager, ChartTemplateManager>();
        builder.Services.AddSingleton<INewsArchiveRepository, NewsArchiveRepository>();
        builder.Services.AddSingleton<INewsArchiveManager, NewsArchiveManager>();
        // News sources: IBKR, the direct feeds and X each register as an INewsSource.
        builder.Services.AddSingleton<INewsFeedPoller, NewsFeedPoller>();
        // INewsSource registrations are interleaved with the X account and poller services.
        // Enumerated, the sources come back as IBKR, feeds, then X.
        builder.Services.AddSingleton<INewsSource, IbkrNewsSource>();
        builder.Services.AddSingleton<INewsSource, FeedNewsSource>();
        builder.Services.AddSingleton<IXAccountManager, XAccountManager>();
        builder.Services.AddSingleton<IXTimelinePoller, XTimelinePoller>();
        builder.Services.AddSingleton<INewsSource, XNewsSource>();
        builder.Services.AddSingleton<INewsManager, NewsManager>();
        builder.Services.AddSingleton<INewsAlertManager, NewsAlertManager>();
        builder.Services.AddSingleton<INewsTickerManager, NewsTickerManager>();

        // Main resolves this singleton right after Build and calls Begin on it, so it must stay
        // registered here.
        builder.Services.AddSingleton<IStartupTimingManager, StartupTimingManager>();

        // Stores and navigators are singletons, so every window and view model resolving them
        // shares one instance and its state.
        builder.Services.AddSingleton<AccountStore>();
        builder.Services.AddSingleton<LinkGroupStore>();
        builder.Services.AddSingleton<ChartDrawingClipboardStore>();
        builder.Services.AddSingleton<ChartEconomicEventStore>();
        builder.Services.AddSingleton<AppearanceStore>();
        builder.Services.AddSingleton<DisplayTimeStore>();
        builder.Services.AddSingleton<PrivacyStore>();
        builder.Services.AddSingleton<BrokerStore>();
        builder.Services.AddSingleton<UiScaleStore>();
        builder.Services.AddSingleton<SettingsNavigator>();
        builder.Services.AddSingleton<OrderTicketNavigator>();
        builder.Services.AddSingleton<OpenOrdersStore>();

        builder.Services.AddSingleton<WidgetViewModelFactory>();
        builder.Services.AddSingleton<WorkspaceWindows>();
        // The host starts these hosted services in registration order when host.Start runs in
        // Main.
        builder.Services.AddHostedService<LogSettingsWatcher>();
        builder.Services.AddHostedService<TelemetryService>();
        builder.Services.AddHostedService<ConnectionWatchdog>();
        builder.Services.AddHostedService<UpdateScheduler>();
        builder.Services.AddHostedService<LicenseScheduler>();
        builder.Services.AddHostedService<BetaUsageReporter>();
        builder.Services.AddHostedService<CacheMaintenance>();
        builder.Services.AddHostedService<EconomicCalendarPrefill>();
        builder.Services.AddHostedService<ReleaseStatsBackfill>();
        builder.Services.AddHostedService<AccountPerformanceRecorder>();
        builder.Services.AddHostedService<TradeJournalRecorder>();
        builder.Services.AddHostedService<FillAlertService>();
        builder.Services.AddHostedService<PriceAlertService>();
        builder.Services.AddHostedService<PropRuleService>();
        builder.Services.AddHostedService<FlexImportScheduler>();
        builder.Services.AddHostedService<IndicatorScriptHost>();
        builder.Services.AddHostedService<NewsFeedCollector>();
        builder.Services.AddHostedService<NewsAlertService>();

        // E2E only: the automation channel is brought up when the launch environment supplies its port.
        var e2ePort = E2eHelpers.GetAutomationPort(Environment.GetEnvironmentVariable);
        // When no automation port is supplied, neither the locator nor the automation server is
        // registered, and the app runs without the channel.
        if (e2ePort is { } automationPort)
        {
            // The control locator is registered only on this path, so resolving IE2eControlLocator
            // fails outside automation runs.
            builder.Services.AddSingleton<CYRINO.Contracts.Interfaces.IProcesses.IE2eControlLocator,
                CYRINO.App.Automation.E2eControlLocator>();
            // Built by hand so that the port read from the environment can be passed to the
            // server's constructor.
            builder.Services.AddHostedService(services =>
                new CYRINO.App.Automation.E2eAutomationServer(
                    automationPort,
                    services.GetRequiredService<CYRINO.Contracts.Interfaces.IProcesses.IE2eControlLocator>(),
                    services.GetRequiredService<TimeProvider>(),
                    services.GetRequiredService<ILogger<CYRINO.App.Automation.E2eAutomationServer>>()));
        }

        // Transient view models — one per window content
        builder.Services.AddTransient<MainWindowViewModel>();
        // Transient registration means each resolve creates a new view model, so two windows never
        // share one.
        builder.Services.AddTransient<UpdateViewModel>();
        builder.Services.AddTransient<LicenseBannerViewModel>();
        builder.Services.AddTransient<LicenseGateViewModel>();
        builder.Services.AddTransient<ConnectionBarViewModel>();
        builder.Services.AddTransient<TradingPageViewModel>();
        builder.Services.AddTransient<SettingsViewModel>();
        builder.Services.AddTransient<GatewayViewModel>();
        builder.Services.AddTransient<BrokerPickerViewModel>();
        builder.Services.AddTransient<CtraderLoginViewModel>();
        builder.Services.AddTransient<OnboardingViewModel>();
        builder.Services.AddTransient<PatchNotesViewModel>();
        builder.Services.AddTransient<CYRINO.App.Widgets.Ticket.TicketViewModel>();
        builder.Services.AddTransient<LogExportViewModel>();
        builder.Services.AddTransient<PriceAlertPopupViewModel>();
        // Every widget definition in the catalog adds its view model under its own concrete type,
        // so the widget factory can resolve any of them by type.
        foreach (var definition in WidgetCatalog.Definitions)
            builder.Services.AddTransient(definition.ViewModelType);

        // The service collection cannot be changed after Build; every registration must come
        // before this line.
        var host = builder.Build();
        // Applied to the built host before it is returned, so Main only ever sees the host after
        // this step has run.
        host.UseDrabeTiaDependencyInjection();
        return host;
    }
}
