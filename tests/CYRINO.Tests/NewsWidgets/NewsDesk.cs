using Avalonia.Headless;
using CYRINO.App.Stores;
using CYRINO.Contracts.Interfaces.IApiClients;
using CYRINO.Contracts.Interfaces.IManagers;
using CYRINO.Contracts.Interfaces.IRepositories;
using CYRINO.Domain.Brokers;
using CYRINO.Domain.Managers;
using CYRINO.Ibkr;
using CYRINO.Tests.Domain;
using CYRINO.Tests.WebClients;
using Microsoft.Extensions.Logging.Abstractions;

namespace CYRINO.Tests.NewsWidgets;

/// <summary>Runs alone: the web stand-in fixture sets LT_SERVICES_URL for the whole process.</summary>
[CollectionDefinition(nameof(NewsWidgetsCollection), DisableParallelization = true)]
public class NewsWidgetsCollection : ICollectionFixture<WebServicesFixture>;

/// <summary>The managers and stores the news, calendar, overview and community widgets share in the program, offline from IB.</summary>
public sealed class NewsDesk
{
    public MemorySettingsRepository Repository { get; } = new();
    public SettingsManager Settings { get; }
    public ConnectionManager Connection { get; }
    public ICacheManager Cache { get; }
    public MessageLogManager Messages { get; } = new(NullLogger<MessageLogManager>.Instance);
    public DisplayTimeStore DisplayTime { get; }
    public LinkGroupStore Links { get; } = new(NullLogger<LinkGroupStore>.Instance);

    public NewsDesk()
    {
        DomainHost.UseValidators();
        var ib = new IbkrApiClient(NullLogger<IbkrApiClient>.Instance);
        Settings = new SettingsManager(Repository, ib, NullLogger<SettingsManager>.Instance);
        Connection = new ConnectionManager(new BrokerClientSelector([ib], Repository), Fake<ICtraderLoginManager>.Create().Object,
            Repository, TimeProvider.System, NullLogger<ConnectionManager>.Instance);
        Cache = new CacheManager(Fake<ICacheRepository>.Create().Object, Settings, TimeProvider.System, NullLogger<CacheManager>.Instance);
        DisplayTime = new DisplayTimeStore(Settings, TimeProvider.System);
    }

    /// <summary>Runs a test body on the headless UI thread, where the view models post their work.</summary>
    public static Task OnUiThread(Func<Task> body) =>
        HeadlessUnitTestSession.GetOrStartForAssembly(typeof(NewsDesk).Assembly).Dispatch(async () => { await body(); return true; }, CancellationToken.None);

    public static async Task Until(Func<bool> condition)
    {
        for (var i = 0; i < 300 && !condition(); i++)
            await Task.Delay(50);
        Assert.True(condition());
    }
}
