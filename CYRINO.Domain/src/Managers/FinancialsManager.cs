/*
 * Serves per-ticker fundamentals fetched from the SEC and caches them in memory, with a lifetime
 * that depends on whether figures were found. GetFinancialsAsync checks the cache, then a shared
 * back-off window, and then joins or starts a single lookup task for the ticker. LookUpAsync
 * resolves the ticker to a CIK through a memoized ticker map, fetches company facts, builds the
 * result and caches it. A failure opens a back-off window, during which callers get stale data or
 * an Unavailable result. The dictionaries, the map task and the back-off time are all guarded by
 * one lock.
 */
using CYRINO.Contracts.Constants;
using CYRINO.Contracts.Dtos.Contracts;
using CYRINO.Contracts.Dtos.Fundamentals;
using CYRINO.Contracts.Enums;
using CYRINO.Contracts.Helpers;
using CYRINO.Contracts.Interfaces.IApiClients;
using CYRINO.Contracts.Interfaces.IManagers;
using Microsoft.Extensions.Logging;

namespace CYRINO.Domain.Managers
{
    /// <summary>
    /// Singleton.  Long-term fundamentals from the SEC, loaded on demand
    /// and cached per ticker.  Concurrent requests for the same ticker
    /// share one lookup; after a failure, lookups back off for a while.
    /// </summary>
    public class FinancialsManager : IFinancialsManager
    {
        private ISecApiClient _secApiClient;
        private IMessageLogManager _messageLogManager;
        private TimeProvider _timeProvider;
        private ILogger<FinancialsManager> _logger;
        /// <summary>
        /// Protects _cache, _inFlight, _ciks and _retryAfter, and no await ever happens while it is
        /// held.
        /// </summary>
        private readonly Lock _lock = new();
        /// <summary>
        /// Keyed case-insensitively. The load time is compared against GetTtl to decide freshness,
        /// and stale entries are kept so they can be served during back-off.
        /// </summary>
        private readonly Dictionary<string, (FinancialsDto Financials, DateTimeOffset LoadedAt)>
            _cache = new(StringComparer.OrdinalIgnoreCase);
        /// <summary>
        /// Holds the running lookup for each ticker so that concurrent callers await the same task.
        /// LookUpAsync removes its own entry when it finishes.
        /// </summary>
        private readonly Dictionary<string, Task<FinancialsDto>> _inFlight =
            new(StringComparer.OrdinalIgnoreCase);
        /// <summary>
        /// The ticker-to-CIK map request, created lazily and shared by GetCiksAsync.
        /// </summary>
        private Task<IReadOnlyDictionary<string, int>>? _ciks;
        /// <summary>
        /// Starts at MinValue, so no back-off applies until the first failure.
        /// </summary>
        private DateTimeOffset _retryAfter = DateTimeOffset.MinValue;


        public FinancialsManager(ISecApiClient secApiClient,
                                 IMessageLogManager messageLogManager,
                                 TimeProvider timeProvider,
                                 ILogger<FinancialsManager> logger)
        {
            _secApiClient = secApiClient;
            _messageLogManager = messageLogManager;
            _timeProvider = timeProvider;
            _logger = logger;
        }


        public async Task<FinancialsDto> GetFinancialsAsync(ContractDto contract,
                                                            CancellationToken cancellationToken = default)
        {
            // Ineligible contracts never reach the SEC and are never cached.
            if (!MarketCapHelpers.IsEligible(contract))
            {
                return new FinancialsDto
                {
                    Status = FinancialsStatus.NotApplicable
                };
            }

            string ticker = MarketCapHelpers.GetSecTicker(contract.Symbol);
            FinancialsDto? cached;
            Task<FinancialsDto>? lookUp;

            using (_lock.EnterScope())
            {
                DateTimeOffset now = _timeProvider.GetUtcNow();

                // entry is only used when cached is non-null, and the next condition checks that
                // first.
                cached = _cache.TryGetValue(ticker, out var entry) ? entry.Financials : null;

                // For example, an Available entry loaded at time T is returned as-is until T plus
                // FoundTtl. Any other status uses NotFiledTtl instead.
                if (cached != null &&
                    now - entry.LoadedAt < GetTtl(cached))
                {
                    return cached;
                }

                // During back-off no new lookup starts, even for a ticker never looked up before;
                // that ticker gets Unavailable.
                if (now < _retryAfter)
                {
                    return cached ??
                      new FinancialsDto
                      {
                          Status = FinancialsStatus.Unavailable
                      };
                }

                // The check and the registration share one lock scope, so two callers cannot start
                // two lookups. Task.Run runs LookUpAsync on another thread, and its finally must
                // wait for this lock. That ordering stores the entry before it can be removed.
                if (!_inFlight.TryGetValue(ticker, out lookUp))
                {
                    lookUp = Task.Run(() => LookUpAsync(ticker, cached));
                    _inFlight[ticker] = lookUp;
                }
            }

            // Cancelling ends only this caller's wait. The shared lookup keeps running and still
            // fills the cache.
            return await lookUp.WaitAsync(cancellationToken);
        }


        private async Task<FinancialsDto> LookUpAsync(string ticker, FinancialsDto? cached)
        {
            try
            {
                var map = await GetCiksAsync();

                // A ticker missing from the map skips the facts request and becomes NotFiled,
                // which is cached like any other result.
                SecCompanyFactsDto? facts = map.TryGetValue(ticker, out int cik)
                        ? await _secApiClient.GetCompanyFinancialFactsAsync(cik, FinancialsConstants.Concepts)
                        : null;

                FinancialsDto financials = facts != null
                        ? FinancialsHelpers.Build(facts.Facts, facts.EntityName)
                        : new FinancialsDto
                        { Status = FinancialsStatus.NotFiled };

                using (_lock.EnterScope())
                {
                    _cache[ticker] = (financials, _timeProvider.GetUtcNow());
                }
                return financials;
            }
            catch (Exception ex)
            {
                LogHelpers.LogCaught(_logger, ex, LogLevel.Debug, nameof(LookUpAsync));

                // Only a failure that finds no open window sets a new one and reports it. Failures
                // inside an open window just return, so each window yields one warning.
                bool shouldReport = false;

                using (_lock.EnterScope())
                {
                    DateTimeOffset now = _timeProvider.GetUtcNow();
                    if (now >= _retryAfter)
                    {
                        _retryAfter = now + SecConstants.FailureBackoff;
                        shouldReport = true;
                    }
                }

                if (shouldReport)
                {
                    _messageLogManager.Add(MessageSeverity.Warning,
                                           "SEC",
                                           "Financial statements unavailable (" + ticker + "): " + ex.Message,
                                           ex);
                }

                // Stale data is returned but not re-stored, so it keeps its old load time and the
                // first call after back-off retries.
                return cached ??
                                new FinancialsDto
                                {
                                    Status = FinancialsStatus.Unavailable
                                };
            }
            finally
            {
                // Runs on success and failure alike, so a later request starts a fresh lookup
                // instead of reusing a finished task.
                using (_lock.EnterScope())
                {
                    _inFlight.Remove(ticker);
                }
            }
        }


        /// <summary>
        /// Only Available results get FoundTtl, and every other cached status, NotFiled included,
        /// uses NotFiledTtl.
        /// </summary>
        private static TimeSpan GetTtl(FinancialsDto financials)
        {
            return financials.Status == FinancialsStatus.Available
                    ? FinancialsConstants.FoundTtl
                    : FinancialsConstants.NotFiledTtl;
        }


        private Task<IReadOnlyDictionary<string, int>> GetCiksAsync()
        {
            using (_lock.EnterScope())
            {
                // A faulted or canceled map task is replaced so that a later lookup retries. A
                // successful or still-running task is reused for the manager's lifetime.
                if (_ciks == null ||
                    _ciks.IsFaulted ||
                    _ciks.IsCanceled)
                {
                    _ciks = _secApiClient.GetTickerCiksAsync();
                }

                return _ciks;
            }
        }
    }
}
