/*
 * Builds a dependency injection container for widget tests, with app data in a temporary folder
 * through XDG_CONFIG_HOME. It registers the stores and widget view models and adds factories for
 * the broker and web API clients. The built provider also goes into the static Container. Tests
 * create a host, resolve view models with Get, connect with ConnectAsync and poll with Until.
 * Disposing the host disconnects, stops the recorder, and restores the previous container and
 * environment variable. TradingDayClock gives a TimeProvider shifted back to the latest trading
 * day.
 */
using Avalonia.Headless;
using CYRINO.App.Stores;
using CYRINO.App.Widgets.AccountPerformance;
using CYRINO.App.Widgets.Browser;
using CYRINO.App.Widgets.DayTradePerformance;
using CYRINO.App.Widgets.FearGreed;
using CYRINO.App.Widgets.GammaExposure;
using CYRINO.App.Widgets.Heatmap;
using CYRINO.App.Widgets.Notes;
using CYRINO.Cnn;
using CYRINO.Contracts.Enums;
using CYRINO.Contracts.Helpers;
using CYRINO.Contracts.Interfaces.IApiClients;
using CYRINO.Contracts.Interfaces.IManagers;
using CYRINO.Contracts.Interfaces.IRepositories;
using CYRINO.Contracts.Requests.Connection;
using CYRINO.Ctrader;
using CYRINO.Ctrader.Auth;
using CYRINO.Ctrader.Transport;
using CYRINO.Domain.Brokers;
using CYRINO.ForexFactory;
using CYRINO.Nasdaq;
using CYRINO.Yahoo;
using CYRINO.Ibkr.Flex;
using CYRINO.Repository.Repositories;
using CYRINO.Sec;
using CYRINO.Tests.IbkrNet;
using CYRINO.Tests.WebClients;
using DrabeTia.DependencyInjection;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;

namespace CYRINO.Tests.MiscWidgets;

/// <summary>Both stand-ins for the whole collection; it runs alone (LT_SERVICES_URL and XDG_CONFIG_HOME are process-wide).</summary>
[CollectionDefinition("MiscWidgets", DisableParallelization = true)]
public class MiscWidgetsCollection : ICollectionFixture<IbGatewayFixture>, ICollectionFixture<WebServicesFixture>;

/// <summary>
/// The managers, stores and widget view models registered as Program.BuildHost registers them, over app data in a
/// fresh folder.
/// </summary>
public sealed class MiscWidgetHost : IDisposable
{
    /// <summary>
    /// Shared by all hosts and raised atomically, so each connection sends a client id the gateway
    /// has not seen earlier in the run; the first one sent is 61.
    /// </summary>
    private static int _clientId = 60;
    private readonly string _data = Directory.CreateTempSubdirectory("misc-widgets").FullName;
    /// <summary>
    /// Captured at construction so Dispose can put back the value the process had before.
    /// </summary>
    private readonly string? _previousData = Environment.GetEnvironmentVariable("XDG_CONFIG_HOME");
    private readonly ServiceProvider _services;
    private readonly CancellationTokenSource _stop = new();
    /// <summary>
    /// Saved so Dispose can hand the static container back to whatever provider was set before this
    /// host.
    /// </summary>
    private readonly IServiceProvider? _previousContainer = Container.ServiceProvider;

    public MiscWidgetHost(string? dataDirectory = null, TimeProvider? clock = null)
    {
        if (dataDirectory is not null) _data = dataDirectory;
        // This is set before any service is resolved, so services built from this host that read
        // XDG_CONFIG_HOME see the test folder.
        Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", _data);
        var services = new ServiceCollection().AddLogging();
        AssemblyScan.AddConventionServices(services, typeof(MiscWidgetHost).Assembly, AppContext.BaseDirectory, "CYRINO");
        // A caller's clock, such as TradingDayClock, replaces the system clock for services that
        // take TimeProvider from the container; the API clients below get TimeProvider.System
        // directly.
        services.AddSingleton(clock ?? TimeProvider.System);
        services.AddSingleton<ICacheRepository, FileCacheRepository>();
        services.AddSingleton<ICtraderApiClient>(x => new CtraderApiClient(TcpStreamFactory.FromEnvironment(Environment.GetEnvironmentVariable),
            TimeProvider.System, x.GetRequiredService<ILogger<CtraderApiClient>>()));
        services.AddSingleton<ICtraderAuthClient>(x => new CtraderAuthClient(CtraderAuthClient.CreateHttpClient(), x.GetRequiredService<ILogger<CtraderAuthClient>>()));
        // The selector gets the IBKR and cTrader clients, in that order, with the settings
        // repository; IBrokerClient then resolves to ActiveBrokerClient.
        services.AddSingleton<IBrokerClientSelector>(x => new BrokerClientSelector(
            [x.GetRequiredService<IIbkrApiClient>(), x.GetRequiredService<ICtraderApiClient>()], x.GetRequiredService<ISettingsRepository>()));
        services.AddSingleton<IBrokerClient, ActiveBrokerClient>();
        services.AddSingleton<IFlexApiClient>(x => new FlexApiClient(FlexApiClient.CreateHttpClient(), TimeProvider.System, x.GetRequiredService<ILogger<FlexApiClient>>()));
        services.AddSingleton<ISecApiClient>(_ => new SecApiClient(SecApiClient.CreateHttpClient(), TimeProvider.System));
        services.AddSingleton<ICnnApiClient>(_ => new CnnApiClient(CnnApiClient.CreateHttpClient(), TimeProvider.System));
        services.AddSingleton<INasdaqApiClient>(x => new NasdaqApiClient(NasdaqApiClient.CreateHttpClient(), TimeProvider.System, x.GetRequiredService<ILogger<NasdaqApiClient>>()));
        services.AddSingleton<IForexFactoryApiClient>(_ => new ForexFactoryApiClient(ForexFactoryApiClient.CreateHttpClient(), TimeProvider.System));
        services.AddSingleton<IYahooApiClient>(_ => new YahooApiClient(YahooApiClient.CreateHttpClient(), TimeProvider.System));
        // Stores are singletons, so every view model from one host shares the same account, link
        // group and display time state.
        foreach (var store in new[] { typeof(AccountStore), typeof(LinkGroupStore), typeof(DisplayTimeStore), typeof(SettingsNavigator) })
            services.AddSingleton(store);
        // Widgets are transient, so each Get returns a new view model; the browser test relies on
        // this for two separate profiles.
        foreach (var widget in new[] { typeof(HeatmapViewModel), typeof(AccountPerformanceViewModel), typeof(DayTradePerformanceViewModel),
                     typeof(GammaExposureViewModel), typeof(FearGreedViewModel), typeof(BrowserViewModel), typeof(NotesViewModel) })
            services.AddTransient(widget);
        // This also goes into the static Container, so code that reads Container.ServiceProvider
        // resolves from this host.
        Container.ServiceProvider = _services = services.BuildServiceProvider();
    }

    public T Get<T>() where T : notnull => _services.GetRequiredService<T>();

    /// <summary>
    /// Connects to the gateway on loopback with a new client id on every call.
    /// </summary>
    public Task ConnectAsync(IbGatewayFixture gateway) =>
        Get<IConnectionManager>().ConnectAsync(new ConnectRequest { Host = "127.0.0.1", Port = gateway.Port, ClientId = Interlocked.Increment(ref _clientId) });

    /// <summary>Runs the body on the headless UI thread, where the view models' timers and posts run.</summary>
    public static Task OnUiAsync(Func<Task> body) =>
        HeadlessUnitTestSession.GetOrStartForAssembly(typeof(MiscWidgetHost).Assembly).Dispatch(async () => { await body(); return true; }, CancellationToken.None);

    /// <summary>
    /// Polls every 50 ms for up to the given seconds, so the default 20 s allows 400 checks. It
    /// then asserts once more, so a timeout fails with the condition false.
    /// </summary>
    public static async Task Until(Func<bool> condition, int seconds = 20)
    {
        for (var i = 0; i < seconds * 20 && !condition(); i++)
            await Task.Delay(50);
        Assert.True(condition());
    }

    /// <summary>Starts the recorder the program runs as a hosted service; it stops with the host.</summary>
    public void StartRecorder()
    {
        // The task is discarded; it ends when Dispose cancels _stop.
        _ = Get<IAccountPerformanceManager>().RecordAsync(_stop.Token);
    }

    public void Dispose()
    {
        // Cancelled first, so the recorder stops before the services it uses are disposed.
        _stop.Cancel();
        // Disconnects only when connected. Task.Run with a blocking wait keeps the disconnect's
        // continuations off the UI thread, which is blocked here when a host is disposed inside
        // OnUiAsync.
        if (Get<IConnectionManager>().Status.State == ConnectionState.Connected)
            Task.Run(Get<IConnectionManager>().DisconnectAsync).GetAwaiter().GetResult();
        // The provider is disposed before the previous container and XDG_CONFIG_HOME are put back.
        _services.Dispose();
        Container.ServiceProvider = _previousContainer;
        Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", _previousData);
    }
}

/// <summary>The system clock moved back to the latest trading day, so day records are kept on a weekend too.</summary>
public sealed class TradingDayClock : TimeProvider
{
    /// <summary>
    /// Starts at zero and grows one day at a time in the constructor.
    /// </summary>
    private readonly TimeSpan _back;

    public TradingDayClock()
    {
        var zone = AccountPerformanceHelpers.GetTradingDayTimeZone();
        // Steps back one day at a time until the trading date, taken in the trading-day zone, is a
        // trading day; if today and yesterday are not, the offset ends at two days.
        while (!AccountPerformanceHelpers.IsTradingDay(AccountPerformanceHelpers.GetTradingDate(System.GetUtcNow() - _back, zone)))
            _back += TimeSpan.FromDays(1);
    }

    /// <summary>
    /// Each reading is the system time minus the offset fixed at construction, so the clock still
    /// moves forward.
    /// </summary>
    public override DateTimeOffset GetUtcNow() => System.GetUtcNow() - _back;
}
