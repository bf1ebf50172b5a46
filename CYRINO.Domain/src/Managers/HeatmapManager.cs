using System.Collections.Concurrent;
using System.Threading.Channels;
using CYRINO.Contracts.Constants;
using CYRINO.Contracts.Dtos.Contracts;
using CYRINO.Contracts.Dtos.Heatmap;
using CYRINO.Contracts.Dtos.MarketData;
using CYRINO.Contracts.Enums;
using CYRINO.Contracts.Helpers;
using CYRINO.Contracts.Interfaces.IManagers;
using CYRINO.Contracts.Requests.Contracts;
using Microsoft.Extensions.Logging;
using static CYRINO.Contracts.Helpers.LogHelpers;

namespace CYRINO.Domain.Managers;

public class HeatmapManager : IHeatmapManager
{
    /// <summary>
    /// The state of one watch over the heatmap's stocks.
    /// </summary>
    private sealed class WatchRun(IReadOnlyList<HeatmapStockDto> stocks)
    {
        /// <summary>
        /// The stocks being watched.
        /// </summary>
        public IReadOnlyList<HeatmapStockDto> Stocks { get; } = stocks;

        /// <summary>
        /// The page's only way to hear about a change.
        /// </summary>
        public Channel<HeatmapUpdateDto> Updates { get; } = Channel.CreateUnbounded<HeatmapUpdateDto>(
            new UnboundedChannelOptions { SingleReader = true });

        /// <summary>
        /// The share counts, as they arrive.
        /// </summary>
        public ConcurrentDictionary<int, long?> Shares { get; } = new();

        /// <summary>
        /// The last known price of each stock.
        /// </summary>
        public ConcurrentDictionary<int, double> Prices { get; } = new();

        /// <summary>
        /// The stocks that are streaming quotes, and the switch to stop each one.
        /// </summary>
        public ConcurrentDictionary<int, CancellationTokenSource> Streams { get; } = new();

        /// <summary>
        /// The stocks that will not stream at all.
        /// </summary>
        /// <remarks>
        /// Their stream ended with an error. They are still read in the passes.
        /// </remarks>
        public ConcurrentDictionary<int, bool> NoStream { get; } = new();

        /// <summary>
        /// How many are streaming right now.
        /// </summary>
        public int StreamedCount => Streams.Count;

        /// <summary>
        /// Whether this one is streaming right now.
        /// </summary>
        public bool IsStreaming(int conId) => Streams.ContainsKey(conId);

        /// <summary>
        /// How big a company is.
        /// </summary>
        /// <remarks>
        /// The shares times the last price. Nothing if either is missing.
        /// </remarks>
        public double? GetMarketCap(int conId)
        {
            // A null or zero share count gives no cap, so the product is never zero or negative
            // from a missing count.
            if (!Shares.TryGetValue(conId, out var shares) || shares is not > 0 || !Prices.TryGetValue(conId, out var price))
            {
                return null;
            }

            return shares.Value * price;
        }
    }

    private IContractManager contractManager;

    private IMarketDataManager marketDataManager;

    private ISharesOutstandingManager sharesOutstandingManager;

    private ILogger<HeatmapManager> logger;

    private TimeProvider timeProvider;

    /// <inheritdoc/>
    public HeatmapManager(IContractManager contractManager, IMarketDataManager marketDataManager, ISharesOutstandingManager sharesOutstandingManager, TimeProvider timeProvider, ILogger<HeatmapManager> logger)
    {
        this.contractManager = contractManager;
        this.marketDataManager = marketDataManager;
        this.sharesOutstandingManager = sharesOutstandingManager;
        this.timeProvider = timeProvider;
        this.logger = logger;
    }

    /// <inheritdoc/>
    public async Task<IReadOnlyList<HeatmapStockDto>> LoadStocksAsync(
        HeatmapUniverse universe,
        IProgress<HeatmapProgressDto>? progress = null,
        CancellationToken cancellationToken = default)
    {
        var symbols = HeatmapHelpers.GetSymbols(universe);
        var stocks = new HeatmapStockDto?[symbols.Count];
        Exception? firstError = null;
        var done = 0;
        var skipped = new ConcurrentBag<string>();

        progress?.Report(new HeatmapProgressDto(0, symbols.Count));

        await Parallel.ForEachAsync(Enumerable.Range(0, symbols.Count),
            new ParallelOptions { MaxDegreeOfParallelism = 20, CancellationToken = cancellationToken },
            async (i, token) =>
            {
                var symbol = HeatmapHelpers.ToIbSymbol(symbols[i]);

                try
                {
                    // Each lookup gets its own timeout, linked to the loop's token. A slow symbol
                    // is given up on without stopping the others.
                    using var timeout = new CancellationTokenSource(HeatmapConstants.LookupTimeout, timeProvider);
                    using var lookup = CancellationTokenSource.CreateLinkedTokenSource(token, timeout.Token);

                    var details = await contractManager.SearchAsync(new ContractSearchRequest
                    {
                        Symbol = symbol,
                        SecurityType = "STK",
                        Currency = "USD"
                    }, lookup.Token);

                    var listing = HeatmapHelpers.PickListing(details, symbol);
                    if (listing is not null)
                    {
                        // Results go to the symbol's own index, so the returned order follows the
                        // helper's symbol order and not the order in which lookups finish.
                        stocks[i] = HeatmapHelpers.ToStock(listing);
                    }
                    else
                    {
                        skipped.Add(symbol);
                    }
                }
                catch (Exception ex) when (!token.IsCancellationRequested)
                {
                    // A listing that cannot be resolved is left out. The rest go ahead.
                    logger.LogDebug("Heatmap skips {Symbol}: {Error}", symbol, ex.Message);
                    // Only the first failure is kept. It is rethrown if no symbol resolves at all.
                    Interlocked.CompareExchange(ref firstError, ex, null);
                    skipped.Add(symbol);
                }

                progress?.Report(new HeatmapProgressDto(Interlocked.Increment(ref done), symbols.Count));
            });

        var found = stocks.OfType<HeatmapStockDto>().ToList();

        // If some symbols resolved, failures are only logged. If none resolved, an error is raised
        // rather than returning an empty list.
        if (found.Count == 0 && firstError is not null)
        {
            // Broken, not empty. Say so instead of showing an empty map.
            System.Runtime.ExceptionServices.ExceptionDispatchInfo.Throw(firstError);
        }

        if (skipped.IsEmpty)
        {
            logger.LogInformation("Heatmap {Universe}: {Found} stocks", universe, found.Count);
        }
        else
        {
            logger.LogInformation("Heatmap {Universe}: {Found} stocks, skipped {Skipped}: {Symbols}",
                universe, found.Count, skipped.Count, string.Join(", ", skipped.Order(StringComparer.Ordinal)));
        }

        return found;
    }

    /// <inheritdoc/>
    public async IAsyncEnumerable<HeatmapUpdateDto> WatchAsync(
        IReadOnlyList<HeatmapStockDto> stocks,
        bool lookUpShares,
        [System.Runtime.CompilerServices.EnumeratorCancellation] CancellationToken cancellationToken = default)
    {
        using var stop = CancellationTokenSource.CreateLinkedTokenSource(cancellationToken);
        var run = new WatchRun(stocks);

        var tasks = new List<Task>
        {
            // Reading prices and streaming.
            Task.Run(() => RunPassesAsync(run, stop.Token), CancellationToken.None)
        };

        if (lookUpShares)
        {
            // Share counts, so the map can be sized by how big each company is.
            tasks.Add(Task.Run(() => LookUpSharesAsync(run, stop.Token), CancellationToken.None));
        }

        // The page's token ends this loop. The work tasks use the linked stop token, which is only
        // cancelled after the loop ends.
        try
        {
            await foreach (var update in run.Updates.Reader.ReadAllAsync(cancellationToken).ConfigureAwait(false))
            {
                yield return update;
            }
        }
        finally
        {
            // Leaving. Stop handing out lines, then wait for the passes to give back the 
            // ones they hold.
            await stop.CancelAsync().ConfigureAwait(false);

            // This waits for the passes and share lookups so that no read still holds a line after the
            // enumeration returns.
            await Task.WhenAll(tasks).ConfigureAwait(false);
        }
    }

    /// <summary>
    /// Gets how many shares each company has.
    /// </summary>
    /// <remarks>
    /// This is slow, so four are looked up at once.
    /// </remarks>
    private async Task LookUpSharesAsync(WatchRun run, CancellationToken cancellationToken)
    {
        try
        {
            await Parallel.ForEachAsync(run.Stocks,
                new ParallelOptions { MaxDegreeOfParallelism = 4, CancellationToken = cancellationToken },
                async (stock, token) =>
                {
                    // Every result is stored as it comes, including null. A null count leaves that
                    // company without a cap.
                    var shares = await sharesOutstandingManager.GetSharesOutstandingAsync(stock.Contract, token);

                    run.Shares[stock.Contract.ConId] = shares;

                    // The channel is unbounded, so TryWrite only fails after the channel has been
                    // completed. If a pass failed, later share updates are dropped.
                    run.Updates.Writer.TryWrite(new HeatmapUpdateDto
                    {
                        Kind = HeatmapUpdateKind.Shares,
                        ConId = stock.Contract.ConId,
                        SharesOutstanding = shares,
                        At = timeProvider.GetUtcNow()
                    });
                });
        }
        catch (OperationCanceledException ex)
        {
            logger.LogCancelled(ex, nameof(LookUpSharesAsync));
        }
        catch (Exception ex)
        {
            logger.LogCaught(ex, LogLevel.Warning, nameof(LookUpSharesAsync));
        }
    }

    /// <summary>
    /// Gets the prices of the stocks, over and over.
    /// </summary>
    /// <remarks>
    /// Each pass reads every stock that is not streaming, fifteen at a time, and each 
    /// read holds a data line while it runs. When no line is free, a read waits its turn.
    /// 
    /// The largest stocks take the streams. A frozen blue chip does not move the map. A 
    /// frozen small one does.
    /// </remarks>
    private async Task RunPassesAsync(WatchRun run, CancellationToken cancellationToken)
    {
        try
        {
            var pass = 1;

            while (!cancellationToken.IsCancellationRequested)
            {
                var started = timeProvider.GetUtcNow();

                // Streams are settled before the read list is built, so stocks that just began
                // streaming are not read in this pass.
                UpdateStreams(run, cancellationToken);

                var toRead = run.Stocks.Where(x => !run.IsStreaming(x.Contract.ConId)).ToList();

                run.Updates.Writer.TryWrite(new HeatmapUpdateDto
                {
                    Kind = HeatmapUpdateKind.PassStarted,
                    At = started,
                    Pass = pass,
                    PassCount = toRead.Count,
                    Streamed = run.StreamedCount
                });

                var next = -1;
                var read = 0;

                // At most 15 workers, and none when nothing is left to read. Then the pass
                // finishes at once and only the interval wait paces the loop.
                await Task.WhenAll(Enumerable.Range(0, Math.Min(15, toRead.Count))
                    .Select(_ => Task.Run(async () =>
                    {
                        int i;
                        // Workers share one counter, so each index is handed out exactly once.
                        // With 15 workers and 40 stocks, each worker keeps taking the next index
                        // until the counter passes 39.
                        while ((i = Interlocked.Increment(ref next)) < toRead.Count)
                        {
                            if (await ReadAsync(run, toRead[i], cancellationToken))
                            {
                                Interlocked.Increment(ref read);
                            }
                        }
                    }, cancellationToken)))
                    .ConfigureAwait(false);

                var finished = timeProvider.GetUtcNow();

                run.Updates.Writer.TryWrite(new HeatmapUpdateDto
                {
                    Kind = HeatmapUpdateKind.PassFinished,
                    At = finished,
                    Pass = pass,
                    PassCount = read,
                    PassDuration = finished - started,
                    Streamed = run.StreamedCount
                });

                logger.LogDebug("Heatmap pass {Pass}: {Read} / {Total} read in {Duration}, {Streamed} streaming",
                    pass, read, toRead.Count, finished - started, run.StreamedCount);

                // Do not go again the instant one finishes. 
                // Leave a minimum interval between pass starts.
                var rest = started + HeatmapConstants.MinPassInterval - finished;
                if (rest > TimeSpan.Zero)
                {
                    await Task.Delay(rest, timeProvider, cancellationToken).ConfigureAwait(false);
                }

                pass++;
            }
        }
        catch (OperationCanceledException ex)
        {
            logger.LogCancelled(ex, nameof(RunPassesAsync));
        }
        catch (Exception ex)
        {
            logger.LogCaught(ex, LogLevel.Warning, nameof(RunPassesAsync));
            // Completing the channel with the error ends the page's enumeration with that
            // exception. Cancellation does not complete it.
            run.Updates.Writer.TryComplete(ex);
        }
    }

    /// <summary>
    /// Gets a price, waiting for a line to be given back if none are free.
    /// </summary>
    private async Task<bool> ReadAsync(WatchRun run, HeatmapStockDto stock, CancellationToken cancellationToken)
    {
        // This is checked again after every wait. A stock that starts streaming while its read
        // waits for a line is dropped from this pass rather than read twice.
        while (!run.IsStreaming(stock.Contract.ConId))
        {
            // This check and the read that follows are not atomic, so another caller can still
            // take the last line. That is why the refusal is caught below.
            if (!HeatmapHelpers.HasFreeLine(marketDataManager.ActiveLines, marketDataManager.MaxLines))
            {
                await Task.Delay(HeatmapConstants.LineWait, timeProvider, cancellationToken).ConfigureAwait(false);
                continue;
            }

            try
            {
                var quote = await HeatmapHelpers.ReadQuoteAsync(marketDataManager, stock.Contract, timeProvider, cancellationToken).ConfigureAwait(false);
                if (quote is null)
                {
                    return false;
                }

                Publish(run, stock.Contract, quote.Last, quote.Close, false);
                return true;
            }
            catch (Exception ex) when (HeatmapHelpers.IsNoFreeLine(ex, marketDataManager.MaxLines))
            {
                // Someone else took the line. Wait for one to come back.
                logger.LogDebug("Heatmap read of {Symbol} refused ({Error}), resting", stock.Contract.Symbol, ex.Message);
                // Refused reads wait and then loop back, so the stock is tried again in this same
                // pass rather than counted as failed.
                await Task.Delay(HeatmapConstants.RefusedLineBackoff, timeProvider, cancellationToken).ConfigureAwait(false);
            }
            catch (Exception ex) when (ex is not OperationCanceledException)
            {
                logger.LogDebug("Heatmap read of {Symbol} failed: {Error}", stock.Contract.Symbol, ex.Message);
                return false;
            }
        }

        // The stock started streaming during the wait, so the stream covers it and this pass does
        // not count it as read.
        return false;
    }

    /// <summary>
    /// Opens a stream on the largest stocks, and shuts off the ones that fell out.
    /// </summary>
    /// <remarks>
    /// This is how the map updates between passes.
    /// </remarks>
    private void UpdateStreams(WatchRun run, CancellationToken cancellationToken)
    {
        // The budget is computed from lines in use and lines already streaming. Streams kept from
        // the last pass count toward it rather than against it.
        var budget = HeatmapHelpers.GetStreamBudget(marketDataManager.ActiveLines, run.StreamedCount, marketDataManager.MaxLines);

        // Stocks whose stream failed are left out here for the rest of the run, so they are never
        // picked for a stream again. Stocks without a market cap pass a null size.
        var wanted = HeatmapHelpers.PickLargest(
            run.Stocks.Where(x => !run.NoStream.ContainsKey(x.Contract.ConId))
                .Select(x => (x.Contract.ConId, (double?)run.GetMarketCap(x.Contract.ConId))),
            budget).ToHashSet();

        // These fell out of the top. Give the lines back.
        foreach (var (conId, stream) in run.Streams.ToArray())
        {
            // TryRemove decides which caller cancels the stream. If the stream's own finally block
            // has already removed the entry, this loop skips it.
            if (wanted.Contains(conId) || !run.Streams.TryRemove(conId, out _))
            {
                continue;
            }

            stream.Cancel();
        }

        // These are new.
        foreach (var stock in run.Stocks)
        {
            if (wanted.Contains(stock.Contract.ConId) && !run.IsStreaming(stock.Contract.ConId))
            {
                StartStream(run, stock.Contract, cancellationToken);
            }
        }
    }

    /// <summary>
    /// Opens a stream, and keeps it open until it is cancelled.
    /// </summary>
    private void StartStream(WatchRun run, ContractDto contract, CancellationToken cancellationToken)
    {
        // The token is linked to the watch's stop token, so closing the watch ends every stream.
        var stream = CancellationTokenSource.CreateLinkedTokenSource(cancellationToken);
        if (!run.Streams.TryAdd(contract.ConId, stream))
        {
            // The stock is already streaming, so the extra source is discarded without being used.
            stream.Dispose();
            return;
        }

        // The task is not awaited. It reports only through the channel and removes its own entry
        // when it ends.
        _ = Task.Run(async () =>
        {
            try
            {
                double? last = null, close = null;

                await foreach (var quote in marketDataManager.SubscribeQuotesAsync(contract, stream.Token, owner: "Heatmap").ConfigureAwait(false))
                {
                    // The same price again. Nothing has changed.
                    if (quote.Last == last && quote.Close == close)
                    {
                        continue;
                    }

                    last = quote.Last;
                    close = quote.Close;
                    Publish(run, contract, last, close, true);
                }
            }
            catch (OperationCanceledException ex) when (stream.IsCancellationRequested)
            {
                // We stopped it, either because we are closing or because it is no 
                // longer one of the largest.
                logger.LogCancelled(ex, nameof(StartStream));
            }
            catch (Exception ex)
            {
                // The stream failed. This one falls back to reading prices. It is not 
                // an error.
                logger.LogDebug("Heatmap stream of {Symbol} ended: {Error}", contract.Symbol, ex.Message);
                // This marks the stock for the whole run. UpdateStreams will not pick it again,
                // and it is read in the passes from then on.
                run.NoStream[contract.ConId] = true;
            }
            finally
            {
                // Only take it back if it is still ours. A stream that falls out and 
                // comes back again puts its own new one here, and we do not 
                // want to remove that.
                run.Streams.TryRemove(new KeyValuePair<int, CancellationTokenSource>(contract.ConId, stream));
            }
        }, CancellationToken.None);
    }

    /// <summary>
    /// Tells the page that a stock has a price.
    /// </summary>
    private void Publish(WatchRun run, ContractDto contract, double? last, double? close, bool isStreamed)
    {
        // The close is preferred over the last price for the stored size. A quote with neither
        // still goes to the page but leaves the stored price as it was.
        var price = close ?? last;
        if (price is not null)
        {
            run.Prices[contract.ConId] = price.Value;
        }

        run.Updates.Writer.TryWrite(new HeatmapUpdateDto
        {
            Kind = HeatmapUpdateKind.Quote,
            ConId = contract.ConId,
            Last = last,
            Close = close,
            IsStreamed = isStreamed,
            At = timeProvider.GetUtcNow()
        });
    }
}
