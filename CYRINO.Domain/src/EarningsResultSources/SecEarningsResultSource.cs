/*
 * Builds today's earnings results from the SEC current-filings feed of 8-K forms and maps each
 * filer CIK to its ticker symbols. Per-day state is kept across calls and cleared when the
 * requested day changes: accession numbers already read, the earliest qualifying filing per CIK,
 * and the last fetch time. The CIK-to-ticker map is loaded once on first use. Under a semaphore,
 * GetResultsAsync re-reads the feed through ReadFeedAsync when the interval has passed, then
 * expands the stored filings into one result per ticker.
 */
using CYRINO.Contracts.Dtos.Calendar;
using CYRINO.Contracts.Enums;
using CYRINO.Contracts.Helpers;
using CYRINO.Contracts.Interfaces.IApiClients;
using CYRINO.Contracts.Interfaces.IEarningsResultSources;

namespace CYRINO.Domain.EarningsResultSources
{
    public class SecEarningsResultSource : IEarningsResultSource
    {
        public SecEarningsResultSource(ISecApiClient secApiClient, TimeProvider timeProvider)
        {
            _secApiClient = secApiClient;
            _timeProvider = timeProvider;
        }

        public string Name => "SEC EDGAR";
        public EarningsDataSource Source => EarningsDataSource.SecResults;

        public TimeSpan GetRefreshInterval(DateTimeOffset now) => EarningsResultHelpers.GetSecInterval(now, _zone);


        public async Task<IReadOnlyList<EarningsResultDto>> GetResultsAsync(EarningsResultQueryDto query, CancellationToken cancellationToken = default)
        {
            DateTimeOffset now = _timeProvider.GetUtcNow();

            // Only today's date is served; any other date returns empty.
            if (query.Date != CalendarHelpers.GetToday(now))
                return Array.Empty<EarningsResultDto>();

            await _gate.WaitAsync(cancellationToken);

            try
            {
                // On a new day all per-day state is cleared, and resetting _fetchedAt to MinValue
                // forces a feed read below.
                if (_day != query.Date)
                {
                    _day = query.Date;
                    _seen.Clear();
                    _releases.Clear();
                    _fetchedAt = DateTimeOffset.MinValue;
                }

                // Loaded once per instance and kept across days. If the call throws, the field
                // stays null and the load is tried again on the next call.
                _tickers ??= GroupByCik(await _secApiClient.GetTickerCiksAsync(cancellationToken));

                if (query.Refresh || now - _fetchedAt >= GetRefreshInterval(now))
                {
                    await ReadFeedAsync(cancellationToken);
                    // Set only after a read that did not throw. A read that fails part-way keeps
                    // whatever it already added to _seen and _releases.
                    _fetchedAt = _timeProvider.GetUtcNow();
                }

                // A CIK that maps to two tickers yields two results with the same ReportedAt and
                // FilingUrl. A CIK missing from the map yields none.
                IReadOnlyList<EarningsResultDto> results = [.. _releases.Values.SelectMany(filing => _tickers.GetValueOrDefault(filing.Cik, new List<string>()).Select(symbol => new EarningsResultDto
                {
                    Symbol = symbol,
                    Date = _day,
                    ReportedAt = filing.AcceptedAt,
                    Source = Name,
                    FilingUrl = filing.Url
                }))];

                return results;
            }
            finally
            {
                _gate.Release();
            }
        }


        /// <summary>
        /// Reads pages newest-first and stops at the first filing from an earlier trade day. A page
        /// that holds an already-read accession number also ends the scan after that page, as does
        /// a page with fewer than 100 filings, or after six pages (offsets 0 through 500).
        /// </summary>
        private async Task ReadFeedAsync(CancellationToken cancellationToken)
        {
            // A snapshot is taken so that filings added during this same read do not count as seen
            // before and end the scan early.
            HashSet<string> seenBefore = _seen.ToHashSet();
            int page = 0;

            while (page < 6)
            {
                IReadOnlyList<SecCurrentFilingDto> filings = await _secApiClient.GetCurrentFilingsAsync("8-K", page * 100, cancellationToken);
                bool stop = false;

                foreach (SecCurrentFilingDto filing in filings)
                {
                    if (TradeJournalHelpers.GetTradeDay(filing.AcceptedAt, _zone) < _day)
                    {
                        stop = true;
                        break;
                    }

                    // Uses continue, not break, so the rest of this page is still processed. The
                    // stop flag then prevents fetching the next page.
                    if (seenBefore.Contains(filing.AccessionNumber))
                    {
                        stop = true;
                        continue;
                    }

                    // Every filing of the day is recorded here, before the form filter, so
                    // non-earnings filings also mark where the next read can stop.
                    _seen.Add(filing.AccessionNumber);

                    // The ordinal prefix test also admits forms that begin with "8-K" followed by
                    // more text. Only filings whose Items contains "2.02" are kept.
                    if (!filing.Form.StartsWith("8-K", StringComparison.Ordinal) || !filing.Items.Contains("2.02"))
                        continue;

                    // Keeps the earliest accepted qualifying filing per CIK, so a later filing
                    // from the same company does not replace it.
                    if (!_releases.TryGetValue(filing.Cik, out SecCurrentFilingDto? existing) || filing.AcceptedAt < existing.AcceptedAt)
                        _releases[filing.Cik] = filing;
                }

                if (stop || filings.Count < 100)
                    return;

                page++;
            }
        }

        /// <summary>
        /// Inverts the ticker-to-CIK map. For example, {"AAA":1, "AAB":1, "CCC":2} becomes
        /// {1:["AAA","AAB"], 2:["CCC"]}.
        /// </summary>
        private static Dictionary<int, List<string>> GroupByCik(IReadOnlyDictionary<string, int> ciks)
        {
            return ciks.GroupBy(x => x.Value).ToDictionary(x => x.Key, x => x.Select(y => y.Key).ToList());
        }


        private readonly ISecApiClient _secApiClient;
        private readonly TimeProvider _timeProvider;
        private readonly SemaphoreSlim _gate = new(1, 1);
        private readonly TimeZoneInfo _zone = TradeJournalHelpers.GetTradeDayTimeZone();
        private readonly HashSet<string> _seen = new();
        private readonly Dictionary<int, SecCurrentFilingDto> _releases = new();
        private Dictionary<int, List<string>>? _tickers;
        private DateOnly _day;
        private DateTimeOffset _fetchedAt = DateTimeOffset.MinValue;
    }
}
