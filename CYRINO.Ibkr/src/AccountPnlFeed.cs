/*
 * Shares one upstream P&L stream per account among any number of concurrent readers. The first
 * reader for an account starts a background pump that enumerates the supplied subscribe function.
 * Under the lock, the pump caches each update and writes it to every reader's unbounded channel.
 * When the last reader leaves, the entry is removed and the upstream is cancelled; when the
 * upstream ends or fails, each reader's channel is completed.
 */
using System.Threading.Channels;
using Microsoft.Extensions.Logging;
using CYRINO.Contracts.Dtos.Account;
using CYRINO.Contracts.Helpers;

namespace CYRINO.Ibkr;

public sealed class AccountPnlFeed : IAsyncDisposable
{
	private readonly Func<string, CancellationToken, IAsyncEnumerable<AccountPnlDto>> _subscribe;
	private readonly ILogger? _logger;
	private readonly Lock _lock = new();
	private readonly Dictionary<string, Subscription> _subscriptions = new();

	public AccountPnlFeed
	(
		Func<string, CancellationToken, IAsyncEnumerable<AccountPnlDto>> subscribe,
		ILogger? logger = null
	)
	{
		_subscribe = subscribe;
		_logger = logger;
	}

	public async IAsyncEnumerable<AccountPnlDto> SubscribeAsync
	(
		string account,
		[System.Runtime.CompilerServices.EnumeratorCancellation] CancellationToken cancellationToken
	)
	{
		var channel = Channel.CreateUnbounded<AccountPnlDto>(new UnboundedChannelOptions
		{
			SingleReader = true
		});

		Subscription? subscription;
		using (_lock.EnterScope())
		{
			if (!_subscriptions.TryGetValue(account, out subscription))
			{
				subscription = new Subscription();
				_subscriptions[account] = subscription;
				var started = subscription;
				subscription.Pump = Task.Run(() => PumpAsync(account, started));
			}

			// Seeding and registering happen in one lock scope, so the cached value comes before
			// any later pump write and no update is missed or repeated.
			if (subscription.Latest is not null)
			{
				channel.Writer.TryWrite(subscription.Latest);
			}

			subscription.Subscribers.Add(channel);
		}

		try
		{
			await foreach (var pnl in channel.Reader.ReadAllAsync(cancellationToken))
			{
				yield return pnl;
			}
		}
		finally
		{
			var removeSubscription = false;
			using (_lock.EnterScope())
			{
				subscription.Subscribers.Remove(channel);
				// The identity check keeps a newer Subscription from being removed if this one's
				// pump already ended and a later reader created a replacement for the account.
				if
				(
					subscription.Subscribers.Count == 0 &&
					_subscriptions.GetValueOrDefault(account) == subscription
				)
				{
					_subscriptions.Remove(account);
					removeSubscription = true;
				}
			}

			if (removeSubscription)
			{
				// Cancelling Stop ends the pump's enumeration, and the pump then completes any
				// channels still listed.
				await subscription.Stop.CancelAsync();
			}
		}
	}

	public async ValueTask DisposeAsync()
	{
		List<Subscription> subscriptions;
		using (_lock.EnterScope())
		{
			// Clearing the map makes later reader cleanups fail the identity check, so each pump
			// is cancelled and awaited only here.
			subscriptions = _subscriptions.Values.ToList();
			_subscriptions.Clear();
		}

		foreach (var subscription in subscriptions)
		{
			await subscription.Stop.CancelAsync();
			if (subscription.Pump is not null)
			{
				await subscription.Pump;
			}
		}
	}

	private async Task PumpAsync(string account, Subscription subscription)
	{
		Exception? error = null;
		try
		{
			await foreach (var update in _subscribe(account, subscription.Stop.Token))
			{
				using (_lock.EnterScope())
				{
					subscription.Latest = update;
					foreach (var subscriber in subscription.Subscribers)
					{
						subscriber.Writer.TryWrite(update);
					}
				}
			}
		}
		catch (OperationCanceledException ex) when (subscription.Stop.IsCancellationRequested)
		{
			// Cancellation caused by Stop is expected and only logged. Any other exception is
			// logged as a warning and handed to the readers.
			_logger?.LogCancelled(ex, nameof(PumpAsync));
		}
		catch (Exception ex)
		{
			_logger?.LogCaught(ex, LogLevel.Warning, nameof(PumpAsync));
			error = ex;
		}

		using (_lock.EnterScope())
		{
			foreach (var subscriber in subscription.Subscribers)
			{
				// A non-null error makes the readers' ReadAllAsync throw it, and null ends their
				// loops normally.
				subscriber.Writer.TryComplete(error);
			}

			subscription.Subscribers.Clear();
			if (_subscriptions.GetValueOrDefault(account) == subscription)
			{
				_subscriptions.Remove(account);
			}
		}
	}

	private sealed class Subscription
	{
		/// <summary>
		/// Guarded by _lock, which both the pump and reader cleanup take before touching it.
		/// </summary>
		public List<Channel<AccountPnlDto>> Subscribers { get; } = [];
		public CancellationTokenSource Stop { get; } = new();
		public AccountPnlDto? Latest { get; set; }
		public Task? Pump { get; set; }
	}
}
