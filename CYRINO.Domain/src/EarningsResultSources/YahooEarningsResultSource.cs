using CYRINO.Contracts.Constants;
using CYRINO.Contracts.Dtos.Calendar;
using CYRINO.Contracts.Enums;
using CYRINO.Contracts.Helpers;
using CYRINO.Contracts.Interfaces.IApiClients;
using CYRINO.Contracts.Interfaces.IEarningsResultSources;

namespace CYRINO.Domain.EarningsResultSources;

/// <summary>
/// Holds each day's answer in memory and lets only one fetch run at a time, so callers asking for
/// the same day share one fetch rather than each paging through the service.
/// </summary>
public class YahooEarningsResultSource : IEarningsResultSource
{
    private IYahooApiClient yahooApiClient;
    private TimeProvider timeProvider;
    private readonly SemaphoreSlim _gate;
    private readonly Dictionary<DateOnly, (IReadOnlyList<EarningsResultDto> Results, DateTimeOffset FetchedAt)> _answers;

    public YahooEarningsResultSource(
        IYahooApiClient yahooApiClient,
        TimeProvider timeProvider)
    {
        this.yahooApiClient = yahooApiClient;
        this.timeProvider = timeProvider;
        _gate = new SemaphoreSlim(1, 1);
        _answers = new Dictionary<DateOnly, (IReadOnlyList<EarningsResultDto> Results, DateTimeOffset FetchedAt)>();
    }

    public string Name => "Yahoo Finance";

    public EarningsDataSource Source => EarningsDataSource.YahooResults;

    public TimeSpan GetRefreshInterval(DateTimeOffset now)
    {
        return EarningsResultConstants.YahooInterval;
    }

    public async Task<IReadOnlyList<EarningsResultDto>> GetResultsAsync(
        EarningsResultQueryDto query,
        CancellationToken cancellationToken = default)
    {
        // Yahoo has nothing to say about a day that has not happened yet.
        var now = timeProvider.GetUtcNow();
        var today = CalendarHelpers.GetToday(now);

        if (query.Date > today)
        {
            return Array.Empty<EarningsResultDto>();
        }

        // The gate also guards the dictionary of held answers, which is not safe to touch from two
        // callers at once.
        await _gate.WaitAsync(cancellationToken);

        try
        {
            // Today's results are still coming in, so they go stale after the refresh interval; a
            // past day's results age by the longer past-day time to live.
            var ttl = query.Date == today
                ? GetRefreshInterval(now)
                : EarningsResultConstants.PastDayTtl;

            // A held answer is used only while it is younger than its time to live.
            if (!query.Refresh && _answers.TryGetValue(query.Date, out var held) && now - held.FetchedAt < ttl)
            {
                return held.Results;
            }

            var results = new List<EarningsResultDto>();
            var offset = 0;

            // Up to four pages of a hundred, a cap kept in case the service reports a total that keeps growing as we go.
            for (var page = 0; page < 4; page++)
            {
                var answer = await yahooApiClient.GetEarningsPageAsync(query.Date, offset, cancellationToken);

                // The first page always comes. A later one that does not start where the last ended has had the ground
                // move under it, and the rows that preceded it have already been kept.
                if (page > 0 && answer.First != offset + 1)
                {
                    break;
                }

                // Rows without figures are dropped, but the offset still advances by every row
                // returned so paging stays aligned. For example, a page of 100 rows with 60
                // carrying figures keeps 60, moves the offset to 100, and the next page must start
                // at 101.
                results.AddRange(answer.Rows.Where(x => x.HasFigures));
                offset += answer.Rows.Count;

                // A short page is the last one. A total of zero is read as unknown and never ends
                // the loop by itself.
                if (answer.Rows.Count < 100 ||
                    (answer.Total > 0 && offset >= answer.Total))
                {
                    break;
                }
            }

            // The time is taken after the fetch, so the time to live counts from when the answer
            // arrived.
            _answers[query.Date] = (results, timeProvider.GetUtcNow());

            return results;
        }
        finally
        {
            _gate.Release();
        }
    }
}
