/*
 * Checks that the trade journal and account history repositories, which take no path, write under
 * the app-data folder and can be read back by new instances. Each test instance creates a temp
 * folder and points XDG_CONFIG_HOME at it in the constructor. Dispose restores the previous value
 * and deletes the folder.
 */
using CYRINO.Contracts.Entities;
using CYRINO.Repository.Repositories;
using Microsoft.Extensions.Logging.Abstractions;

namespace CYRINO.Tests.Repository;

/// <summary>
/// Parallel runs are off because the environment variable is process-wide, and other tests would
/// otherwise see the moved folder.
/// </summary>
[CollectionDefinition(nameof(AppDataCollection), DisableParallelization = true)]
public sealed class AppDataCollection;

/// <summary>Repositories that only take the app-data folder: it is moved to a temp folder
/// through XDG_CONFIG_HOME, which .NET reads for ApplicationData off Windows.</summary>
[Collection(nameof(AppDataCollection))]
public sealed class AppDataRepositoryTests : IDisposable
{
    private readonly string _dir = Directory.CreateTempSubdirectory("cyrino-appdata-").FullName;
    /// <summary>
    /// Captured before the constructor overwrites it. If the variable was unset this is null, and
    /// setting null in Dispose removes the variable again.
    /// </summary>
    private readonly string? _previous = Environment.GetEnvironmentVariable("XDG_CONFIG_HOME");

    public AppDataRepositoryTests() => Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", _dir);

    public void Dispose()
    {
        Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", _previous);
        Directory.Delete(_dir, true);
    }

    [Fact]
    public void Journal_fills_and_account_history_survive_a_restart()
    {
        DateOnly day = new(2024, 5, 2);
        new TradeJournalRepository(NullLogger<TradeJournalRepository>.Instance).SaveFills(day, [new FillEntity { ExecId = "e1", Price = 10.25 }]);
        new AccountHistoryRepository(NullLogger<AccountHistoryRepository>.Instance).Save(new AccountHistoryEntity { Account = "DU/1", CashMovements = [new CashMovementEntity()] });

        TradeJournalRepository journal = new(NullLogger<TradeJournalRepository>.Instance);

        // Confirms the repositories resolved the temp folder, so the test can't pass by reading a
        // real app-data directory.
        Assert.StartsWith(_dir, CYRINO.Contracts.Helpers.AppPathHelpers.GetAppDataDirectory());
        Assert.Equal([day], journal.GetFillDays());
        Assert.Equal("e1", journal.GetFills(day).Single().ExecId);
        Assert.Single(new AccountHistoryRepository(NullLogger<AccountHistoryRepository>.Instance).Get("DU/1").CashMovements);
    }
}
