using CYRINO.Contracts.Constants;
using CYRINO.Contracts.Dtos.Settings;
using CYRINO.Contracts.Dtos.Feeds;
using CYRINO.Contracts.Dtos.News;
using CYRINO.Contracts.Enums;
using CYRINO.Contracts.Exceptions;
using CYRINO.Contracts.Helpers;
using CYRINO.Contracts.Interfaces.IApiClients;
using CYRINO.Contracts.Interfaces.IManagers;
using CYRINO.Contracts.Interfaces.INewsSources;
using Microsoft.Extensions.Logging;
using System.Runtime.CompilerServices;
using System.Threading.Channels;

namespace CYRINO.Domain.NewsSources;

/// <summary>
/// The fetching side behind the news feeds. A feed is polled for as long as someone is listening to it, and every new
/// headline is sorted into the archive. A symbol's page of older headlines is fetched on request.
/// </summary>
public class NewsFeedPoller(IFeedClient feedClient, ISecApiClient secApiClient, INewsArchiveManager archiveManager, IMessageLogManager messageLogManager,
                            ISettingsManager settingsManager, TimeProvider timeProvider,
                            ILogger<NewsFeedPoller> logger) : INewsFeedPoller
{
   private const string LogSource = "News feeds";

   private readonly Lock _lock = new();
   private readonly Dictionary<string, FeedWatch> _watches = [];   // by the feed's url, so two symbols sharing a feed share its poll
   private readonly Dictionary<string, (DateTimeOffset When, bool HasMore)> _fetched = [];   // symbol urls already answered, to keep browsing cheap
   private readonly Dictionary<string, string> _errors = [];       // one message per feed — a feed erroring on every poll isn't news
   private readonly SemaphoreSlim _tickerGate = new(1, 1);         // reading the map once, for everyone
   private IReadOnlyDictionary<string, int>? _tickerCiks;
   private IReadOnlyDictionary<int, IReadOnlyList<string>>? _cikTickers;
   private DateTimeOffset _tickerMapFailedAt = DateTimeOffset.MinValue;

   public async IAsyncEnumerable<NewsHeadlineDto> WatchAsync(string providerCode, string? symbol,
                                                             [EnumeratorCancellation] CancellationToken cancellationToken = default)
   {
      NewsFeedDefinitionDto? feed = NewsFeedHelpers.FindFeed(providerCode);
      if (feed is null)
      {
         yield break;  // a provider this build doesn't know — nothing to poll
      }

      IReadOnlyList<string> urls;
      if (symbol is null)
      {
         urls = feed.BroadUrls;
      }
      else
      {
         int? cik = (feed.Kind is NewsFeedKind.Sec) ? await GetCikAsync(symbol, cancellationToken) : null;
         urls = (NewsFeedHelpers.BuildSymbolUrl(feed, symbol, cik, null) is { } symbolUrl) ? [symbolUrl] : [];
      }

      if (urls.Count is 0)
      {
         yield break;  // a feed without a topic for this symbol has no page of its own
      }

      // TryWrite on an unbounded channel never refuses a headline, so a slow reader makes no poll
      // wait. Only this enumerator reads, hence SingleReader.
      Channel<NewsHeadlineDto> channel = Channel.CreateUnbounded<NewsHeadlineDto>(new UnboundedChannelOptions { SingleReader = true });
      // Subscribe joins an existing poll of the same url or starts a new one. Either way this
      // channel gets every later unseen headline from it.
      List<FeedWatch> subscribed = urls.Select(url => Subscribe(feed, url, symbol, channel)).ToList();
      try
      {
         await foreach (NewsHeadlineDto headline in channel.Reader.ReadAllAsync(cancellationToken))
         {
            yield return headline;
         }
      }
      finally
      {
         // This runs when the caller stops enumerating or cancels. Without it the channel would
         // stay subscribed and the poll would never stop.
         foreach (FeedWatch watch in subscribed)
         {
            Unsubscribe(watch, channel);
         }
      }
   }

   public async Task<NewsHeadlinesPageDto> FetchAsync(string providerCode, string? symbol, DateTimeOffset? before, CancellationToken cancellationToken = default)
   {
      NewsFeedDefinitionDto? feed = NewsFeedHelpers.FindFeed(providerCode);
      if (feed is null || feed.SymbolUrl is null)
      {
         return new NewsHeadlinesPageDto();  // nothing behind that provider code, or no symbol page on that feed
      }

      // Only a feed with a symbol page reaches this line, and an SEC company page needs a symbol
      // to find its number.
      int? cik = (feed.Kind is NewsFeedKind.Sec) ? await GetCikAsync(symbol!, cancellationToken) : null;
      if (NewsFeedHelpers.BuildSymbolUrl(feed, symbol, cik, before) is not { } url)
      {
         return new NewsHeadlinesPageDto();
      }

      using (_lock.EnterScope())
      {
         DateTimeOffset now = timeProvider.GetUtcNow();
         if (_fetched.TryGetValue(url, out (DateTimeOffset When, bool HasMore) fetch) && (now - fetch.When) < FeedNewsConstants.SymbolFetchTtl)
         {
            return new NewsHeadlinesPageDto { HasMore = fetch.HasMore };   // browsing back and forth reads what's on record; a while later the feed gets asked again
         }

         // The claim starts the TTL clock and reports no more pages until the fetch finishes. A
         // concurrent caller gets that empty answer instead of a second request.
         _fetched[url] = (now, false);   // claimed at once — two callers at the same moment ask once; and a failed attempt gives way to the next one
      }

      try
      {
         (IReadOnlyList<NewsHeadlineDto> headlines, _, int rootCount) = await PollAsync(feed, url, symbol, null, cancellationToken);
         archiveManager.Add(headlines);

         // The fetched page being short of a full page of filings says the company's releases have been reached; a full one means there may be more.
         bool hasMore = feed.Kind is NewsFeedKind.Sec && rootCount >= 40;
         using (_lock.EnterScope())
         {
            // Only a claim that still stands is updated, and it keeps its own time, so the TTL
            // counts from the claim rather than from the answer.
            if (_fetched.TryGetValue(url, out (DateTimeOffset When, bool HasMore) fetch))
            {
               _fetched[url] = (fetch.When, hasMore);
            }
         }

         return new NewsHeadlinesPageDto { Headlines = headlines, HasMore = hasMore };
      }
      catch
      {
         using (_lock.EnterScope())
         {
            _fetched.Remove(url);   // the caller sees the failure; the next scroll asks again instead of showing this as an empty page for minutes
         }
         throw;
      }
   }

   #region Polls

   private FeedWatch Subscribe(NewsFeedDefinitionDto feed, string url, string? symbol, Channel<NewsHeadlineDto> channel)
   {
      FeedWatch watch;
      using (_lock.EnterScope())
      {
         if (!_watches.TryGetValue(url, out watch!))
         {
            watch = new FeedWatch(feed, url, symbol);
            _watches[url] = watch;
            // The loop is created under the lock, so two first subscribers on one url can't start
            // two polls.
            watch.Loop = Task.Run(() => RunAsync(watch));
         }

         watch.Subscribers.Add(channel);
         return watch;
      }
   }

   private void Unsubscribe(FeedWatch watch, Channel<NewsHeadlineDto> channel)
   {
      using (_lock.EnterScope())
      {
         watch.Subscribers.Remove(channel);
         if (watch.Subscribers.Count > 0)
         {
            return;
         }

         // Taking the watch out of the map before cancelling means a new listener starts a fresh
         // poll instead of joining one that is stopping.
         _watches.Remove(watch.Url);   // the last listener is gone — the poll stops and the last headlines stay on record
         watch.Stop.Cancel();
      }
   }

   /// <summary>
   /// Polls the feed for as long as someone's looking. A failure — server down, answer broken — is reported once, as a notification, and the poll comes
   /// back on the next tick.
   /// </summary>
   private async Task RunAsync(FeedWatch watch)
   {
      CancellationToken token = watch.Stop.Token;
      while (!token.IsCancellationRequested)
      {
         try
         {
            (IReadOnlyList<NewsHeadlineDto> headlines, FeedConditionsDto conditions, _) = await PollAsync(watch.Feed, watch.Url, watch.Symbol, watch.Conditions, token);
            // The answered marks go back with the next request, so an unchanged feed can answer
            // NotModified.
            watch.Conditions = conditions;

            IReadOnlyList<NewsHeadlineDto> unseen = archiveManager.Add(headlines);  // only what the archive didn't have yet is headed to the lists
            using (_lock.EnterScope())
            {
               // The writes happen under the lock so Subscribe and Unsubscribe can't change the
               // list mid-loop. A channel removed here gets nothing further.
               foreach (Channel<NewsHeadlineDto> subscriber in watch.Subscribers)
               {
                  foreach (NewsHeadlineDto headline in unseen)
                  {
                     subscriber.Writer.TryWrite(headline);
                  }
               }
            }

            // A recovery is reported only after a failure was recorded for this url.
            ReportRecovered(watch);
         }
         catch (OperationCanceledException ex) when (token.IsCancellationRequested)
         {
            LogHelpers.LogCancelled(logger, ex, nameof(RunAsync));
            break;
         }
         catch (Exception ex)
         {
            LogHelpers.LogCaught(logger, ex, LogLevel.Debug, nameof(RunAsync));
            ReportError(watch, ex);
         }

         try
         {
            // The delay runs on the injected TimeProvider, so a test clock can advance polls.
            // Cancelling during the wait ends the loop without one more poll.
            await Task.Delay(watch.Feed.PollInterval, timeProvider, token);
         }
         catch (OperationCanceledException ex)
         {
            LogHelpers.LogCancelled(logger, ex, nameof(RunAsync));
            break;
         }
      }

      // The source is disposed only here, after the loop is done with its token. Unsubscribe has
      // already cancelled it by then.
      watch.Stop.Dispose();
   }

   /// <summary>
   /// One round trip: asks the feed, turns its items into headlines, tags filings with their tickers, and drops what's outside the retention.
   /// </summary>
   /// <returns>The headlines worth carrying forward, the feed's answered marks for the next round, and how many items the feed returned.</returns>
   private async Task<(IReadOnlyList<NewsHeadlineDto> Headlines, FeedConditionsDto Conditions, int RootCount)> PollAsync(NewsFeedDefinitionDto feed, string url,
                                                                                                                        string? symbol, FeedConditionsDto? conditions,
                                                                                                                        CancellationToken cancellationToken)
   {
      FeedResponseDto response = await feedClient.GetAsync(url, conditions, cancellationToken);
      if (response.NotModified)
      {
         // NotModified is expected only when marks were sent, so the previous marks carry over
         // unchanged.
         return ([], conditions!, 0);  // the feed had nothing new — same answer as last time
      }

      // The ticker map is needed only to tag SEC company filings. Other feeds never wait on it.
      IReadOnlyDictionary<int, IReadOnlyList<string>>? cikTickers = (feed.Kind is NewsFeedKind.Sec) ? await GetCikTickersAsync(cancellationToken) : null;
      DateTimeOffset now = timeProvider.GetUtcNow();
      AppSettingsDto settings = settingsManager.GetAppSettings();

      List<NewsHeadlineDto> headlines = [];
      foreach (NewsHeadlineDto headline in response.Items.Select(x => NewsFeedHelpers.ToHeadline(feed, x, symbol, cikTickers, now)).OfType<NewsHeadlineDto>())
      {
         if (NewsFeedHelpers.IsWithinRetention(headline.Time, now, settings.NewsRetentionDays))
         {
            headlines.Add(headline);
         }
      }

      // Items.Count counts items the conversion or retention dropped as well.
      return (headlines, response.Conditions, response.Items.Count);
   }

   #endregion

   #region Tickers

   /// <summary>
   /// The SEC's number for a symbol — the ticker map is read once and answered from memory afterwards; a broken read is remembered for a while before
   /// it's tried again. A symbol the SEC doesn't know just gets no number.
   /// </summary>
   private async Task<int?> GetCikAsync(string symbol, CancellationToken cancellationToken)
   {
      int cik;
      await GetCikTickersAsync(cancellationToken);
      // The call is made for its side effect of loading _tickerCiks. While the map is unavailable
      // every symbol gets null, and the SEC page can't be built.
      return _tickerCiks?.TryGetValue(symbol.ToFeedSymbol(), out cik) == true ? cik : null;
   }

   private async Task<IReadOnlyDictionary<int, IReadOnlyList<string>>?> GetCikTickersAsync(CancellationToken cancellationToken)
   {
      // Fast path without the gate. Once set, the maps are never replaced.
      if (_cikTickers is not null)
      {
         return _cikTickers;
      }

      await _tickerGate.WaitAsync(cancellationToken);
      try
      {
         // This is checked again inside the gate because a waiter may find the map loaded by
         // whoever went first. Within the retry window after a failure, null comes back without
         // asking again.
         if ((_cikTickers is not null) || ((timeProvider.GetUtcNow() - _tickerMapFailedAt) < FeedNewsConstants.TickerMapRetry))
         {
            return _cikTickers;
         }

         try
         {
            _tickerCiks = await secApiClient.GetTickerCiksAsync(cancellationToken);
            _cikTickers = NewsFeedHelpers.InvertTickerCiks(_tickerCiks);
         }
         catch (Exception ex) when (ex is not OperationCanceledException)
         {
            _tickerMapFailedAt = timeProvider.GetUtcNow();   // headlines just stay untagged until it works again
            messageLogManager.Add(MessageSeverity.Warning, LogSource, $"SEC tickers couldn't be read; filings stay untagged for now: {ex.Message}", ex);
         }

         return _cikTickers;
      }
      finally
      {
         _tickerGate.Release();
      }
   }

   #endregion

   #region Reporting

   private void ReportError(FeedWatch watch, Exception ex)
   {
      // A FeedServiceException message is used as it is; any other message gets the feed code in
      // front.
      string message = ex is FeedServiceException ? ex.Message : ($"{watch.Feed.Code}: {ex.Message}");
      using (_lock.EnterScope())
      {
         // Only a change in the message makes a second notification. A feed failing the same way
         // every tick is reported once.
         if (_errors.TryGetValue(watch.Url, out string? recorded) && (recorded == message))
         {
            return;   // still the same failure — the trader already knows; nothing new to say this round
         }

         _errors[watch.Url] = message;
      }

      // The notification is sent outside the lock.
      messageLogManager.Add(MessageSeverity.Warning, LogSource, $"{watch.Feed.Name}: {message}", ex);
   }

   private void ReportRecovered(FeedWatch watch)
   {
      using (_lock.EnterScope())
      {
         if (!_errors.Remove(watch.Url))
         {
            return;   // the feed had been answering — nothing to say
         }
      }

      messageLogManager.Add(MessageSeverity.Information, LogSource, $"{watch.Feed.Name}: the feed answers again.");
   }

   #endregion

   /// <summary>
   /// One feed being polled, and whoever is waiting on it. The subscribers are guarded by <see cref="_lock"/>.
   /// </summary>
   private sealed class FeedWatch(NewsFeedDefinitionDto feed, string url, string? symbol)
   {
      public NewsFeedDefinitionDto Feed { get; } = feed;
      public string Url { get; } = url;
      public string? Symbol { get; } = symbol;
      public CancellationTokenSource Stop { get; } = new();
      public List<Channel<NewsHeadlineDto>> Subscribers { get; } = [];

      public FeedConditionsDto? Conditions { get; set; }
      public Task? Loop { get; set; }
   }
}
