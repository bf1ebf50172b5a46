using DrabeTia.Validation.Contracts;
using CYRINO.Contracts.Dtos.Flex;
using CYRINO.Contracts.Entities;
using CYRINO.Contracts.Enums;
using CYRINO.Contracts.Enums.ValidationCodes;
using CYRINO.Contracts.Exceptions;
using CYRINO.Contracts.Helpers;
using CYRINO.Contracts.Interfaces.IApiClients;
using CYRINO.Contracts.Interfaces.IManagers;
using CYRINO.Contracts.Interfaces.IRepositories;
using CYRINO.Contracts.Requests.Flex;
using Microsoft.Extensions.Logging;
using System.Runtime.CompilerServices;

namespace CYRINO.Domain.Managers;

/// <summary>
/// Single queue-less worker behind the manual/scheduled Flex import. One import at a time
/// (semaphore around the whole run); statement requests are spaced by the throttle inside
/// FlexApiClient. No work at all while Settings are unconfigured.
/// </summary>
public class FlexImportManager : IFlexImportManager
{
	private readonly IFlexApiClient _flexApiClient;
	private readonly ISettingsManager _settingsManager;
	private readonly IFlexImportStateRepository _repository;
	private readonly IAccountPerformanceManager _accountPerformanceManager;
	private readonly ITradeJournalManager _tradeJournalManager;
	private readonly IMessageLogManager _messageLogManager;
	private readonly TimeProvider _timeProvider;
	private readonly ILogger<FlexImportManager> _logger;
	private readonly TimeZoneInfo _zone = FlexHelpers.GetStatementTimeZone();
	private readonly SemaphoreSlim _run = new(1, 1);
	private readonly Lock _lock = new();

	private FlexImportStateEntity _state;
	private string? _activity;
	private TaskCompletionSource _wake = NewWake();

	public FlexImportManager(IFlexApiClient flexApiClient, ISettingsManager settingsManager,
		IFlexImportStateRepository repository, IAccountPerformanceManager accountPerformanceManager,
		ITradeJournalManager tradeJournalManager, IMessageLogManager messageLogManager,
		TimeProvider timeProvider, ILogger<FlexImportManager> logger)
	{
		_logger = logger;
		_flexApiClient = flexApiClient;
		_settingsManager = settingsManager;
		_repository = repository;
		_accountPerformanceManager = accountPerformanceManager;
		_tradeJournalManager = tradeJournalManager;
		_messageLogManager = messageLogManager;
		_timeProvider = timeProvider;
		// Subscribed for the lifetime of this instance. There is no unsubscribe, so the settings
		// manager holds a reference to this object.
		settingsManager.FlexSettingsChanged += OnSettingsChanged;
	}

	/// <summary>Raised when the Account-tab status card's content changed.</summary>
	public event Action StatusChanged;

	public FlexImportStatusDto GetStatus()
	{
		var settings = _settingsManager.GetFlexSettings();
		lock (_lock)
		{
			var state = GetState();
			return new FlexImportStatusDto
			{
				IsConfigured = settings.IsConfigured,
				HasTradeConfirmQuery = settings.TradeConfirmQueryId.Length > 0,
				IsRunning = _activity != null,
				Activity = _activity,
				LastActivityImport = state.LastActivitySuccess,
				LastTradeConfirmImport = state.LastTradeConfirmSuccess,
				CoveredFrom = state.CoveredFrom,
				CoveredTo = state.CoveredTo,
				BackfillComplete = state.BackfillComplete,
				LastError = state.LastError,
				LastErrorAt = state.LastErrorAt,
				ErrorNeedsUser = state.LastError != null && state.LastErrorNeedsUser,
				// Reconciliation cash grid needs both cash datasets in the downloaded range.
				HasCashTransactionsSection = state.HadCashTransactionsSection,
				HasTransfersSection = state.HadTransfersSection
			};
		}
	}

	public async Task RunAsync(CancellationToken stoppingToken)
	{
		try
		{
			while (!stoppingToken.IsCancellationRequested)
			{
				// Capture the wake signal BEFORE running, so a settings change (or a manual
				// trigger) arriving mid-run is not lost.
				TaskCompletionSource wake;
				lock (_lock)
				{
					// Any later OnSettingsChanged completes this captured source. So a wake that
					// arrives during RunDueAsync ends the wait below at once instead of being
					// replaced unseen.
					wake = _wake;
				}

				await RunDueAsync(force: false, stoppingToken);

				var settings = _settingsManager.GetFlexSettings();
				TimeSpan delay;
				lock (_lock)
				{
					delay = settings.IsConfigured
						? FlexImportHelpers.GetDelayUntilDue(GetState(), settings.TradeConfirmQueryId.Length > 0,
							_timeProvider.GetUtcNow(), _zone)
						: Timeout.InfiniteTimeSpan;
				}

				// Dev-server config reloads fire several events in quick succession. A zero
				// wait after a completed step can spin: later settings can supersede queries
				// while every step is already inside its cooldown window.
				if (delay != Timeout.InfiniteTimeSpan && delay < TimeSpan.FromSeconds(1))
				{
					delay = TimeSpan.FromSeconds(1);
				}

				using var sleep = CancellationTokenSource.CreateLinkedTokenSource(stoppingToken);
				// Returns on whichever comes first: the due time or a wake. With
				// Timeout.InfiniteTimeSpan (unconfigured), only a wake or shutdown ends the wait.
				await Task.WhenAny(Task.Delay(delay, _timeProvider, sleep.Token), wake.Task);
				// Cancels the delay task that is still pending after a wake, so its timer does not
				// stay registered.
				await sleep.CancelAsync();
			}
		}
		catch (OperationCanceledException e) when (stoppingToken.IsCancellationRequested)
		{
			_logger.LogCancelled(e);
		}
	}

	public Task ImportNowAsync(CancellationToken cancellationToken = default)
	{
		return RunDueAsync(force: true, cancellationToken);
	}

	private async Task RunDueAsync(bool force, CancellationToken cancellationToken)
	{
		// Serialises the scheduled loop and ImportNowAsync. A manual import waits for a scheduled
		// run in progress rather than overlapping it.
		await _run.WaitAsync(cancellationToken);
		try
		{
			try
			{
				var settings = _settingsManager.GetFlexSettings();
				if (!settings.IsConfigured)
				{
					return;
				}

				await RunActivityAsync(settings, force, cancellationToken);

				bool tradeConfirmDue;
				lock (_lock)
				{
					tradeConfirmDue = FlexImportHelpers.IsTradeConfirmDue(GetState(), _timeProvider.GetUtcNow());
				}

				if (settings.TradeConfirmQueryId.Length > 0 && (force || tradeConfirmDue))
				{
					await RunTradeConfirmAsync(settings, cancellationToken);
				}
			}
			catch (OperationCanceledException)
			{
				throw;
			}
			catch (Exception e) when (e is not FlexServiceException)
			{
				// E.g. ImportFlexTrades rejecting a malformed trade: a failed step must not
				// become an exception on the dev server's reporting path.
				_logger.LogCaught(e);
				Update(state => RecordError(state, e.Message, false));
			}
		}
		finally
		{
			// Clears the status text on every exit path, including cancellation, so the card never
			// shows a stale "running" state.
			SetActivity(null);
			_run.Release();
		}
	}

	private async Task RunActivityAsync(FlexSettingsDto settings, bool force, CancellationToken cancellationToken)
	{
		var now = _timeProvider.GetUtcNow();
		var today = TradeJournalHelpers.GetTradeDay(now, _zone);

		bool activityDue;
		DateOnly? coveredTo;
		lock (_lock)
		{
			var st = GetState();
			coveredTo = st.CoveredTo;
			// A forced run forces each due part: a second Import right after the first
			// refreshes just-booked trades and re-checks for a newly-added Cash
			// Transactions section (until that section has been confirmed), without
			// bypassing a part that succeeded moments ago.
			activityDue = FlexImportHelpers.IsActivityDue(st, now, _zone)
				|| (force && (!FlexImportHelpers.SucceededToday(st, now, _zone)
					|| FlexImportHelpers.ShouldRecheckCashSections(st, now)));
		}

		if (activityDue)
		{
			Update(state => state.LastActivityAttempt = now);

			// With no coverage, one initial range is fetched. Otherwise the forward ranges run
			// from the covered end up to today.
			var ranges = coveredTo is { } to ? FlexImportHelpers.GetForwardRanges(to, today)
				: new[] { FlexImportHelpers.GetInitialRange(today) };

			try
			{
				foreach (var (from, until) in ranges)
				{
					SetActivity(FlexImportHelpers.FormatRange("Importing account history", from, until));
					var statement = await FetchAsync(settings, settings.ActivityQueryId, from, until, cancellationToken);
					ImportActivity(statement, from, until);
					// Coverage advances only after the data is stored, so a failed
					// later request re-requests this range rather than losing it.
					Update(state => FlexImportHelpers.ExtendCoverage(state, from, until));
				}

				Update(state =>
				{
					state.LastActivitySuccess = _timeProvider.GetUtcNow();
					state.LastError = null;
					state.LastErrorAt = null;
				});
			}
			catch (FlexServiceException e)
			{
				_logger.LogCaught(e);
				Update(state => RecordError(state, e.Message, e.NeedsUserAction));
				// Stay at default spacing: the attempt timestamp puts the next retry a day out.
				return;
			}
		}

		await BackfillAsync(settings, force, cancellationToken);
	}

	/// <summary>Deepens stored history backwards, one statement per loop turn (spaced by the
	/// API client). Returns control to the caller at the daily cadence.</summary>
	private async Task BackfillAsync(FlexSettingsDto settings, bool force, CancellationToken cancellationToken)
	{
		// At most 30 statements per call. Reaching the limit without stopping marks the back-fill
		// complete.
		for (var chunk = 0; chunk < 30; chunk++)
		{
			DateOnly coveredFrom;
			lock (_lock)
			{
				var st = GetState();
				// Stops when there is no coverage yet (the forward import has never stored
				// anything), when back-fill is already complete, or when it is neither forced nor
				// due. Each turn re-reads the state, so a change made elsewhere is seen before the
				// next chunk.
				if (st.CoveredFrom is not { } cf || st.BackfillComplete
					|| !(force || FlexImportHelpers.IsBackfillDue(st, _timeProvider.GetUtcNow())))
				{
					return;
				}

				coveredFrom = cf;
			}

			var (rangeFrom, rangeTo) = FlexImportHelpers.GetBackfillRange(coveredFrom);
			SetActivity(FlexImportHelpers.FormatRange("Back-filling account history", rangeFrom, rangeTo));

			try
			{
				var statement = await FetchAsync(settings, settings.ActivityQueryId, rangeFrom, rangeTo, cancellationToken);
				ImportActivity(statement, rangeFrom, rangeTo);

				// History counts as reached only when the statement lists at least one account and
				// every listed opening date falls inside or after this range. An empty map never
				// ends the back-fill here; an empty statement does, via IsEmpty below.
				var reachedStart = statement.AccountsOpened.Count > 0
					&& statement.AccountsOpened.Values.All(x => x >= rangeFrom);

				Update(state =>
				{
					FlexImportHelpers.ExtendCoverage(state, rangeFrom, rangeTo);
					// Only reached if ExtendCoverage did not throw, so a completed flag always
					// comes with stored coverage for this range.
					state.BackfillComplete = statement.IsEmpty || reachedStart;
				});
			}
			catch (FlexServiceException e) when (e.ErrorCode == 1003)
			{
				// The account did not exist in the range: no history older than this is reachable.
				_logger.LogCaught(e);
				Update(state => state.BackfillComplete = true);
				return;
			}
			catch (FlexServiceException e)
			{
				_logger.LogCaught(e);
				Update(state =>
				{
					// A delayed retry, not an infinite thirty-second loop on a hard error.
					state.LastActivityAttempt = _timeProvider.GetUtcNow();
					RecordError(state, e.Message, e.NeedsUserAction);
				});
				return;
			}
		}

		// Depth cap: after the chunk limit the back-fill is considered finished.
		Update(state => state.BackfillComplete = true);
	}

	private async Task RunTradeConfirmAsync(FlexSettingsDto settings, CancellationToken cancellationToken)
	{
		Update(state => state.LastTradeConfirmAttempt = _timeProvider.GetUtcNow());
		SetActivity("Importing today's trades");

		try
		{
			var statement = await FetchAsync(settings, settings.TradeConfirmQueryId, null, null, cancellationToken);

			if (!statement.HasTradesSection)
			{
				// needsUser is true: a statement without a trades section is treated as a query
				// configuration problem, not a transient failure.
				throw new FlexServiceException(FlexValidationCodes.TradeConfirmNotConfirmationDump.GetValidationMessage(),
					null, null, true);
			}

			_tradeJournalManager.ImportFlexTrades(statement.Trades, statement.CancelledTradeIds);

			Update(state =>
			{
				state.LastTradeConfirmSuccess = _timeProvider.GetUtcNow();
				state.LastError = null;
				state.LastErrorAt = null;
			});
		}
		catch (FlexServiceException e)
		{
			_logger.LogCaught(e);
			Update(state => RecordError(state, e.Message, e.NeedsUserAction));
		}
	}

	/// <summary>Client call; the pacing/retry/validation rules live in FlexApiClient.</summary>
	private Task<FlexStatementDto> FetchAsync(FlexSettingsDto settings, string queryId,
		DateOnly? from, DateOnly? to, CancellationToken cancellationToken)
	{
		return _flexApiClient.GetStatementAsync(new FlexStatementRequest
		{
			Token = settings.Token,
			QueryId = queryId,
			From = from,
			To = to
		}, cancellationToken);
	}

	private void ImportActivity(FlexStatementDto statement, DateOnly from, DateOnly to)
	{
		if (!statement.HasNavSection)
		{
			// Thrown before anything is imported, so a statement without a Nav section stores
			// nothing and does not advance coverage.
			throw new FlexServiceException(FlexValidationCodes.FlexActivityWrapperMissing.GetValidationMessage(),
				null, null, true);
		}

		// Trades after Nav: an account created in the same range must exist before its trades post.
		_accountPerformanceManager.ImportFlexHistory(statement.Nav, statement.CashFlows, statement.Transfers);
		_tradeJournalManager.ImportFlexTrades(statement.Trades, statement.CancelledTradeIds);
		Update(state => FlexImportHelpers.NoteCashSections(state, statement.HasCashTransactionsSection,
			statement.HasTransfersSection, from, to));
	}

	private void OnSettingsChanged(FlexSettingsDto settings)
	{
		// Credential failures are allowed to resolve themselves: clear the indicator and let
		// the next run retest. Leave both queries looking stale.
		Update(state =>
		{
			state.LastError = null;
			state.LastErrorAt = null;
			state.LastActivityAttempt = null;
			state.LastTradeConfirmAttempt = null;
		});

		TaskCompletionSource wake;
		lock (_lock)
		{
			wake = _wake;
			// Swap in a fresh source before completing the old one. Otherwise the loop could
			// capture the already-completed source and spin without waiting.
			_wake = NewWake();
		}
		// Completed outside the lock. RunContinuationsAsynchronously keeps the waiting loop from
		// continuing inline on the settings-change thread.
		wake.TrySetResult();
	}

	private void RecordError(FlexImportStateEntity state, string message, bool needsUser)
	{
		state.LastErrorNeedsUser = needsUser;

		// Log once per new outage rather than every retry.
		if (state.LastError != message)
		{
			_messageLogManager.Add(MessageSeverity.Warning, "Flex", $"Flex import: {message}");
		}

		state.LastError = message;
		state.LastErrorAt = _timeProvider.GetUtcNow();
	}

	private void Update(Action<FlexImportStateEntity> apply)
	{
		lock (_lock)
		{
			// Mutation and save happen under one lock, so GetStatus never reads a half-applied
			// change.
			apply(GetState());
			SaveState();
		}

		// Raised outside the lock, so handlers that call GetStatus cannot deadlock or re-enter
		// while it is held.
		StatusChanged?.Invoke();
	}

	private void SetActivity(string? activity)
	{
		lock (_lock)
		{
			// Unchanged text raises no event, which avoids redundant card refreshes.
			if (_activity == activity)
			{
				return;
			}

			_activity = activity;
		}

		StatusChanged?.Invoke();
	}

	/// <summary>Caller must hold the lock.</summary>
	private FlexImportStateEntity GetState() => _state ??= _repository.Get();

	/// <summary>Caller must hold the lock.</summary>
	private void SaveState()
	{
		try
		{
			_repository.Save(GetState());
		}
		catch (Exception e) when (e is IOException or UnauthorizedAccessException)
		{
			_logger.LogCaught(e);
		}
	}

	private static TaskCompletionSource NewWake()
	{
		return new TaskCompletionSource(TaskCreationOptions.RunContinuationsAsynchronously);
	}
}
