/*
 * Builds a generic host with the services a ChartViewModel needs, from a convention scan plus
 * explicit singletons, connects it to a single broker, and hands out services until disposal
 * disconnects and disposes it. When ctrader is null the broker client is the container's
 * IIbkrApiClient, connected with a ConnectRequest on the given port and client id; otherwise it is
 * the given CtraderApiClient, connected with CtraderStubFixture's request.
 */
using CYRINO.App.Stores;
using CYRINO.App.Widgets.Chart;
using CYRINO.Contracts.Interfaces.IApiClients;
using CYRINO.Contracts.Interfaces.IManagers;
using CYRINO.Contracts.Interfaces.IRepositories;
using CYRINO.Contracts.Requests.Connection;
using CYRINO.Ctrader;
using CYRINO.Domain.Brokers;
using CYRINO.Domain.Managers;
using CYRINO.Ibkr;
using CYRINO.Nasdaq;
using CYRINO.Repository.Repositories;
using CYRINO.Tests.Ctrader;
using CYRINO.Tests.Domain;
using DrabeTia.DependencyInjection;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;

namespace CYRINO.Tests.Chart;

/// <summary>The managers, repositories and stores the chart widget is built from, joined as
/// Program.BuildHost joins them, with the IB broker only (the stand-in on <paramref name="port"/>), or cTrader only
/// when <paramref name="ctrader"/> is given (its client for the stand-in, signed in with the stand-in's app).</summary>
internal sealed class ChartHost : IAsyncDisposable
{
    private readonly IHost _host;

    private ChartHost(IHost host) => _host = host;

    public static async Task<ChartHost> StartAsync(int port, int clientId, CtraderApiClient? ctrader = null)
    {
        var builder = Host.CreateApplicationBuilder();
        // The explicit registrations below are added after this scan, so where a service type is
        // registered twice, a single resolve returns the later one.
        AssemblyScan.AddConventionServices(builder.Services, typeof(ChartHost).Assembly, AppContext.BaseDirectory, "CYRINO");
        var services = builder.Services;
        services.AddSingleton(TimeProvider.System);
        services.AddSingleton<ICacheRepository, FileCacheRepository>();
        // The selector is given only one client, so this host cannot switch to the other broker.
        services.AddSingleton<IBrokerClientSelector>(x => new BrokerClientSelector(ctrader is null ? [x.GetRequiredService<IIbkrApiClient>()] : [ctrader], x.GetRequiredService<ISettingsRepository>()));
        var login = Fake<ICtraderLoginManager>.Create();
        // CompleteConnectRequestAsync hands back its first argument unchanged, so connect requests
        // pass straight through without a sign-in step.
        login.Fake.Answers[nameof(ICtraderLoginManager.CompleteConnectRequestAsync)] = args => Task.FromResult((BrokerConnectRequest)args[0]!);
        services.AddSingleton<IBrokerClient, ActiveBrokerClient>();
        services.AddSingleton<IConnectionManager>(x => new ConnectionManager(x.GetRequiredService<IBrokerClientSelector>(), login.Object,
            x.GetRequiredService<ISettingsRepository>(), TimeProvider.System, x.GetRequiredService<ILogger<ConnectionManager>>()));
        services.AddSingleton<INasdaqApiClient>(x => new NasdaqApiClient(NasdaqApiClient.CreateHttpClient(), TimeProvider.System, x.GetRequiredService<ILogger<NasdaqApiClient>>()));
        services.AddSingleton<AccountStore>();
        services.AddSingleton<LinkGroupStore>();
        services.AddSingleton<ChartDrawingClipboardStore>();
        services.AddSingleton<ChartEconomicEventStore>();
        services.AddSingleton<DisplayTimeStore>();
        services.AddSingleton<OrderTicketNavigator>();
        services.AddSingleton<OpenOrdersStore>();
        services.AddTransient<ChartViewModel>();
        var host = builder.Build();
        // Validators and mappers come from the process-wide scan, which outlives this host.
        DomainHost.UseValidators();
        var connection = host.Services.GetRequiredService<IConnectionManager>();
        // The connection is awaited here, so callers get a connected host or the exception from
        // connecting.
        await (ctrader is null ? connection.ConnectAsync(new ConnectRequest { Host = "127.0.0.1", Port = port, ClientId = clientId }) : connection.ConnectAsync(CtraderStubFixture.Request()));
        return new ChartHost(host);
    }

    public T Get<T>() where T : notnull => _host.Services.GetRequiredService<T>();

    public async ValueTask DisposeAsync()
    {
        // Disconnects before the host is disposed, so the session closes while the services it
        // uses still exist.
        await Get<IConnectionManager>().DisconnectAsync();
        _host.Dispose();
    }
}
