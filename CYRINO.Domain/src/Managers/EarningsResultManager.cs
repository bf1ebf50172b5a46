using CYRINO.Contracts.Constants;
using CYRINO.Contracts.Dtos.Calendar;
using CYRINO.Contracts.Helpers;
using CYRINO.Contracts.Enums;
using CYRINO.Contracts.Interfaces.IEarningsResultSources;
using CYRINO.Contracts.Interfaces.IManagers;
using CYRINO.Contracts.Requests.Calendar;
using DrabeTia.Validation.Contracts;
using DrabeTia.Validation.Domain;
using Microsoft.Extensions.Logging;

namespace CYRINO.Domain.Managers;

/// <summary>
/// Asks every enabled source at once and merges the answers. A source that fails is
/// left out of the merge instead of breaking it, so one failing source cannot stop the
/// rest from working.
/// </summary>
public class EarningsResultManager : IEarningsResultManager
{
    #region Private Variables

    private readonly IReadOnlyList<IEarningsResultSource> _sources;
    private readonly IMessageLogManager _messageLogManager;
    private readonly ISettingsManager _settingsManager;
    private readonly ILogger<EarningsResultManager> _logger;
    /// <summary>
    /// Last failure message per source, so a repeated identical failure is logged once; an entry is
    /// removed when that source next answers.
    /// </summary>
    private readonly Dictionary<IEarningsResultSource, string> _lastFailures = new();
    /// <summary>
    /// Guards _lastFailures, since the sources are asked concurrently and their answers complete on
    /// any thread.
    /// </summary>
    private readonly Lock _lock = new();

    #endregion

    #region Constructors

    public EarningsResultManager(IEnumerable<IEarningsResultSource> sources,
        IMessageLogManager messageLogManager, ISettingsManager settingsManager,
        ILogger<EarningsResultManager> logger)
    {
        _settingsManager = settingsManager;
        _logger = logger;
        _sources = [.. sources];
        _messageLogManager = messageLogManager;
    }

    #endregion

    #region Public Methods

    /// <inheritdoc />
    public async Task<IReadOnlyList<EarningsResultDto>> GetResultsAsync(GetEarningsResultsRequest request,
        CancellationToken cancellationToken = default)
    {
        request.Validate();
        // Symbols are reduced to their keys and deduplicated, so two spellings of one symbol give
        // one query entry and match the same results.
        var wanted = request.Symbols.Select(EarningsResultHelpers.GetSymbolKey).ToHashSet();
        if (wanted.Count == 0)
            return [];

        var query = new EarningsResultQueryDto
        {
            Date = request.Date,
            Symbols = [.. wanted],
            Refresh = request.Refresh
        };
        var sources = GetEnabledSources();
        if (sources.Count == 0)
            return [];
        // All enabled sources run at once; AskAsync never throws except on cancellation, so one
        // failing source cannot fault WhenAll.
        var answers = await Task.WhenAll(sources.Select(x => AskAsync(x, query, cancellationToken)));

        var results = new List<EarningsResultDto>();
        // Merged answers are filtered again by key, so a source returning extra symbols cannot add
        // them to the result.
        results.AddRange(EarningsResultHelpers.Merge(answers).Where(x => wanted.Contains(EarningsResultHelpers.GetSymbolKey(x.Symbol))));
        return results;
    }

    /// <inheritdoc />
    public TimeSpan GetPollInterval(DateTimeOffset now)
    {
        var sources = GetEnabledSources();
        // With no enabled source the fixed interval is used; otherwise the shortest interval wins,
        // so the most eager source sets the pace.
        return sources.Count == 0
            ? EarningsResultConstants.SecInterval
            : sources.Min(x => x.GetRefreshInterval(now));
    }

    #endregion

    #region Private Methods

    // The sources that are switched on. A source nobody enabled is not asked, so it is
    // not taken into account either.
    private List<IEarningsResultSource> GetEnabledSources()
    {
        var settings = _settingsManager.GetAppSettings();
        return _sources.Where(x => CalendarHelpers.IsEnabled(x.Source, settings)).ToList();
    }

    // Asks one source and turns a failure into an empty answer so the others still count.
    // A failure is saved to the message log once, and repeats of the same message are
    // skipped until the source answers again.
    private async Task<IReadOnlyList<EarningsResultDto>> AskAsync(IEarningsResultSource source,
        EarningsResultQueryDto query, CancellationToken cancellationToken)
    {
        try
        {
            var results = await source.GetResultsAsync(query, cancellationToken);
            lock (_lock)
                _lastFailures.Remove(source);
            return results;
        }
        catch (Exception ex) when (ex is not OperationCanceledException || !cancellationToken.IsCancellationRequested)
        {
            bool changed;
            lock (_lock)
            {
                // Logs only when the message differs from the last one for this source, so a
                // steady failure is reported once until it changes or clears.
                changed = !_lastFailures.TryGetValue(source, out var last) || last != ex.Message;
                _lastFailures[source] = ex.Message;
            }
            if (changed)
                _messageLogManager.Add(MessageSeverity.Warning, "Calendar",
                    ValidationCodes.CalendarValidationCodes.EarningsResultSourceFailed.GetValidationMessage(source.Name, ex.Message),
                    ex);
            return [];
        }
    }
    #endregion
}
