using CYRINO.App.Helpers;
using CYRINO.Contracts.Dtos.Charts;
using CYRINO.Contracts.Enums;
using CYRINO.Contracts.Helpers;
using System.Collections.Concurrent;

namespace CYRINO.App.Widgets.Chart;

/// <summary>
/// The live working set of bars for one open chart.
/// Prices are queued from any thread and folded in batches through the posted callback;
/// redraws go through a throttle.
/// </summary>
public sealed class ChartLiveBars : IDisposable
{
	private readonly ConcurrentQueue<ChartPriceDto> _prices = new();
	private readonly ChartTimeframe _timeframe;
	private readonly TradingScheduleDto? _sessions;
	private readonly TimeProvider _timeProvider;
	private readonly Action<Action> _post;
	private readonly RedrawThrottle _throttle;
	private readonly Action<IReadOnlyList<BarDto>> _publish;
	private int _pricesQueued;
	private DateTimeOffset? _lastRealtimeBarAt;
	private DateTimeOffset? _lastPriceAt;
	private bool _disposed;

	/// <summary>
	/// When post is null, callbacks go through UiTelemetry.Post under "ui.chart.liveBars".
	/// </summary>
	public ChartLiveBars(IReadOnlyList<BarDto> bars, ChartTimeframe timeframe, TimeProvider timeProvider, TimeSpan redrawInterval, Action<IReadOnlyList<BarDto>> publish, Action<Action>? post = null, TradingScheduleDto? sessions = null)
	{
		Bars = bars;
		_publish = publish;
		_timeframe = timeframe;
		_sessions = sessions;
		_timeProvider = timeProvider;
		_post = post ?? (x => UiTelemetry.Post("ui.chart.liveBars", x));
		_throttle = new RedrawThrottle(timeProvider, redrawInterval, () =>
		{
			// A throttled redraw that fires after Dispose publishes nothing.
			if (!_disposed)
				publish(Bars);
		}, _post);
	}

	public bool AppliesPricesWithoutRealtimeBars { get; set; }

	/// <summary>Drops prices that the outlier check flags against the current bars.</summary>
	public bool FilterBadPrints { get; set; }

	public IReadOnlyList<BarDto> Bars { get; private set; }

	/// <summary>Folds a realtime candle into the set.</summary>
	public void AddRealtimeBar(BarDto bar)
	{
		if (_disposed)
			return;

		_lastRealtimeBarAt = _timeProvider.GetUtcNow();
		// Merging may keep the close that live prices set, depending on the last price time and
		// the bar's time.
		Bars = BarHelpers.Merge(Bars, bar, _timeframe, ChartLiveUpdateHelpers.KeepsClose(_lastPriceAt, bar.Time), _sessions);
		_throttle.Request();
	}

	public void SetLiveBar(BarDto bar)
	{
		if (_disposed)
			return;

		var bars = ChartLiveUpdateHelpers.SetLiveBar(Bars, bar);
		// Getting back the same list reference means nothing changed, so no redraw is requested.
		if (ReferenceEquals(bars, Bars))
			return;

		Bars = bars;
		_throttle.Request();
	}

	public void Prepend(IReadOnlyList<BarDto> older)
	{
		if (_disposed)
			return;

		var bars = BarHelpers.Prepend(older, Bars);
		if (ReferenceEquals(bars, Bars))
			return;

		Bars = bars;
		// Prepending older history publishes at once instead of going through the throttle.
		_publish(Bars);
	}

	/// <summary>Thread-safe; the batched prices fold into the working set the next time the dispatcher runs.</summary>
	public void AddPrice(ChartPriceDto price)
	{
		if (_disposed)
			return;

		_prices.Enqueue(price);
		// Only the caller that turns the flag from 0 to 1 posts a drain; later prices just join
		// the queue.
		if (Interlocked.Exchange(ref _pricesQueued, 1) == 0) // one drain in flight at a time
			_post(FoldPrices);
	}

	public void Dispose()
	{
		_disposed = true;
		_throttle.Dispose();
	}

	private void FoldPrices()
	{
		// The flag is cleared before draining, so a price queued during the drain posts a fresh
		// drain and is never stranded.
		Interlocked.Exchange(ref _pricesQueued, 0);
		if (_disposed)
			return;

		var bars = Bars;
		// Checked once per batch: prices are dropped while realtime bars are recent, unless
		// AppliesPricesWithoutRealtimeBars is set.
		var live = AppliesPricesWithoutRealtimeBars || ChartLiveUpdateHelpers.ShouldApplyPrice(_timeProvider.GetUtcNow(), _lastRealtimeBarAt);
		while (_prices.TryDequeue(out var price))
		{
			// The queue is still emptied when prices are not applied, so stale ticks do not pile
			// up.
			if (!live)
				continue;

			// The outlier check runs against the bars already folded in this batch.
			if (FilterBadPrints && ChartOutlierHelpers.IsOutlierPrice(bars, price.Price))
				continue;

			bars = BarHelpers.MergePrice(bars, price.Price, price.Time, _timeframe, _sessions);
			_lastPriceAt = price.Time;
		}

		if (ReferenceEquals(bars, Bars))
			return;

		Bars = bars;
		_throttle.Request();
	}
}
