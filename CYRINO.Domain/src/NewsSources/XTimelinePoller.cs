/*
 * Polls the X timelines of followed accounts and serves their headlines in two ways: as a live
 * stream and as older pages on demand. WatchAsync attaches a channel to a shared per-account
 * watch. The watch's background RunAsync loop calls ReadLatestAsync on a schedule and pushes the
 * headlines returned by the archive to every subscribed channel. FetchAsync walks further back
 * through a bottom cursor. Both paths share one AccountHistory per screen name, serialized by its
 * Gate, while the watch, history and error dictionaries are guarded by _lock. A change of session
 * token clears read times and cancels the shared wake token, so every loop polls again at once.
 */
using System.Runtime.CompilerServices;
using System.Threading.Channels;
using DrabeTia.Validation.Contracts;
using CYRINO.Contracts.Constants;
using CYRINO.Contracts.Dtos.News;
using CYRINO.Contracts.Dtos.X;
using CYRINO.Contracts.Enums;
using CYRINO.Contracts.Enums.ValidationCodes;
using CYRINO.Contracts.Exceptions;
using CYRINO.Contracts.Helpers;
using CYRINO.Contracts.Interfaces.IApiClients;
using CYRINO.Contracts.Interfaces.IManagers;
using CYRINO.Contracts.Interfaces.INewsSources;
using Microsoft.Extensions.Logging;
using LogLevel = Microsoft.Extensions.Logging.LogLevel;

namespace CYRINO.Domain.NewsSources;

public class XTimelinePoller : IXTimelinePoller
{
    // |
    // | PRIVATE FIELDS
    // |

    private readonly IXApiClient _xApiClient;
    private readonly IXAccountManager _accountManager;
    private readonly INewsArchiveManager _archiveManager;
    private readonly IMessageLogManager _messageLogManager;
    private readonly ISettingsManager _settingsManager;
    private readonly TimeProvider _timeProvider;
    private readonly ILogger<XTimelinePoller> _logger;
    private readonly Lock _lock = new();
    /// <summary>
    /// One watch per screen name, matched case-insensitively, shared by every WatchAsync caller for
    /// that account.
    /// </summary>
    private readonly Dictionary<string, AccountWatch> _watches = new(StringComparer.OrdinalIgnoreCase);
    /// <summary>
    /// Histories are never removed here, so cached headlines and the paging cursor outlive any
    /// single watch.
    /// </summary>
    private readonly Dictionary<string, AccountHistory> _histories = new(StringComparer.OrdinalIgnoreCase);
    /// <summary>
    /// Last logged error message per key, either a screen name or "X" for the whole source; used to
    /// log each distinct failure once.
    /// </summary>
    private readonly Dictionary<string, string> _errors = new(StringComparer.OrdinalIgnoreCase);
    /// <summary>
    /// Shared by all poll loops; OnAccountsChanged cancels it and swaps in a new source, so loops
    /// must re-read it on each iteration.
    /// </summary>
    private CancellationTokenSource _wake = new();
    /// <summary>
    /// Auth token last seen, compared in OnAccountsChanged so account events that keep the same
    /// session do not wake the loops.
    /// </summary>
    private string? _wakeSession;

    // |
    // | CTOR
    // |

    public XTimelinePoller(IXApiClient xApiClient, IXAccountManager accountManager,
        INewsArchiveManager archiveManager, IMessageLogManager messageLogManager,
        ISettingsManager settingsManager, TimeProvider timeProvider, ILogger<XTimelinePoller> logger)
    {
        _xApiClient = xApiClient;
        _accountManager = accountManager;
        _archiveManager = archiveManager;
        _messageLogManager = messageLogManager;
        _settingsManager = settingsManager;
        _timeProvider = timeProvider;
        _logger = logger;
        // Seeded here so an early Changed event with an unchanged session is ignored.
        _wakeSession = accountManager.GetSession()?.AuthToken;
        accountManager.Changed += OnAccountsChanged;
    }
    
    // |
    // | CORE LOGIC
    // |
    
    public async IAsyncEnumerable<NewsHeadlineDto> WatchAsync(string screenName,
        [EnumeratorCancellation] CancellationToken cancellationToken = default)
    {
        // An unknown account yields an empty sequence rather than an error.
        var account = FindAccount(screenName);
        
        if (account == null)
        {
            yield break;
        }

        // Only this iterator reads the channel; being unbounded, writes from the poll loop are not
        // refused for lack of room.
        var channel = Channel.CreateUnbounded<NewsHeadlineDto>(new UnboundedChannelOptions { SingleReader = true });
        // Keyed by the account's own ScreenName, so differently cased handles share one watch.
        var watch = Subscribe(account.ScreenName, channel);

        try
        {
            // Ends on cancellation or when RunAsync completes the writer after the account
            // disappears.
            await foreach (var headline in channel.Reader.ReadAllAsync(cancellationToken))
            {
                yield return headline;
            }
        }
        finally
        {
            // Runs on completion, cancellation or early disposal of the enumerator; removing the
            // last subscriber stops the poll loop.
            Unsubscribe(watch, channel);
        }
    }

    public async Task<NewsHeadlinesPageDto> FetchAsync(string screenName, DateTimeOffset? before, int limit, 
        CancellationToken cancellationToken = default)
    {
        var account = FindAccount(screenName);

        if (account == null)
        {
            return new NewsHeadlinesPageDto();
        }

        var history = GetHistory(account.ScreenName);

        // Serializes with ReadLatestAsync, which also changes Headlines, Ids, Cursor and End.
        await history.Gate.WaitAsync(cancellationToken);

        try
        {
            int pages = 0;

            // Page beyond the current client page.
            while (before != null && !history.End && history.Cursor != null && pages < 3
                   && history.Headlines.Count(x => x.Time < before) < limit)
            {
                var session = _accountManager.GetSession();
                
                if (session == null)
                {
                    throw new XServiceException(XErrorKind.Network, XValidationCodes.NotAuthenticated.GetValidationMessage());
                }
                
                var cursor = history.Cursor;
                XTimelinePageDto page;

                try
                {
                    page = await _xApiClient.GetUserTweetsAsync(session, account.ScreenName, cursor,
                        cancellationToken);
                }
                catch (XServiceException ex)
                {
                    // Records the failure in account and source state before the exception reaches
                    // the caller.
                    Report(account.ScreenName, ex);
                    throw;
                }

                pages++;

                var fetched = ToHeadlines(page, account.ScreenName);

                _archiveManager.Add(fetched);
                Merge(history, fetched);

                // Paging ends when there is no cursor, the cursor did not advance (which would
                // refetch the same page forever) or the page was empty.
                history.End = page.BottomCursor == null || page.BottomCursor == cursor || page.Tweets.Count == 0;
                history.Cursor = page.BottomCursor;
            }

            // Headlines are kept newest first by Merge, so Take(limit) returns the newest entries
            // before the boundary.
            var ordered = history.Headlines.Where(x => before == null || x.Time < before).ToList();

            // HasMore is true if cached entries remain beyond limit (25 matching, limit 20) or the
            // cursor can still load more.
            return new NewsHeadlinesPageDto
            {
                Headlines = ordered.Take(limit).ToList(),
                HasMore = ordered.Count > limit || (!history.End && history.Cursor != null)
            };
        }
        finally
        {
            history.Gate.Release();
        }
    }

    /// <summary>
    /// Returns the first configured account whose handle matches, or null.
    /// </summary>
    private XAccountDto? FindAccount(string screenName) =>
        _accountManager.GetAccounts().FirstOrDefault(x => x.ScreenName.IsSameHandle(screenName));

    // |
    // | AccountHistory BY SCREEN NAME
    // |

    private AccountHistory GetHistory(string screenName)
    {
        // Creation happens under the lock so concurrent callers get the same instance.
        using var scope = _lock.EnterScope();

        if (!_histories.TryGetValue(screenName, out var history))
        {
            _histories[screenName] = history = new AccountHistory();
        }

        return history;
    }

    // |
    // | WATCHES
    // |

    private AccountWatch Subscribe(string screenName, Channel<NewsHeadlineDto> channel)
    {
        AccountWatch watch;

        using (var scope = _lock.EnterScope())
        {
            if (!_watches.TryGetValue(screenName, out watch!))
            {
                watch = new AccountWatch(screenName);
                _watches[screenName] = watch;
                // Started under the lock, so each watch gets exactly one loop.
                watch.Loop = Task.Run(() => RunAsync(watch));
            }
            
            watch.Subscribers.Add(channel);
        }
        
        return watch;
    }

    private void Unsubscribe(AccountWatch watch, Channel<NewsHeadlineDto> channel)
    {
        using var scope = _lock.EnterScope();

        watch.Subscribers.Remove(channel);

        // Other subscribers still read, so the loop keeps running.
        if (watch.Subscribers.Count > 0)
        {
            return;
        }

        // A watch already gone from the dictionary was removed by RunAsync, whose loop has exited
        // or is exiting, so its Stop is left alone.
        if (!_watches.TryGetValue(watch.ScreenName, out var current) || current != watch)
        {
            return;
        }

        _watches.Remove(watch.ScreenName);
        // Ends both the current delay and the loop condition in RunAsync.
        watch.Stop.Cancel();
    }

    // |
    // | POLL LOOP
    // |

    private async Task RunAsync(AccountWatch watch)
    {
        var stop = watch.Stop.Token;

        while (!stop.IsCancellationRequested)
        {
            CancellationToken wake;

            using (var scope = _lock.EnterScope())
            {
                // The wake token is captured before the due time is computed, so a session change
                // after this point still cuts the coming delay short.
                wake = _wake.Token;
            }

            var account = FindAccount(watch.ScreenName);

            // The account was removed: drop the watch if it is still current, then complete every
            // subscriber's writer so their WatchAsync enumerations end.
            if (account == null)
            {
                using (var scope = _lock.EnterScope())
                {
                    if (_watches.TryGetValue(watch.ScreenName, out var current) && current == watch)
                    {
                        _watches.Remove(watch.ScreenName);
                    }

                    foreach (var channel in watch.Subscribers)
                    {
                        channel.Writer.TryComplete();
                    }
                }

                break;
            }

            var wait = XHelpers.GetPollInterval(_accountManager.GetAccounts().Count);
            var history = GetHistory(account.ScreenName);
            // A history never read is due at once. Example: last read 10:00 with a 2-minute
            // interval is due 10:02.
            var due = history.LastReadAt is { } last ? last + wait : DateTimeOffset.MinValue;

            // A later RetryAt wins. In the example above, RetryAt 10:05 with now 10:03 makes the
            // loop sleep 2 minutes and then re-evaluate.
            if (account.RetryAt is { } retry && retry > due)
            {
                due = retry;
            }

            var now = _timeProvider.GetUtcNow();

            if (due > now)
            {
                wait = due - now;
            }
            else
            {
                // Null means success and keeps the normal interval; otherwise the returned retry
                // wait is used.
                wait = await ReadLatestAsync(account.ScreenName, history, stop) ?? wait;

                if (stop.IsCancellationRequested)
                {
                    break;
                }
            }

            // The delay ends early on stop or on a session change; the cancellation is logged and
            // the loop re-evaluates.
            using var delay = CancellationTokenSource.CreateLinkedTokenSource(stop, wake);
            
            try
            {
                await Task.Delay(wait, _timeProvider, delay.Token);
            }
            catch (OperationCanceledException ex)
            {
                _logger.LogCancelled(ex, nameof(RunAsync));
            }
        }

        // Disposed only after the loop has exited.
        watch.Stop.Dispose();
    }

    private async Task<TimeSpan?> ReadLatestAsync(string screenName, AccountHistory history, CancellationToken cancellationToken)
    {
        var session = _accountManager.GetSession();

        if (session == null)
        {
            // No session: retry after a fixed wait without touching LastReadAt.
            return XConstants.SessionErrorRetry;
        }
            
        await history.Gate.WaitAsync(cancellationToken);

        try
        {
            // A null cursor requests the newest page.
            var page = await _xApiClient.GetUserTweetsAsync(session, screenName, null, cancellationToken);

            history.LastReadAt = _timeProvider.GetUtcNow();

            var fetched = ToHeadlines(page, screenName);

            Merge(history, fetched);

            // The cursor is seeded only once, so polling never resets paging already advanced by
            // FetchAsync.
            if (history.Cursor == null && !history.End)
            {
                history.Cursor = page.BottomCursor;
                history.End = page.BottomCursor == null;
            }

            // Only the headlines returned by Add are pushed to subscribers, not every fetched
            // headline.
            var added = _archiveManager.Add(fetched);

            using (var scope = _lock.EnterScope())
            {
                // Held so the subscriber list cannot change while it is being enumerated.
                if (_watches.TryGetValue(screenName, out var watch))
                {
                    foreach (var channel in watch.Subscribers)
                    {
                        foreach (var headline in added)
                        {
                            channel.Writer.TryWrite(headline);
                        }
                    }
                }
            }
                
            _accountManager.ReportAccount(screenName, XAccountState.Active);
            _accountManager.ReportSource(XConnectionState.Connected);

            // Takes the display name from a tweet authored by this account, skipping tweets by
            // others and empty names.
            var reference = page.Tweets.FirstOrDefault(x => x.AuthorName.Length > 0 
                                                            && x.AuthorScreenName.IsSameHandle(screenName));

            if (reference != null)
            {
                _accountManager.ReportAccountName(screenName, reference.AuthorName);
            }

            await _accountManager.RefreshScreenNameAsync(cancellationToken);

            ReportRecovered(screenName);

            return null;
        }
        catch (OperationCanceledException ex) when (cancellationToken.IsCancellationRequested)
        {
            _logger.LogCancelled(ex, nameof(ReadLatestAsync));

            return null;
        }
        catch (XServiceException ex)
        {
            _logger.LogCaught(ex, LogLevel.Debug, nameof(ReadLatestAsync));

            // Failures also count as reads, so the next due time is measured from the failure.
            history.LastReadAt = _timeProvider.GetUtcNow();
            
            return Report(screenName, ex);
        }
        catch (Exception ex)
        {
            _logger.LogCaught(ex, LogLevel.Warning, nameof(ReadLatestAsync));

            history.LastReadAt = _timeProvider.GetUtcNow();

            _accountManager.ReportAccount(screenName, XAccountState.Error, ex.Message);

            LogError(screenName, ex.Message, ex);

            return XConstants.ErrorRetry;
        }
        finally
        {
            history.Gate.Release();
        }
    }

    // |
    // | PRIVATE METHODS
    // |

    private TimeSpan Report(string screenName, XServiceException ex)
    {
        var now = _timeProvider.GetUtcNow();

        // The classification yields an account state, an optional source-wide state and the wait
        // before retrying.
        var (account, source, wait) = XHelpers.ClassifyFailure(ex.Kind, ex.RetryAt, now);
        // Only rate limits carry an explicit end time.
        var until = ex.Kind == XErrorKind.RateLimited ? now + wait : (DateTimeOffset?)null;

        // The account's retry time is the rate-limit end, or now + wait for account-only failures;
        // source-wide failures give the account none.
        _accountManager.ReportAccount(screenName, account, ex.Message,
            until ?? (source == null ? now + wait : (DateTimeOffset?)null));

        if (source != null)
        {
            _accountManager.ReportSource(source.Value, ex.Message, until);
        }

        // Source-wide errors are logged under "X", so one message covers every account.
        LogError(source == null ? screenName : "X", ex.Message, ex);

        return wait;
    }

    private List<NewsHeadlineDto> ToHeadlines(XTimelinePageDto page, string screenName)
    {
        var now = _timeProvider.GetUtcNow();
        // Tweets older than the configured retention are dropped before merging or archiving.
        var retention = _settingsManager.GetAppSettings().NewsRetentionDays;

        return page.Tweets
            .Select(x => x.ToHeadline(screenName))
            .Where(x => x.Time.IsWithinRetention(now, retention))
            .ToList();
    }

    private static void Merge(AccountHistory history, IEnumerable<NewsHeadlineDto> headlines)
    {
        foreach (var headline in headlines)
        {
            // Ids deduplicates by ArticleId, so a tweet seen by both polling and paging appears
            // once.
            if (history.Ids.Add(headline.ArticleId))
            {
                history.Headlines.Add(headline);
            }
        }

        // Kept newest first, which FetchAsync relies on.
        history.Headlines.Sort((a, b) => b.Time.CompareTo(a.Time));
    }

    private void LogError(string key, string message, Exception ex)
    {
        using (var scope = _lock.EnterScope())
        {
            // The same message for the same key is skipped; a different message replaces it and is
            // logged.
            if (_errors.TryGetValue(key, out var previous) && previous == message)
            {
                return;
            }

            _errors[key] = message;
        }
        
        _messageLogManager.Add(MessageSeverity.Error, "X", message, ex);
    }

    private void ReportRecovered(string screenName)
    {
        bool account, source;

        using (var scope = _lock.EnterScope())
        {
            // Both keys are cleared on any success; when the source had failed, its recovery
            // message is preferred.
            account = _errors.Remove(screenName);
            source = _errors.Remove("X");
        }

        if (account || source)
        {
            _messageLogManager.Add(MessageSeverity.Information, "X",
                source ? "X answers again." : $"@{screenName} reads again.", null);
        }
    }

    private void OnAccountsChanged()
    {
        CancellationTokenSource wake;

        using (var scope = _lock.EnterScope())
        {
            var session = _accountManager.GetSession()?.AuthToken;

            // The same token, including both null, changes nothing.
            if (session == _wakeSession)
            {
                return;
            }

            _wakeSession = session;

            foreach (var history in _histories.Values)
            {
                // Clearing read times makes every history due at once, unless RetryAt says
                // otherwise.
                history.LastReadAt = null;
            }

            // Swapped under the lock but cancelled outside it. Loops holding the old token wake;
            // their next iteration picks up the new one.
            wake = _wake;
            _wake = new CancellationTokenSource();
        }

        wake.Cancel();
    }

    /// <summary>
    /// Live state for one polled account: its subscriber channels, its stop signal and the running
    /// loop task.
    /// </summary>
    private sealed class AccountWatch
    {
        public AccountWatch(string screenName)
        {
            ScreenName = screenName;
            Stop = new CancellationTokenSource();
            Subscribers = [];
        }

        public string ScreenName { get; }
        public CancellationTokenSource Stop { get; }
        public List<Channel<NewsHeadlineDto>> Subscribers { get; }
        public Task? Loop { get; set; }
    }

    /// <summary>
    /// Cached headlines and paging position for one account, guarded by Gate for async callers.
    /// </summary>
    private sealed class AccountHistory
    {
        public SemaphoreSlim Gate { get; } = new(1, 1);
        public List<NewsHeadlineDto> Headlines { get; } = [];
        public HashSet<string> Ids { get; } = [];
        public string? Cursor { get; set; }
        public bool End { get; set; }
        public DateTimeOffset? LastReadAt { get; set; }
    }
}
