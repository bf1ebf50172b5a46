using CYRINO.Contracts.Constants;
using CYRINO.Contracts.Helpers;
using Microsoft.Extensions.Logging;

namespace CYRINO.Ibkr;

/// <summary>
/// Keeps historical requests under the limits IBKR enforces, so we do not get cut off.
/// </summary>
public sealed class HistoricalPacing
{
	private readonly ILogger? _logger;

	private readonly RequestThrottle _smallBars;
	private readonly SemaphoreSlim _ticks = new SemaphoreSlim(1, 1);
	private readonly TimeProvider _time;

	// When each counted request went out.
	private readonly Queue<DateTimeOffset> _sent = [];
	private readonly Lock _lock = new ();
	/// <summary>
	/// Creates the pacing, taking the clock as a dependency so tests stay deterministic.
	/// </summary>
	public HistoricalPacing (TimeProvider? timeProvider = null, ILogger? logger = null)
	{
		_logger = logger;
		_smallBars = new RequestThrottle(
			60,
			MarketDataConstants.HistoricalWindow,
			timeProvider,
			_logger,
			"historical bars of 30 s or less");
		_time = timeProvider ?? TimeProvider.System;
	}

	/// <summary>
	/// Returns once a request may go out, waiting if the small-bar limit is in reach.
	/// </summary>
	public Task WaitAsync (string barSize, CancellationToken cancellationToken = default)
	{
		// Only bar sizes in seconds are throttled; larger bars pass at once.
		if (!IsSmallBarSize(barSize))
		{
			return Task.CompletedTask;
		}

		return _smallBars.WaitAsync(cancellationToken);
	}

	/// <summary>
	/// Counts a request that has gone out.
	/// </summary>
	public void Record ()
	{
		using (_lock.EnterScope())
		{
			_sent.Enqueue(_time.GetUtcNow());
		}
	}

	/// <summary>
	/// The number of requests recorded within the historical window.
	/// </summary>
	public int GetRecentCount ()
	{
		using (_lock.EnterScope())
		{
			var now = _time.GetUtcNow();

			// Entries exactly one window old no longer count: with a 10 minute window, a request
			// sent at 12:00 drops out at 12:10.
			while (_sent.Count > 0 && now - _sent.Peek() >= MarketDataConstants.HistoricalWindow)
			{
				_sent.Dequeue();
			}

			return _sent.Count;
		}
	}

	/// <summary>
	/// Waits for the caller's turn at the ticks request; one runs at a time.
	/// </summary>
	public Task WaitTicksAsync (CancellationToken cancellationToken = default)
	{
		// The count check is only for the log message; another caller may take or free the turn
		// before WaitAsync runs.
		if (_ticks.CurrentCount == 0)
		{
			_logger?.LogDebug("Historical ticks: waiting for the request in flight");
		}

		return _ticks.WaitAsync(cancellationToken);
	}

	/// <summary>
	/// Hands the ticks request's turn on, once its response stream is closed.
	/// </summary>
	public void ReleaseTicks () => _ticks.Release();

	/// <summary>
	/// True for a bar size whose requests count as small bars, measured in seconds.
	/// </summary>
	public static bool IsSmallBarSize (string barSize) => barSize
		.TrimEnd().EndsWith("secs", StringComparison.OrdinalIgnoreCase)
		|| barSize.TrimEnd().EndsWith("sec", StringComparison.OrdinalIgnoreCase);
}
