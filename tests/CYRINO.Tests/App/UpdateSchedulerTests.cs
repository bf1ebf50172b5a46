using CYRINO.App.Services;
using CYRINO.Contracts.Interfaces.IApiClients;
using CYRINO.Contracts.Interfaces.IManagers;
using CYRINO.Contracts.Interfaces.IProcesses;
using CYRINO.Domain.Managers;
using CYRINO.Tests.Domain;
using Microsoft.Extensions.Logging.Abstractions;

namespace CYRINO.Tests.App;

public class UpdateSchedulerTests
{
    /// <summary>The system clock with its timers a thousand times faster: 30 s take 30 ms, 5 minutes 300 ms.</summary>
    private sealed class FastClock : TimeProvider
    {
        public override ITimer CreateTimer(TimerCallback callback, object? state, TimeSpan dueTime, TimeSpan period) =>
            base.CreateTimer(callback, state, dueTime / 1000, period);
    }

    [Fact]
    public async Task Updates_are_checked_on_start_and_every_five_minutes()
    {
        var (updates, checks) = Fake<IUpdateManager>.Create();
        var (updater, updaterFake) = Fake<IAppUpdater>.Create();
        updaterFake.Answers["get_CurrentVersion"] = _ => "1.33.0";
        var settings = new SettingsManager(new MemorySettingsRepository(), Fake<IIbkrApiClient>.Create().Object, NullLogger<SettingsManager>.Instance);
        using var scheduler = new UpdateScheduler(updates, settings, updater, new FastClock(), NullLogger<UpdateScheduler>.Instance);

        await scheduler.StartAsync(CancellationToken.None);
        // Start after 30 ms, then every 300 ms: three checks within two seconds (every 6 hours would be one).
        await Task.Delay(2000);
        await scheduler.StopAsync(CancellationToken.None);

        Assert.True(checks.Calls.Count(x => x == nameof(IUpdateManager.CheckAsync)) >= 3);
    }
}
