/*
 * Wraps a community API client for the logged-in user and keeps its real-time hub running only
 * while communities are open. Request-based operations validate and trim their input, then send
 * through CommunityHelpers.SendAsync with the account manager supplying the token; most log on
 * success, and update and delete also raise this manager's own events. Open communities are
 * counted per id in a dictionary under _lock, while _hubGate serializes every hub start, stop,
 * subscribe and unsubscribe. A failed start or an unexpected close schedules one delayed retry,
 * and a reconnect subscribes every counted id again before raising Reconnected.
 */
using FluentValidation;
using DrabeTia.Validation.Domain;
using CYRINO.Contracts.Constants;
using CYRINO.Contracts.Dtos.Community;
using CYRINO.Contracts.Helpers;
using CYRINO.Contracts.Interfaces.IApiClients;
using CYRINO.Contracts.Interfaces.IManagers;
using CYRINO.Contracts.Requests.Community;
using Microsoft.Extensions.Logging;

namespace CYRINO.Domain.Managers;

/// <summary>
/// Communities of the logged-in user: saved-community list, membership,
/// messages. Identity is the logged-in user's token.
///
/// Refcount: every <see cref="SubscribeAsync"/> takes a refcount;
/// <see cref="UnsubscribeAsync"/> decrements. Hub groups are joined at 0→1
/// and left at 1→0; the hub itself is stopped once no community is open.
///
/// Real-time events keep the open community's caller fields in sync while
/// it's open.
/// </summary>
public class CommunityManager : ICommunityManager, IDisposable
{
   private readonly ICommunityApiClient _apiClient;
   private readonly IAppAccountManager _appAccountManager;
   private readonly TimeProvider _timeProvider;
   private readonly ILogger<CommunityManager> _logger;

   private readonly Lock _lock = new();
   /// <summary>
   /// Every stored count is at least 1: UnsubscribeAsync decrements only above 1, and otherwise
   /// DropSubscriptionAsync removes the key outright.
   /// </summary>
   private readonly Dictionary<long, int> _subscriptions = []; // subscribeKey → refcount
   /// <summary>
   /// This is a semaphore rather than a Lock because the sections it guards await client calls,
   /// which a Lock scope cannot span; _lock only guards the dictionary and is never held across an
   /// await.
   /// </summary>
   private readonly SemaphoreSlim _hubGate = new(1, 1); // serializes hub start/stop and (un)subscribes

   // single retry loop (hub start), ongoing outside the lock
   private CancellationTokenSource? _retry;

   /// <summary>
   /// The handlers attached here stay attached until Dispose removes them.
   /// </summary>
   public CommunityManager(
      ICommunityApiClient apiClient,
      IAppAccountManager appAccountManager,
      TimeProvider timeProvider,
      ILogger<CommunityManager> logger)
   {
      _apiClient = apiClient;
      _appAccountManager = appAccountManager;
      _timeProvider = timeProvider;
      _logger = logger;

      apiClient.MessageReceived += OnMessageReceived;
      apiClient.CommunityDeleted += OnCommunityDeleted;
      apiClient.CommunityUpdated += OnCommunityUpdated;
      apiClient.HubReconnected += OnHubReconnected;
      apiClient.HubClosed += OnHubClosed;
   }

   /// <summary>
   /// <c>true</c> while a token is stored. Communities are only open under a
   /// logged-in user, so the ViewModel can leave when this goes <c>false</c>.
   /// </summary>
   public bool IsLoggedIn => _appAccountManager.GetUsername() != null;

   /// <summary>
   /// CommunityUpdated and CommunityDeleted are raised both after a successful local call and when
   /// the client reports the change.
   /// </summary>
   public event Action<CommunityMessageDto>? MessageReceived;
   public event Action<long>? CommunityDeleted;
   public event Action<CommunityDto>? CommunityUpdated;
   public event Action? Reconnected;

   #region Searching, browsing and managing communities

   public async Task<CommunityResultDto<CommunityPageDto>> SearchAsync(SearchCommunitiesRequest request, CancellationToken cancellationToken = default)
   {
      request.Validate();

      // Trimming turns a whitespace-only search into an empty string, which is then sent as null,
      // so "  " and null both mean no text filter.
      string? search = request.Search?.Trim();

      // SendAsync is given the account manager and a callback that receives a token and a
      // cancellation token, and the client call runs inside that callback.
      return await CommunityHelpers.SendAsync(
         _appAccountManager,
         (token, ct) => _apiClient.SearchAsync(string.IsNullOrEmpty(search) ? null : search, request.TagId, request.CurrentPage, request.PageSize, token, ct),
         cancellationToken);
   }

   public async Task<CommunityResultDto<IReadOnlyList<CommunityDto>>> GetMineAsync(CancellationToken cancellationToken = default)
   {
      CommunityResultDto<List<CommunityDto>> result = await CommunityHelpers.SendAsync(
         _appAccountManager,
         (token, ct) => _apiClient.GetMineAsync(token, ct),
         cancellationToken);

      // A List is always an IReadOnlyList, so the as cast only changes the declared type of the
      // value.
      return CommunityHelpers.Map(result, x => x as IReadOnlyList<CommunityDto>);
   }

   public async Task<CommunityResultDto<CommunityDto>> CreateAsync(CreateCommunityRequest request, CancellationToken cancellationToken = default)
   {
      request.Validate();

      string name = request.Name.Trim();
      // An empty or whitespace-only description is sent as null; for example " hi " becomes "hi"
      // and "   " becomes null.
      string? description = string.IsNullOrWhiteSpace(request.Description) ? null : request.Description.Trim();

      CommunityResultDto<CommunityDto> result = await CommunityHelpers.SendAsync(
         _appAccountManager,
         (token, ct) => _apiClient.CreateAsync(name, description, request.TagId!.Value, token, ct),
         cancellationToken);

      if (result.Value is { } community)
      {
         _logger.LogInformation("Community {CommunityId} \"{Name}\" created", community.Id, community.Name);
      }

      return result;
   }

   public async Task<CommunityResultDto<CommunityDto>> UpdateAsync(UpdateCommunityRequest request, CancellationToken cancellationToken = default)
   {
      request.Validate();

      string name = request.Name.Trim();
      string? description = string.IsNullOrWhiteSpace(request.Description) ? null : request.Description.Trim();

      CommunityResultDto<CommunityDto> result = await CommunityHelpers.SendAsync(
         _appAccountManager,
         (token, ct) => _apiClient.UpdateAsync(request.CommunityId, name, description, request.TagId!.Value, token, ct),
         cancellationToken);

      if (result.Value is { } community)
      {
         _logger.LogInformation("Community {CommunityId} edited", community.Id);
         // Raising the event here lets listeners apply the edit straight away, without waiting for
         // the hub to report it.
         CommunityUpdated?.Invoke(community);
      }

      return result;
   }

   public async Task<CommunityResultDto> SetPinnedAsync(long communityId, bool isPinned, CancellationToken cancellationToken = default)
   {
      CommunityResultDto<bool> result = await CommunityHelpers.SendAsync(
         _appAccountManager,
         (token, ct) => _apiClient.SetPinnedAsync(communityId, isPinned, token, ct),
         cancellationToken);

      if (result.IsSuccess)
      {
         _logger.LogInformation("Community {CommunityId} {Action}", communityId, isPinned ? "pinned" : "unpinned");
      }

      return result;
   }

   #endregion

   #region Tags

   /// <summary>
   /// The task is returned without awaiting because no post-processing follows the call.
   /// </summary>
   public Task<CommunityResultDto<CommunityMeDto>> GetMeAsync(CancellationToken cancellationToken = default)
   {
      return CommunityHelpers.SendAsync(
         _appAccountManager,
         (token, ct) => _apiClient.GetMeAsync(token, ct),
         cancellationToken);
   }

   public async Task<CommunityResultDto<IReadOnlyList<CommunityTagDto>>> GetTagsAsync(CancellationToken cancellationToken = default)
   {
      CommunityResultDto<List<CommunityTagDto>> result = await CommunityHelpers.SendAsync(
         _appAccountManager,
         (token, ct) => _apiClient.GetTagsAsync(token, ct),
         cancellationToken);

      // Same cast as in GetMineAsync: the tag list is only exposed as read-only.
      return CommunityHelpers.Map(result, x => x as IReadOnlyList<CommunityTagDto>);
   }

   public async Task<CommunityResultDto<CommunityTagDto>> SaveTagAsync(SaveCommunityTagRequest request, CancellationToken cancellationToken = default)
   {
      request.Validate();

      string name = request.Name.Trim();
      CommunityResultDto<CommunityTagDto> result = await CommunityHelpers.SendAsync(
         _appAccountManager,
         (token, ct) => _apiClient.SaveTagAsync(request.Id, name, request.IsLtOnly, token, ct),
         cancellationToken);

      if (result.Value is { } tag)
      {
         // A request with no Id is logged as an added tag, and one with an Id as a changed tag.
         _logger.LogInformation("Community tag {TagId} \"{Name}\" {Action} (LT only: {IsLtOnly})", tag.Id, tag.Name, request.Id is null ? "added" : "changed", tag.IsLtOnly);
      }

      return result;
   }

   public async Task<CommunityResultDto> DeleteTagAsync(long tagId, CancellationToken cancellationToken = default)
   {
      CommunityResultDto<bool> result = await CommunityHelpers.SendAsync(
         _appAccountManager,
         (token, ct) => _apiClient.DeleteTagAsync(tagId, token, ct),
         cancellationToken);

      if (result.IsSuccess)
      {
         _logger.LogInformation("Community tag {TagId} deleted", tagId);
      }

      return result;
   }

   #endregion

   #region Membership

   /// <summary>
   /// On success the whole subscription entry is dropped whatever its count, and this happens
   /// before CommunityDeleted is raised.
   /// </summary>
   public async Task<CommunityResultDto> DeleteAsync(long communityId, CancellationToken cancellationToken = default)
   {
      CommunityResultDto<bool> result = await CommunityHelpers.SendAsync(
         _appAccountManager,
         (token, ct) => _apiClient.DeleteAsync(communityId, token, ct),
         cancellationToken);

      if (result.IsSuccess)
      {
         _logger.LogInformation("Community {CommunityId} deleted", communityId);
         await DropSubscriptionAsync(communityId, cancellationToken);
         CommunityDeleted?.Invoke(communityId);
      }

      return result;
   }

   public async Task<CommunityResultDto> JoinAsync(long communityId, CancellationToken cancellationToken = default)
   {
      CommunityResultDto<bool> result = await CommunityHelpers.SendAsync(
         _appAccountManager,
         (token, ct) => _apiClient.JoinAsync(communityId, token, ct),
         cancellationToken);

      if (result.IsSuccess)
      {
         _logger.LogInformation("Joined community {CommunityId}", communityId);
      }

      return result;
   }

   public async Task<CommunityResultDto> LeaveAsync(long communityId, CancellationToken cancellationToken = default)
   {
      CommunityResultDto<bool> result = await CommunityHelpers.SendAsync(
         _appAccountManager,
         (token, ct) => _apiClient.LeaveAsync(communityId, token, ct),
         cancellationToken);

      if (result.IsSuccess)
      {
         _logger.LogInformation("Left community {CommunityId}", communityId);
         // Leaving removes the whole entry, not one reference, because the user is no longer a
         // member.
         await DropSubscriptionAsync(communityId, cancellationToken);
      }

      return result;
   }

   #endregion

   #region Messages

   public async Task<CommunityResultDto<IReadOnlyList<CommunityMessageDto>>> GetMessagesAsync(GetCommunityMessagesRequest request, CancellationToken cancellationToken = default)
   {
      request.Validate();

      CommunityResultDto<List<CommunityMessageDto>> result = await CommunityHelpers.SendAsync(
         _appAccountManager,
         (token, ct) => _apiClient.GetMessagesAsync(request.CommunityId, request.BeforeId, request.Limit, token, ct),
         cancellationToken);

      // Messages are sorted ascending by Id whatever order the server returns; for example, ids
      // 42, 40, 41 become 40, 41, 42.
      return CommunityHelpers.Map(result, x => x.OrderBy(m => m.Id).ToList() as IReadOnlyList<CommunityMessageDto>);
   }

   public async Task<CommunityResultDto<CommunityMessageDto>> SendMessageAsync(SendCommunityMessageRequest request, CancellationToken cancellationToken = default)
   {
      request.Validate();

      string text = request.Text.Trim();
      return await CommunityHelpers.SendAsync(
         _appAccountManager,
         (token, ct) => _apiClient.SendMessageAsync(request.CommunityId, text, token, ct),
         cancellationToken);
   }

   #endregion

   #region Subscriptions (refcount)

   /// <summary>
   /// Only the 0→1 transition touches the hub. A second call for the same id moves the count from 1
   /// to 2 and returns without waiting on the gate.
   /// </summary>
   public async Task SubscribeAsync(long communityId, CancellationToken cancellationToken = default)
   {
      bool first;
      using (_lock.EnterScope())
      {
         // GetValueOrDefault yields 0 for an id that is not stored, so a first call stores 1 and
         // sets first.
         int current = _subscriptions.GetValueOrDefault(communityId);
         _subscriptions[communityId] = current + 1;

         first = current == 0;
      }

      if (!first)
      {
         return;
      }

      // The count is raised before this wait, so a cancelled wait leaves it raised.
      await _hubGate.WaitAsync(cancellationToken);
      try
      {
         // A connected hub needs only this id. Otherwise starting the hub subscribes every stored
         // id, which includes this one because it was counted above.
         if (_apiClient.IsHubConnected)
         {
            await _apiClient.SubscribeAsync(communityId, cancellationToken);
         }
         else
         {
            await StartHubLockedAsync(cancellationToken);
         }
      }
      finally
      {
         _hubGate.Release();
      }
   }

   /// <summary>
   /// An id that is not stored is ignored. A count of 2 becomes 1 and stays stored, and a count of
   /// 1 goes to DropSubscriptionAsync, which removes the key.
   /// </summary>
   public async Task UnsubscribeAsync(long communityId, CancellationToken cancellationToken = default)
   {
      using (_lock.EnterScope())
      {
         if (!_subscriptions.TryGetValue(communityId, out int current))
         {
            return;
         }

         if (current > 1)
         {
            _subscriptions[communityId] = current - 1;
            return;
         }
      }

      await DropSubscriptionAsync(communityId, cancellationToken);
   }

   /// <summary>
   /// Dispose detaches the client handlers and cancels any pending retry.
   /// </summary>
   public void Dispose()
   {
      _apiClient.MessageReceived -= OnMessageReceived;
      _apiClient.CommunityDeleted -= OnCommunityDeleted;
      _apiClient.CommunityUpdated -= OnCommunityUpdated;
      _apiClient.HubReconnected -= OnHubReconnected;
      _apiClient.HubClosed -= OnHubClosed;

      CancelRetry();

      GC.SuppressFinalize(this);
   }

   #endregion

   #region Hub orchestration

   /// <summary>
   /// This removes the key whatever its count. A second drop for the same id, such as the hub's
   /// deletion event after DeleteAsync, finds nothing and returns without taking the gate.
   /// </summary>
   private async Task DropSubscriptionAsync(long communityId, CancellationToken cancellationToken)
   {
      bool none;
      using (_lock.EnterScope())
      {
         if (!_subscriptions.Remove(communityId))
         {
            return;
         }

         // none is decided at removal time under _lock, so only the call that removed the last key
         // stops the hub.
         none = _subscriptions.Count == 0;
      }

      await _hubGate.WaitAsync(cancellationToken);
      try
      {
         // A disconnected hub has no group to leave, so the unsubscribe is skipped.
         if (_apiClient.IsHubConnected)
         {
            await _apiClient.UnsubscribeAsync(communityId, cancellationToken);
         }

         if (none)
         {
            // The pending retry is cancelled before stopping so it can't start the hub again. The
            // empty dictionary also makes OnHubClosed skip scheduling a new retry for this stop.
            CancelRetry();
            await _apiClient.StopHubAsync(cancellationToken);

            _logger.LogInformation("Community hub stopped: no community is open");
         }
      }
      finally
      {
         _hubGate.Release();
      }
   }

   // Call only while holding _hubGate
   private async Task StartHubLockedAsync(CancellationToken cancellationToken)
   {
      // Keys can be dropped while a caller waits on the gate, so an empty set here means there is
      // nothing left to connect for.
      if (Wanted().Count == 0)
      {
         return;
      }

      // GetHubTokenAsync is passed as a callback so the client can fetch the access token itself
      // when it needs it.
      if (!await _apiClient.StartHubAsync(GetHubTokenAsync, cancellationToken))
      {
         _logger.LogWarning("Community hub couldn't connect; trying again in {Delay}", CommunityConstants.HubStartRetryDelay);
         // If this start is itself a retry, ScheduleRetry replaces that retry with a new one, so
         // attempts repeat at the set delay until one connects or the last key is dropped.
         ScheduleRetry();
         return;
      }

      CancelRetry();
      // The snapshot is taken after connecting, so ids counted by other callers during the start
      // are subscribed too.
      List<long> wanted = Wanted();
      _logger.LogInformation("Community hub connected, subscribing {Count} communities", wanted.Count);

      foreach (long subscribeKey in wanted)
      {
         await _apiClient.SubscribeAsync(subscribeKey, cancellationToken);
      }
   }

   /// <summary>
   /// Returning a copy lets callers iterate and await without holding _lock while other threads
   /// change the dictionary.
   /// </summary>
   private List<long> Wanted()
   {
      using (_lock.EnterScope())
      {
         return [.. _subscriptions.Keys];
      }
   }

   private async Task<string?> GetHubTokenAsync()
   {
      // The token can be null, and it is handed to the client as it is.
      return (await _appAccountManager.GetAccessTokenAsync()).AccessToken;
   }

   #endregion

   #region Events / retry

   /// <summary>
   /// At most one retry is pending at a time: any earlier one is cancelled before the new source is
   /// stored.
   /// </summary>
   private void ScheduleRetry()
   {
      CancelRetry();

      CancellationTokenSource cts = new();
      _retry = cts;

      // The task is not awaited, so RetryAsync catches and logs its own exceptions.
      _ = RetryAsync(cts.Token);
   }

   private async Task RetryAsync(CancellationToken cancellationToken)
   {
      try
      {
         // Because the delay runs on the injected TimeProvider, a fake provider can advance it
         // without real waiting.
         await Task.Delay(CommunityConstants.HubStartRetryDelay, _timeProvider, cancellationToken);

         await _hubGate.WaitAsync(cancellationToken);
         try
         {
            // Another path may have connected the hub during the delay, and starting it again
            // would be redundant. The start is not given this retry's token: a start that connects
            // cancels the retry, and the subscribes that follow it must still run.
            if (!_apiClient.IsHubConnected)
            {
               await StartHubLockedAsync(CancellationToken.None);
            }
         }
         finally
         {
            _hubGate.Release();
         }
      }
      catch (OperationCanceledException)
      {
         // cancelled
      }
      catch (Exception exception)
      {
         LogHelpers.LogCaught(_logger, exception, LogLevel.Warning, nameof(RetryAsync));
      }
   }

   private void CancelRetry()
   {
      // Interlocked.Exchange takes and clears the field in one step, so when two callers race only
      // one of them cancels and disposes a given source.
      CancellationTokenSource? retry = Interlocked.Exchange(ref _retry, null);
      retry?.Cancel();
      retry?.Dispose();
   }

   /// <summary>
   /// Client events are passed straight on, on whatever thread the client raises them.
   /// </summary>
   private void OnMessageReceived(CommunityMessageDto message) => MessageReceived?.Invoke(message);

   private void OnCommunityUpdated(CommunityDto community) => CommunityUpdated?.Invoke(community);

   private void OnCommunityDeleted(long communityId)
   {
      // The drop runs in the background, so the event below is raised without waiting for the hub
      // unsubscribe.
      _ = DropDeletedAsync(communityId);
      CommunityDeleted?.Invoke(communityId); // close the window if it's that open
   }

   private async Task DropDeletedAsync(long communityId)
   {
      try
      {
         // CancellationToken.None is used because there is no caller to cancel it. Failures can
         // only be logged, since nothing awaits this task.
         await DropSubscriptionAsync(communityId, CancellationToken.None);
      }
      catch (Exception exception)
      {
         LogHelpers.LogCaught(_logger, exception, LogLevel.Warning, nameof(DropDeletedAsync));
      }
   }

   private void OnHubReconnected()
   {
      // Task.Run lets the client's handler return at once while the resubscription waits on the
      // gate.
      _ = Task.Run(async () =>
      {
         await _hubGate.WaitAsync();
         try
         {
            // Every stored id is subscribed again after the reconnect. A failure part-way is
            // logged, and the ids after it are not sent.
            List<long> wanted = Wanted();
            _logger.LogInformation("Community hub reconnected, subscribing {Count} communities again", wanted.Count);

            foreach (long subscribeKey in wanted)
            {
               await _apiClient.SubscribeAsync(subscribeKey, CancellationToken.None);
            }
         }
         catch (Exception exception)
         {
            LogHelpers.LogCaught(_logger, exception, LogLevel.Warning, nameof(OnHubReconnected));
         }
         finally
         {
            _hubGate.Release();
         }

         // Reconnected is raised after the gate is released, and also after a failed
         // resubscription.
         Reconnected?.Invoke(); // fetch the missed gap / refresh caller fields
      });
   }

   private void OnHubClosed()
   {
      // An empty dictionary means the close came from DropSubscriptionAsync stopping the hub, so
      // no retry is needed.
      if (Wanted().Count == 0)
      {
         return; // intentional stop
      }

      _logger.LogWarning("Community hub closed; connecting again in {Delay}", CommunityConstants.HubStartRetryDelay);
      ScheduleRetry();
   }

   #endregion
}
