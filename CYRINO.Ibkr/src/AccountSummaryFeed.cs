using System.Runtime.CompilerServices;
using System.Threading.Channels;
using CYRINO.Contracts.Dtos.Account;
using CYRINO.Contracts.Helpers;
using Microsoft.Extensions.Logging;

namespace CYRINO.Ibkr;

/// <summary>
/// A fan-out cell for account summary values. One upstream fetch
/// serves any number of downstream subscribers.
///
/// The upstream is a callback, so the feed never holds a client directly.
/// </summary>
public sealed class AccountSummaryFeed : IAsyncDisposable
{
	private readonly Func<CancellationToken, IAsyncEnumerable<AccountValueDto>> _subscribe;
	private readonly ILogger? _logger;

	private readonly Lock _lock = new ();
	private readonly Dictionary<(string Account, string Tag), AccountValueDto> _values = new ();
	private readonly List<Channel<AccountValueDto>> _subscribers = [];
	private readonly CancellationTokenSource _stop = new ();

	private Task? _pump;

	/// <summary>
	/// Creates a feed whose upstream is the supplied callback.
	/// </summary>
	public AccountSummaryFeed (
		Func<CancellationToken, IAsyncEnumerable<AccountValueDto>> subscribe,
		ILogger? logger = null)
	{
		_subscribe = subscribe;
		_logger = logger;
	}

	/// <summary>
	/// Receives the values currently known, then every value as it arrives.
	/// The snapshot and the registration happen under the same lock that
	/// writes values, so nothing is either missed or duplicated.
	/// </summary>
	public async IAsyncEnumerable<AccountValueDto> SubscribeAsync (
		[EnumeratorCancellation] CancellationToken cancellationToken)
	{
		var channel = Channel.CreateUnbounded<AccountValueDto>(
			new UnboundedChannelOptions { SingleReader = true });

		using (_lock.EnterScope ())
		{
			foreach (var known in _values.Values)
			{
				// Unbounded, so TryWrite always succeeds and the snapshot cannot block while the
				// lock is held.
				channel.Writer.TryWrite(known);
			}

			_subscribers.Add(channel);
			// The first subscriber starts the pump; after the pump ends and clears itself, the
			// next subscriber starts a fresh one.
			_pump ??= Task.Run(() => PumpAsync());
		}

		try
		{
			await foreach (var value in channel.Reader.ReadAllAsync(cancellationToken))
			{
				yield return value;
			}
		}
		finally
		{
			using (_lock.EnterScope ())
			{
				_subscribers.Remove(channel);
			}
		}
	}

	/// <summary>
	/// Stops the pump and ends every subscriber's stream.
	/// </summary>
	public async ValueTask DisposeAsync ()
	{
		await _stop.CancelAsync();

		if (_pump is not null)
		{
			await _pump;
		}

		_stop.Dispose();
	}

	private async Task PumpAsync ()
	{
		Exception? error = null;

		try
		{
			await foreach (var value in _subscribe(_stop.Token))
			{
				using (_lock.EnterScope ())
				{
					// Keyed by account and tag, so a newer value replaces the older one and a late
					// subscriber sees only the latest of each.
					_values[(value.Account, value.Tag)] = value;

					foreach (var subscriber in _subscribers)
					{
						subscriber.Writer.TryWrite(value);
					}
				}
			}
		}
		catch (OperationCanceledException exception) when (_stop.IsCancellationRequested)
		{
			_logger?.LogCancelled(exception);
		}
		catch (Exception exception)
		{
			_logger?.LogCaught(exception, LogLevel.Warning);
			error = exception;
		}

		// Runs whether the upstream ended, failed or was stopped: every open stream is completed,
		// with the error if there was one.
		using (_lock.EnterScope ())
		{
			foreach (var subscriber in _subscribers)
			{
				subscriber.Writer.TryComplete(error);
			}

			_subscribers.Clear();
			// Values are dropped with the pump, so a restarted pump's subscribers never receive
			// stale values from the earlier upstream.
			_values.Clear();
			_pump = null;
		}
	}
}
