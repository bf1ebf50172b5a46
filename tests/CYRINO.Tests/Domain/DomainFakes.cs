/*
 * In-memory test doubles for the domain managers' collaborators. Fake<T> builds a reflection proxy
 * for an interface; it logs calls by method name and answers either from a per-name delegate or
 * with a default. FixedTime and QuickTime replace the clock. The Memory repositories keep their
 * state in fields that tests read or set directly. DomainHost runs the program's convention scan
 * once per process, so validators are registered before any manager validates a request.
 */
using System.Reflection;
using CYRINO.Contracts.Entities;
using CYRINO.Contracts.Helpers;
using CYRINO.Contracts.Interfaces.IRepositories;
using CYRINO.Domain.Managers;
using DrabeTia.DependencyInjection;
using Microsoft.Extensions.Hosting;

namespace CYRINO.Tests.Domain;

/// <summary>A stand-in for a collaborator: records calls, answers from Answers, else a default value.</summary>
public class Fake<T> : DispatchProxy where T : class
{
    /// <summary>
    /// Keyed by method name alone, so overloads share one answer. Property getters arrive as
    /// get_Name, which is why tests register keys such as get_Accounts.
    /// </summary>
    public Dictionary<string, Func<object?[], object?>> Answers { get; } = [];
    public List<string> Calls { get; } = [];

    /// <summary>
    /// The same proxy is returned twice: typed as T to hand to the code under test, and cast to
    /// Fake&lt;T&gt; so the test can set Answers and read Calls.
    /// </summary>
    public static (T Object, Fake<T> Fake) Create()
    {
        var proxy = Create<T, Fake<T>>();
        return (proxy, (Fake<T>)(object)proxy);
    }

    protected override object? Invoke(MethodInfo? method, object?[]? args)
    {
        // The call is logged before any answer is looked up, so answered calls also appear in
        // Calls.
        Calls.Add(method!.Name);
        if (Answers.TryGetValue(method.Name, out var answer))
            return answer(args ?? []);
        var type = method.ReturnType;
        if (type == typeof(void))
            return null;
        if (type == typeof(Task))
            return Task.CompletedTask;
        // With no answer, Task<R> gets a completed Task.FromResult closed over R by reflection and
        // given default(R). For example, Task<int> yields 0 and Task<List<X>> yields null.
        if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(Task<>))
        {
            var result = type.GetGenericArguments()[0];
            return typeof(Task).GetMethod(nameof(Task.FromResult))!.MakeGenericMethod(result)
                .Invoke(null, [result.IsValueType ? Activator.CreateInstance(result) : null]);
        }
        // Any other reference return type, such as IAsyncEnumerable, comes back null unless an
        // answer is set.
        return type.IsValueType ? Activator.CreateInstance(type) : null;
    }
}

public class FixedTime(DateTimeOffset now) : TimeProvider
{
    /// <summary>
    /// Settable, so a test can move the clock, as in time.Now += TimeSpan.FromSeconds(10). Only
    /// GetUtcNow is overridden, so timers still come from the base provider.
    /// </summary>
    public DateTimeOffset Now { get; set; } = now;
    public override DateTimeOffset GetUtcNow() => Now;
}

/// <summary>System time whose waits end after 50 ms, so a poll loop or a retry delay passes again at once.</summary>
public sealed class QuickTime : TimeProvider
{
    /// <summary>
    /// Only a finite due time is shortened; an infinite one is kept so a timer created stopped
    /// stays stopped. The period passes through unchanged.
    /// </summary>
    public override ITimer CreateTimer(TimerCallback callback, object? state, TimeSpan dueTime, TimeSpan period) =>
        System.CreateTimer(callback, state, dueTime == Timeout.InfiniteTimeSpan ? dueTime : TimeSpan.FromMilliseconds(50), period);
}

public class MemorySettingsRepository : ISettingsRepository
{
    /// <summary>
    /// Get hands out this same instance, so edits a test makes to Settings.General are seen by
    /// every manager holding the repository.
    /// </summary>
    public SettingsEntity Settings { get; set; } = WatchlistHelpers.CreateFirstRunSettings();
    public SettingsEntity Get() => Settings;
    public void Save(SettingsEntity settings) => Settings = settings;
}

public class MemoryPriceAlertRepository : IPriceAlertRepository
{
    public List<PriceAlertEntity> Saved { get; private set; } = [];
    /// <summary>
    /// Get and Save copy the list but not the entities. A manager's later list edits don't reach
    /// Saved, while changes made to an alert object do.
    /// </summary>
    public List<PriceAlertEntity> Get() => [.. Saved];
    public void Save(IReadOnlyList<PriceAlertEntity> alerts) => Saved = [.. alerts];
}

public class MemoryPropRuleRepository : IPropRuleRepository
{
    public PropRulesFileEntity File { get; set; } = new();
    public PropRulesFileEntity Get() => File;
    public void Save(PropRulesFileEntity file) => File = file;
}

public class MemoryTradeJournalRepository : ITradeJournalRepository
{
    private readonly Dictionary<DateOnly, List<FillEntity>> _fills = [];
    private readonly Dictionary<DateOnly, List<PnlSampleEntity>> _pnl = [];
    public IReadOnlyList<DateOnly> GetFillDays() => [.. _fills.Keys];
    /// <summary>
    /// A day never saved yields a fresh empty list. SaveFills replaces that day's whole list.
    /// </summary>
    public IReadOnlyList<FillEntity> GetFills(DateOnly day) => _fills.GetValueOrDefault(day, []);
    public void SaveFills(DateOnly day, IReadOnlyList<FillEntity> fills) => _fills[day] = [.. fills];
    public IReadOnlyList<DateOnly> GetPnlDays() => [.. _pnl.Keys];
    public IReadOnlyList<PnlSampleEntity> GetPnlSamples(DateOnly day) => _pnl.GetValueOrDefault(day, []);
    public void SavePnlSamples(DateOnly day, IReadOnlyList<PnlSampleEntity> samples) => _pnl[day] = [.. samples];
}

public class MemoryAccountHistoryRepository : IAccountHistoryRepository
{
    private readonly Dictionary<string, AccountHistoryEntity> _histories = [];
    /// <summary>
    /// An unknown account yields a new history that is not stored until Save, which keys it by
    /// history.Account.
    /// </summary>
    public AccountHistoryEntity Get(string account) => _histories.GetValueOrDefault(account) ?? new AccountHistoryEntity { Account = account };
    public void Save(AccountHistoryEntity history) => _histories[history.Account] = history;
}

/// <summary>Validators and mappers found as the program finds them (convention scan of the CYRINO assemblies).</summary>
public static class DomainHost
{
    /// <summary>
    /// Lazy in its default thread-safe mode runs the scan once, even though every ManagerTests
    /// instance calls UseValidators.
    /// </summary>
    private static readonly Lazy<bool> Scanned = new(() =>
    {
        var builder = Host.CreateApplicationBuilder();
        AssemblyScan.AddConventionServices(builder.Services, typeof(OrderManager).Assembly, AppContext.BaseDirectory, "CYRINO");
        builder.Build().UseDrabeTiaDependencyInjection();
        return true;
    });

    public static void UseValidators() => _ = Scanned.Value;
}

public class MemoryLicenseRepository : ILicenseRepository
{
    public LicenseEntity? License { get; private set; }
    /// <summary>
    /// Returns null until Save is called, and again after Delete.
    /// </summary>
    public LicenseEntity Get() => License!;
    public void Save(LicenseEntity license) => License = license;
    public void Delete() => License = null;
}
