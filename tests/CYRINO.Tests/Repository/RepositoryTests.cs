/*
 * Writes through each file-backed repository, then builds a fresh instance on the same path as a
 * restart would and checks what it reads back. The tests cover settings, the news archive's
 * per-day JSON-lines files, recovery from a corrupt notes file, and alerts, drawings and prop
 * accounts that have null or missing parts. Each test gets its own temp folder, which Dispose
 * removes.
 */
using CYRINO.Contracts.Entities;
using CYRINO.Repository.Repositories;
using Microsoft.Extensions.Logging.Abstractions;

namespace CYRINO.Tests.Repository;

public sealed class RepositoryTests : IDisposable
{
    private readonly string _dir = Directory.CreateTempSubdirectory("cyrino-repo-").FullName;

    public void Dispose() => Directory.Delete(_dir, true);

    [Fact]
    public void Settings_layout_watchlists_and_templates_survive_a_restart()
    {
        string path = Path.Combine(_dir, "settings.json");
        // Get on a path with no file yields defaults, and the later assertion expects those to
        // include a watchlist named US ahead of Tech.
        SettingsEntity settings = new SettingsRepository(path, NullLogger<SettingsRepository>.Instance).Get();
        settings.Watchlists.Add(new WatchlistEntity { Name = "Tech" });
        settings.Layout.LeftWidth = 512;
        settings.ChartTemplates.Add(new ChartTemplateEntity { Id = "t1", Name = "Scalp" });
        // One instance saves and a third instance reads, so the values come back through the file
        // at path.
        new SettingsRepository(path, NullLogger<SettingsRepository>.Instance).Save(settings);

        SettingsRepository restarted = new(path, NullLogger<SettingsRepository>.Instance);

        Assert.Equal(["US", "Tech"], restarted.Read(x => x.Watchlists.Select(w => w.Name).ToList()));
        Assert.Equal(512, restarted.Get().Layout.LeftWidth);
        Assert.Equal("Scalp", restarted.Get().ChartTemplates.Single().Name);
    }

    [Fact]
    public void News_archive_lines_append_across_restarts_and_a_torn_line_is_skipped()
    {
        DateOnly day = new(2024, 3, 3);
        new NewsArchiveRepository(_dir).AppendHeadlines(day, [new NewsHeadlineEntity { Headline = "a" }, new NewsHeadlineEntity { Headline = "b" }]);
        // Appends half a JSON object with no newline, as if a write had stopped midway. The next
        // append follows it, and reading is expected to skip the torn text and still return a, b
        // and c in order.
        File.AppendAllText(Path.Combine(_dir, "2024-03-03.jsonl"), "{\"Headline\":\"torn");
        new NewsArchiveRepository(_dir).AppendHeadlines(day, [new NewsHeadlineEntity { Headline = "c" }]);

        NewsArchiveRepository restarted = new(_dir);

        Assert.Equal([day], restarted.GetDays());
        Assert.Equal(["a", "b", "c"], restarted.GetHeadlines(day).Select(x => x.Headline));
    }

    [Fact]
    public void Corrupt_notes_open_empty_and_the_file_is_kept_aside_before_the_next_save()
    {
        string path = Path.Combine(_dir, "notes.json");
        // On invalid JSON, Get is expected to return empty notes instead of throwing.
        File.WriteAllText(path, "{ not json");
        NotesRepository repository = new(path);

        Assert.Empty(repository.Get().Notes);
        repository.Save(new NotesEntity { Notes = { ["AAPL"] = new NoteEntity { Text = "earnings" } } });

        // The broken content is kept in a .corrupt file next to the path when the next save
        // happens, and the new notes read back normally.
        Assert.Equal("{ not json", File.ReadAllText(path + ".corrupt"));
        Assert.Equal("earnings", new NotesRepository(path).Get().Notes["AAPL"].Text);
    }

    [Fact]
    public void Alerts_drawings_and_prop_accounts_survive_a_restart_without_incomplete_entries()
    {
        string alerts = Path.Combine(_dir, "price-alerts.json"), drawings = Path.Combine(_dir, "chart-drawings.json"), rules = Path.Combine(_dir, "prop-rules.json");
        // Alert y has a null Contract, drawing n has null Points, one prop account has a null
        // State and one is left at its defaults. The reads expect only x, d and DU1 to remain,
        // with DU1's State filled in again.
        new PriceAlertRepository(alerts).Save([new PriceAlertEntity { Id = "x", Price = 101.5 }, new PriceAlertEntity { Id = "y", Contract = null! }]);
        new ChartDrawingRepository(drawings).Save(new ChartDrawingFileEntity { Drawings = [new ChartDrawingEntity { Id = "d" }, new ChartDrawingEntity { Id = "n", Points = null! }] });
        new PropRuleRepository(rules).Save(new PropRulesFileEntity { Accounts = [new PropAccountEntity { Account = "DU1", State = null! }, new PropAccountEntity()] });

        Assert.Equal(101.5, new PriceAlertRepository(alerts).Get().Single().Price);
        Assert.Equal("d", new ChartDrawingRepository(drawings).Get().Drawings.Single().Id);
        Assert.NotNull(new PropRuleRepository(rules).Get().Accounts.Single().State);
    }
}
