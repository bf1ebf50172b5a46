/*
 * Decides which news headlines raise an alert, using keywords from app settings and, when enabled,
 * the symbols of every watchlist item. Rules are rebuilt whenever settings or watchlists change,
 * and readers take the current keyword list and symbol set by reference under a lock and match
 * outside it. OnHeadlines counts recent matching headlines, plays one sound per batch if any match
 * and sound is enabled, and turns any error into a logged warning and a result of 0. RulesChanged
 * fires only when keywords or symbols actually differ.
 */
namespace CYRINO.Domain.Managers;

using Contracts.Constants;
using Contracts.Dtos.News;
using Contracts.Helpers;
using Contracts.Interfaces.IManagers;
using Contracts.Interfaces.IProcesses;
using Microsoft.Extensions.Logging;

public class NewsAlertManager : INewsAlertManager
{
    private readonly ILogger<NewsAlertManager> _logger;
    private readonly ISettingsManager _settingsManager;
    private readonly IWatchlistManager _watchlistManager;
    private readonly ISoundPlayer _soundPlayer;
    private readonly TimeProvider _timeProvider;
    private readonly Lock _lock = new();
    private IReadOnlyList<string> _keywords = [];
    private IReadOnlySet<string> _symbols = new HashSet<string>();
    private bool _sound;

    public NewsAlertManager(
        ISettingsManager settingsManager,
        IWatchlistManager watchlistManager,
        ISoundPlayer soundPlayer,
        TimeProvider timeProvider,
        ILogger<NewsAlertManager> logger)
    {
        _logger = logger;
        _settingsManager = settingsManager;
        _watchlistManager = watchlistManager;
        _soundPlayer = soundPlayer;
        _timeProvider = timeProvider;

        // Handlers are attached before the first Reload so the rules are already filled when the
        // constructor returns.
        settingsManager.AppSettingsChanged += Reload;
        watchlistManager.Changed += OnWatchlistsChanged;
        Reload(settingsManager.GetAppSettings());
    }

    public event Action? RulesChanged;

    public bool HasRules
    {
        get
        {
            using (_lock.EnterScope())
                return _keywords.Count > 0 || _symbols.Count > 0;
        }
    }

    public bool Matches(NewsHeadlineDto headline)
    {
        IReadOnlyList<string> keywords;
        IReadOnlySet<string> symbols;

        using (_lock.EnterScope())
        {
            keywords = _keywords;
            symbols = _symbols;
        }

        return headline.MatchesAlert(keywords, symbols);
    }

    public int OnHeadlines(IReadOnlyList<NewsHeadlineDto> headlines)
    {
        try
        {
            DateTimeOffset now = _timeProvider.GetUtcNow();

            // The age test runs first, so stale headlines skip the matching and its lock; a
            // headline stamped later than now has a negative age and still passes.
            int matches = headlines.Count(x =>
                now - x.Time <= NewsConstants.AlertMaxAge && Matches(x));

            bool sound;

            using (_lock.EnterScope())
                sound = _sound;

            // One sound for the whole batch, whether one or many headlines matched.
            if (matches > 0 && sound)
                _soundPlayer.PlayNews();

            return matches;
        }
        catch (Exception ex)
        {
            _logger.LogCaught(ex, LogLevel.Warning);
            return 0;
        }
    }

    private void OnWatchlistsChanged()
    {
        Reload(_settingsManager.GetAppSettings());
    }

    private void Reload(Contracts.Dtos.Settings.AppSettingsDto settings)
    {
        IReadOnlyList<string> keywords = NewsHelpers.ParseKeywords(settings.NewsAlertKeywords);

        // With the watchlist option off the symbol set is empty; symbols whose feed form is empty
        // are dropped and duplicates across watchlists collapse.
        HashSet<string> symbols = settings.NewsAlertWatchlist
            ? _watchlistManager.GetWatchlists()
                .SelectMany(x => _watchlistManager.GetItems(x.Id))
                .Select(x => x.Symbol.ToFeedSymbol())
                .Where(x => x.Length > 0)
                .ToHashSet()
            : [];

        bool changed;

        using (_lock.EnterScope())
        {
            // Keywords compare by order, so a reordered list counts as a change; a change only to
            // the sound flag is stored but raises no event.
            changed = !keywords.SequenceEqual(_keywords) || !symbols.SetEquals(_symbols);

            _keywords = keywords;
            _symbols = symbols;
            _sound = settings.NewsAlertSound;
        }

        // Raised after the lock is released, so handlers can call HasRules or Matches.
        if (changed)
            RulesChanged?.Invoke();
    }
}
