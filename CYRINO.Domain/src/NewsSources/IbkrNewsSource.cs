/*
 * Adapts an IBKR API client to the news-source contract. It lists providers, pages historical
 * headlines for one contract, caches broad-tape contracts per provider code, streams live
 * headlines and fetches article bodies. Providers and headlines passing through are stamped with
 * this source's id, and headlines also with a contract id and symbol. Live streaming runs one
 * background producer per feed, each writing into a single unbounded channel that the caller's
 * enumeration drains. Broad-tape feeds are streamed only for provider codes that an earlier
 * HasBroadTapeAsync call has cached, and leaving the enumeration cancels every producer through
 * one linked token.
 */
using CYRINO.Contracts.Dtos.Contracts;
using CYRINO.Contracts.Dtos.News;
using CYRINO.Contracts.Enums;
using CYRINO.Contracts.Helpers;
using CYRINO.Contracts.Interfaces.IApiClients;
using CYRINO.Contracts.Interfaces.IManagers;
using CYRINO.Contracts.Interfaces.INewsSources;
using CYRINO.Contracts.Requests.News;
using System.Collections.Concurrent;
using System.Runtime.CompilerServices;
using System.Threading.Channels;

namespace CYRINO.Domain.NewsSources;

/// <summary>
/// IBKR-backed news source.
/// </summary>
public class IbkrNewsSource : INewsSource
{
    private IIbkrApiClient _ibkrApiClient;
    private IMarketDataManager _marketDataManager;

    /// <summary>
    /// Filled only by HasBroadTapeAsync, keyed by provider code and holding the first broad-tape
    /// contract the client returned; entries are never removed.
    /// </summary>
    private readonly ConcurrentDictionary<string, ContractDto> _broadTapes = [];

    public IbkrNewsSource(IIbkrApiClient ibkrApiClient, IMarketDataManager marketDataManager)
    {
        _ibkrApiClient = ibkrApiClient;
        _marketDataManager = marketDataManager;
    }


    public string Id => "ibkr";
    public string Name => "Interactive Brokers";

    public NewsSourceCapabilities Capabilities =>
        NewsSourceCapabilities.History | NewsSourceCapabilities.Live |
        NewsSourceCapabilities.Articles | NewsSourceCapabilities.BySymbol | NewsSourceCapabilities.BroadTape;

    /// <summary>
    /// Availability mirrors the client's connection state, so it can change between calls.
    /// </summary>
    public bool IsAvailable => _ibkrApiClient.IsConnected;

    public async Task<IReadOnlyList<NewsProviderDto>> GetProvidersAsync(CancellationToken cancellationToken = default)
    {
        var providers = await _ibkrApiClient.GetNewsProvidersAsync(cancellationToken);
        // Each provider is tagged with this source's id so later requests can be matched back to
        // it.
        foreach (var provider in providers)
            provider.SourceId = Id;

        return providers;
    }

    public async Task<NewsHeadlinesPageDto> GetHeadlinesAsync(GetNewsHeadlinesRequest request, CancellationToken cancellationToken = default)
    {
        var providerCodes = NewsHelpers.GetProviderCodes(request.Providers, Id);
        // An empty page is returned without calling the client when no provider codes result, or
        // when the contract is null or its ConId is zero or below.
        if (providerCodes.Count == 0 || request.Contract is not { ConId: > 0 })
            return new NewsHeadlinesPageDto();

        var contract = request.Contract;

        // The limit is capped at 300: a request for 500 asks for 300, while a request for 50 asks
        // for 50.
        var page = await _ibkrApiClient.GetHistoricalNewsAsync(
            contract.ConId,
            providerCodes,
            Math.Min(request.Limit, 300),
            request.Before,
            cancellationToken);

        var displayName = ContractHelpers.GetDisplayName(contract);
        foreach (var headline in page.Headlines)
        {
            headline.SourceId = Id;
            headline.ContractId = contract.ConId;
            // Historical headlines carry the helper's display name, whereas live headlines get the
            // raw contract symbol.
            headline.Symbol = displayName;
        }

        return page;
    }

    public async Task<bool> HasBroadTapeAsync(string providerCode, CancellationToken cancellationToken = default)
    {
        // Concurrent misses for the same code can each query the client; the later assignment
        // simply overwrites the entry.
        if (_broadTapes.ContainsKey(providerCode)) return true;

        // Only the first returned contract is kept; an empty result returns false and caches
        // nothing.
        var contract = (await _ibkrApiClient.GetBroadTapeContractsAsync(providerCode, cancellationToken)).FirstOrDefault();
        if (contract is null) return false;

        _broadTapes[providerCode] = contract;

        return true;
    }

    public async IAsyncEnumerable<NewsHeadlineDto> SubscribeHeadlinesAsync(SubscribeNewsRequest request, [EnumeratorCancellation] CancellationToken cancellationToken = default)
    {
        // Wraps the request contract in an already completed task, so the await below finishes
        // synchronously with the same value.
        var contractTask = Task.FromResult<ContractDto?>(request.Contract);

        // Duplicate provider codes collapse here; this set filters per-stock headlines because the
        // subscription itself passes no provider filter.
        var providerSet = request.Providers.Select(x => x.Code).ToHashSet();

        // Merge per-stock streaming (filtered by requested providers) with broad tape feeds.
        var headlines = Channel.CreateUnbounded<NewsHeadlineDto>(new() { SingleReader = true });
        var producers = new List<Task>();
        // Linked so producers stop either when the caller cancels or when the finally block runs
        // after the consumer stops enumerating.
        using var feedsCts = CancellationTokenSource.CreateLinkedTokenSource(cancellationToken);
        var feedsToken = feedsCts.Token;

        try
        {
            // Per-stock feed
            if (request.Contract is not null)
            {
                // Captured before subscribing so that headlines timed earlier than the
                // subscription are skipped below.
                var startedAt = DateTime.UtcNow;

                var contract = await contractTask;
                if (contract is not null)
                {
                    var stream = _ibkrApiClient.SubscribeNewsAsync(contract, null, feedsToken);
                    var producer = Task.Run(async () =>
                    {
                        try
                        {
                            await foreach (var headline in stream)
                            {
                                if (!providerSet.Contains(headline.ProviderCode)) continue;

                                if (headline.Time < startedAt) continue;

                                headline.SourceId = Id;
                                headline.ContractId = contract.ConId;
                                headline.Symbol = contract.Symbol;

                                // The channel is unbounded, so this write does not wait for room;
                                // the token only lets a producer stop once feeds are cancelled.
                                await headlines.Writer.WriteAsync(headline, feedsToken);
                            }
                        }
                        catch (OperationCanceledException) { }
                    }, feedsToken);

                    producers.Add(producer);
                }
            }

            // Broad tape feeds
            if (request.Contract is null)
            {
                // Keeps only requested providers that already have a cached broad-tape contract; a
                // requested but uncached code gets no feed.
                var candidates = providerSet.Where(providerCode => _broadTapes.ContainsKey(providerCode))
                    .ToDictionary(providerCode => providerCode, providerCode => _broadTapes[providerCode]);

                foreach (var (providerCode, contract) in candidates)
                {
                    var stream = _ibkrApiClient.SubscribeNewsAsync(contract, null, feedsToken);
                    var producer = Task.Run(async () =>
                    {
                        try
                        {
                            await foreach (var headline in stream)
                            {
                                if (!providerSet.Contains(providerCode)) continue;

                                headline.SourceId = Id;
                                headline.ContractId = contract.ConId;
                                headline.Symbol = contract.Symbol;

                                await headlines.Writer.WriteAsync(headline, feedsToken);
                            }
                        }
                        catch (OperationCanceledException) { }
                    }, feedsToken);

                    producers.Add(producer);
                }
            }

            // Completes the channel once every producer has ended, whether it finished, was
            // cancelled or faulted, so the read loop below ends; a fault is rethrown there. With no
            // producers, WhenAll is already complete and the enumeration yields nothing.
            _ = Task.WhenAll(producers).ContinueWith(t => headlines.Writer.TryComplete(t.Exception?.InnerException), TaskScheduler.Default);

            // Reads with the caller's token and yields until the channel is completed by the
            // continuation above.
            await foreach (var headline in headlines.Reader.ReadAllAsync(cancellationToken))
                yield return headline;
        }
        finally
        {
            // Stop every feed (per-stock + broad tapes).
            feedsCts.Cancel();
        }
    }

    /// <summary>
    /// The article is looked up by the headline's provider code and article id; the headline's
    /// contract is not used.
    /// </summary>
    public Task<NewsArticleDto?> GetArticleAsync(NewsHeadlineDto headline, CancellationToken cancellationToken = default) =>
        _ibkrApiClient.GetNewsArticleAsync(headline.ProviderCode, headline.ArticleId, cancellationToken);
}
