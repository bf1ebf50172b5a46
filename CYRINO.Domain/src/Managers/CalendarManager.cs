/*
 * Merges calendar events from the registered calendar sources that settings mark as enabled, and
 * tracks which sources and earnings datasets are enabled. The enable and disable methods only
 * write through the settings manager. The constructor subscribes to AppSettingsChanged, and that
 * handler compares the new enabled lists with its cached ones, raising SourcesChanged or
 * EarningsDataSourcesChanged only when they differ. Live queries run AskAsync against each enabled
 * source concurrently; it turns unavailability and non-cancellation exceptions into failure
 * results, so one bad source does not fail the call. Cached queries read each source's persisted
 * cache on a thread-pool task and return null when none has data.
 */
using CYRINO.Contracts.Dtos.Calendar;
using CYRINO.Contracts.Dtos.Settings;
using CYRINO.Contracts.Enums;
using CYRINO.Contracts.Enums.ValidationCodes;
using CYRINO.Contracts.Helpers;
using CYRINO.Contracts.Interfaces.ICalendarSources;
using CYRINO.Contracts.Interfaces.IManagers;
using CYRINO.Contracts.Requests.Calendar;
using CYRINO.Contracts.Requests.Settings;
using Microsoft.Extensions.Logging;
using DrabeTia.Exceptions;
using DrabeTia.Validation.Contracts;
using DrabeTia.Validation.Domain;

namespace CYRINO.Domain.Managers;

/// <summary>
/// Calendar manager: harmonizes events from every enabled
/// <see cref="ICalendarSource"/>, and owns the enabled/disabled set.
/// </summary>
public class CalendarManager : ICalendarManager
{
    /// <summary>
    /// Copied once in the constructor, so the registration order is fixed and sets the order of
    /// GetSources output and of the per-source results.
    /// </summary>
    private readonly IReadOnlyList<ICalendarSource> _sources;
    private readonly ISettingsManager _settingsManager;
    private readonly TimeProvider _timeProvider;
    private readonly ILogger<CalendarManager> _logger;
    /// <summary>
    /// Last-seen enabled sets, read only by OnAppSettingsChanged for change detection; queries
    /// re-read settings instead.
    /// </summary>
    private IReadOnlyList<CalendarSource> _enabled;
    private IReadOnlyList<EarningsDataSource> _earningsEnabled;

    /// <summary>Creates the manager.</summary>
    public CalendarManager(
        IEnumerable<ICalendarSource> sources,
        ISettingsManager settingsManager,
        TimeProvider timeProvider,
        ILogger<CalendarManager> logger)
    {
        _logger = logger;
        var list = new List<ICalendarSource>();
        list.AddRange(sources);
        _sources = list;
        _settingsManager = settingsManager;
        _timeProvider = timeProvider;
        // Takes the startup snapshot, so the first settings change is compared against the state
        // at construction.
        var settings = settingsManager.GetAppSettings();
        _enabled = CalendarHelpers.GetEnabledSources(settings);
        _earningsEnabled = CalendarHelpers.GetEnabledEarningsDataSources(settings);
        settingsManager.AppSettingsChanged += OnAppSettingsChanged;
    }

    /// <summary>Raised when the enabled source set changed.</summary>
    public event Action? SourcesChanged;

    /// <summary>Raised when the enabled shipped-dataset set changed.</summary>
    public event Action? EarningsDataSourcesChanged;

    /// <summary>Returns every source and whether it is enabled.</summary>
    public IReadOnlyList<CalendarSourceStateDto> GetSources()
    {
        // Settings are re-read on each call, so IsEnabled reflects the saved state rather than the
        // cached _enabled list.
        var settings = _settingsManager.GetAppSettings();
        var list = new List<CalendarSourceStateDto>();
        // One entry per registered source, enabled or not; UnavailableReason stays null for
        // available sources.
        list.AddRange(_sources.Select(x => new CalendarSourceStateDto
        {
            Source = x.Id,
            Name = x.Name,
            IsEnabled = CalendarHelpers.IsEnabled(x.Id, settings),
            IsAvailable = x.IsAvailable,
            UnavailableReason = x.IsAvailable ? null : x.UnavailableMessage,
        }));
        return new List<CalendarSourceStateDto>(list);
    }

    /// <summary>Enables or disables a calendar source.</summary>
    public void SetSourceEnabled(CalendarSource source, bool enabled)
    {
        // Only persists the choice; SourcesChanged fires later, from OnAppSettingsChanged, and
        // only if the enabled list actually changed.
        _settingsManager.SaveCalendarSource(new SaveCalendarSourceRequest
        {
            Source = source,
            Enabled = enabled,
        });
    }

    /// <summary>Returns the shipped-dataset states from settings.</summary>
    public IReadOnlyList<EarningsDataSourceStateDto> GetEarningsDataSources()
    {
        var settings = _settingsManager.GetAppSettings();
        var list = new List<EarningsDataSourceStateDto>();
        // Lists every EarningsDataSource enum value, not only the enabled ones.
        list.AddRange(Enum.GetValues<EarningsDataSource>().Select(x => new EarningsDataSourceStateDto
        {
            Source = x,
            Name = CalendarHelpers.GetEarningsDataSourceName(x),
            IsEnabled = CalendarHelpers.IsEnabled(x, settings),
        }));
        return new List<EarningsDataSourceStateDto>(list);
    }

    /// <summary>Enables or disables one shipped dataset.</summary>
    public void SetEarningsDataSourceEnabled(EarningsDataSource source, bool enabled)
    {
        _settingsManager.SaveEarningsDataSource(new SaveEarningsDataSourceRequest
        {
            Source = source,
            Enabled = enabled,
        });
    }

    /// <summary>
    /// Queries every enabled source in parallel and merges the
    /// successful results by day.
    /// </summary>
    public async Task<CalendarResultDto> GetEventsAsync(
        GetCalendarEventsRequest request,
        CancellationToken cancellationToken = default)
    {
        request.Validate();
        var now = _timeProvider.GetUtcNow();
        // The range is resolved against today as derived from the UTC now, and that same now is
        // stamped into FetchedAt.
        var (start, end) = CalendarHelpers.GetDates(request.Range, CalendarHelpers.GetToday(now));

        var settings = _settingsManager.GetAppSettings();
        var enabled = _sources
            .Where(x => CalendarHelpers.IsEnabled(x.Id, settings))
            .ToList();

        // With nothing enabled, no source is queried and an UnsupportedSource result with no days
        // is returned.
        if (enabled.Count == 0)
        {
            return new CalendarResultDto
            {
                Status = CalendarStatus.UnsupportedSource,
                Start = start,
                End = end,
                Message = CalendarValidationCodes.UnsupportedSource5.GetValidationMessage(),
                FetchedAt = now,
            };
        }

        var query = new CalendarSourceQueryDto
        {
            Days = CalendarHelpers.GetDays(start, end),
            Filter = request.Filter,
            Refresh = request.Refresh,
        };

        // AskAsync converts every failure except cancellation into a result, so WhenAll only
        // faults on cancellation; the results follow the order of enabled.
        var results = await Task
            .WhenAll(enabled.Select(x => AskAsync(x, query, cancellationToken)));

        var ok = results
            .Where(x => x.Item2.Status == CalendarStatus.Success)
            .ToList();
        // Includes sources skipped as unavailable, since AskAsync reports them as
        // SourceUnavailable failures.
        var errors = results
            .Where(x => x.Item2.Status != CalendarStatus.Success)
            .Select(x => new CalendarSourceErrorDto
            {
                Source = x.Item1.Id,
                Status = x.Item2.Status,
                Message = x.Item2.Message ?? string.Empty,
            })
            .ToList();

        // If every source failed, one failure keeps its own status and message; with two, say A
        // and B, the status is SourceUnavailable and the message is "A: msgA", a newline, then "B:
        // msgB".
        if (ok.Count == 0)
        {
            return new CalendarResultDto
            {
                // A single failure keeps its own status; several report
                // a generic one.
                Status = errors.Count == 1 ? errors[0].Status : CalendarStatus.SourceUnavailable,
                Start = start,
                End = end,
                Message = errors.Count == 1
                    ? errors[0].Message
                    : string.Join(
                        Environment.NewLine,
                        errors.Select(x => $"{CalendarHelpers.GetSourceName(x.Source)}: {x.Message}")),
                FetchedAt = now,
                SourceErrors = errors,
            };
        }

        // Any single success makes the whole result Success; the truncated-day sets are unioned
        // into a HashSet, so a day truncated by several sources appears once.
        var merged = new CalendarResultDto
        {
            Status = CalendarStatus.Success,
            Start = start,
            End = end,
            Days = CalendarHelpers.GroupByDay(
                ok.SelectMany(x => x.Item2.Events),
                ok.SelectMany(x => x.Item2.TruncatedDays).ToHashSet()),
            FetchedAt = now,
            Sources = new List<CalendarSource>(ok.Select(x => x.Item1.Id)),
        };
        // Hard failures of other sources are reported next to warnings from successful ones;
        // warnings carry Status Success, which lets consumers tell the two apart.
        var softErrors = new List<CalendarSourceErrorDto>();
        softErrors.AddRange(errors);
        softErrors.AddRange(ok
            .Where(x => !string.IsNullOrEmpty(x.Item2.Warning))
            .Select(x => new CalendarSourceErrorDto
            {
                Source = x.Item1.Id,
                Status = CalendarStatus.Success,
                Message = x.Item2.Warning,
            }));
        merged.SourceErrors = new List<CalendarSourceErrorDto>(softErrors);
        return merged;
    }

    /// <summary>
    /// Serves events from the sources' persisted caches only; returns
    /// null when no enabled source has cached data.
    /// </summary>
    public Task<CalendarResultDto?> GetCachedEventsAsync(
        GetCalendarEventsRequest request,
        CancellationToken cancellationToken = default)
    {
        request.Validate();
        var now = _timeProvider.GetUtcNow();
        var (start, end) = CalendarHelpers.GetDates(request.Range, CalendarHelpers.GetToday(now));
        var settings = _settingsManager.GetAppSettings();
        var enabled = _sources
            .Where(x => CalendarHelpers.IsEnabled(x.Id, settings))
            .ToList();
        // Unlike the live query, Refresh is left unset here.
        var query = new CalendarSourceQueryDto
        {
            Days = CalendarHelpers.GetDays(start, end),
            Filter = request.Filter,
        };

        // Run off the request's synchronization context.
        return Task.Run(() =>
        {
            // Unavailable sources are not skipped here; any source whose cache read returns null
            // is dropped.
            var pairs = enabled
                .Select(x => new
                {
                    Source = x,
                    Result = x.GetCachedEvents(query),
                })
                .Where(x => x.Result is not null)
                .Select(x => new
                {
                    x.Source,
                    Result = x.Result!,
                })
                .ToList();
            // Null lets callers tell "no cache at all" from a cached but empty result.
            if (pairs.Count == 0)
            {
                return null;
            }

            // FetchedAt is the oldest cache timestamp, with a missing one counted as now; caches
            // from 09:00 and 10:30 give 09:00.
            var merged = new CalendarResultDto
            {
                Status = CalendarStatus.Success,
                Start = start,
                End = end,
                Days = CalendarHelpers.GroupByDay(
                    pairs.SelectMany(x => x.Result.Events),
                    pairs.SelectMany(x => x.Result.TruncatedDays).ToHashSet()),
                FetchedAt = pairs.Min(x => x.Result.FetchedAt ?? now),
                Sources = new List<CalendarSource>(pairs.Select(x => x.Source.Id)),
                IsCached = true,
            };
            // The cast makes the lambda's return type nullable so it agrees with the null branch
            // above.
            return (CalendarResultDto?)merged;
        }, cancellationToken);
    }

    private async Task<(ICalendarSource, CalendarSourceResultDto)> AskAsync(
        ICalendarSource source,
        CalendarSourceQueryDto query,
        CancellationToken cancellationToken)
    {
        // Unavailable sources are never called and get a SourceUnavailable failure carrying their
        // own message.
        if (!source.IsAvailable)
        {
            return (
                source,
                CalendarSourceResultDto.Failure(
                    CalendarStatus.SourceUnavailable,
                    source.UnavailableMessage));
        }

        // The exception filter lets OperationCanceledException escape so cancellation aborts the
        // whole WhenAll; any other exception is logged as a warning and becomes a
        // SourceUnavailable failure with the exception message.
        try
        {
            var result = await source.GetEventsAsync(query, cancellationToken);
            return (source, result);
        }
        catch (Exception ex) when (ex is not OperationCanceledException)
        {
            _logger.LogCaught(ex, LogLevel.Warning, nameof(AskAsync));
            return (
                source,
                CalendarSourceResultDto.Failure(CalendarStatus.SourceUnavailable, ex.Message));
        }
    }

    private void OnAppSettingsChanged(AppSettingsDto settings)
    {
        // The earnings check runs first and independently, so one settings change can raise both
        // events, earnings first.
        var earningsEnabled = CalendarHelpers.GetEnabledEarningsDataSources(settings);
        if (!earningsEnabled.SequenceEqual(_earningsEnabled))
        {
            _earningsEnabled = earningsEnabled;
            EarningsDataSourcesChanged?.Invoke();
        }

        var enabled = CalendarHelpers.GetEnabledSources(settings);
        // SequenceEqual is order-sensitive, so the same sources in a different order still count
        // as a change.
        if (enabled.SequenceEqual(_enabled))
        {
            return;
        }

        _enabled = enabled;
        SourcesChanged?.Invoke();
    }
}
