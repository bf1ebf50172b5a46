using System.Collections.Concurrent;
using Avalonia.Threading;
using CYRINO.App.Helpers;
using CYRINO.Contracts.Constants;
using CYRINO.Contracts.Dtos.Charts;
using CYRINO.Contracts.Dtos.MarketData;
using CYRINO.Contracts.Enums;
using CYRINO.Contracts.Helpers;

namespace CYRINO.App.Widgets.Chart;

public sealed class ChartFootprint : IDisposable
{
	private const int DefaultVisibleBars = 12;

	private sealed class Span
	{
		public DateTimeOffset Start { get; init; }

		public DateTimeOffset End { get; init; }

		public double? LastPrice { get; init; }

		public FootprintSide LastSide { get; set; }

		public Head? Head { get; init; }
	}

	private sealed class Head
	{
		public double Price { get; init; }

		public List<(FootprintBarDto Bar, long Tick, decimal Volume)> Trades { get; } = [];
	}

	private readonly ChartTimeframe _timeframe;
	private readonly TimeSpan _length;
	private readonly Func<IReadOnlyList<BarDto>> _getBars;
	private readonly int _maxRequests;

	private readonly Dictionary<DateTimeOffset, FootprintBarDto> _bars = [];
	private readonly List<Span> _spans = [];
	private readonly HashSet<DateTime> _recordedDays = [];

	// WHAT: Hand-off from the provider thread to the UI; MUST NOT live inside _bars
	private readonly ConcurrentQueue<FootprintTradeDto> _liveTrades = new();

	private readonly Action<Action> _post;
	private readonly RedrawThrottle _throttle;

	// WHY: 0 when idle, 1 while a fold is queued — bounds posted folds to one at a time
	private int _liveQueued;

	private DateTimeOffset _noTradesBefore = DateTimeOffset.MinValue;

	private DateTimeOffset? _visibleFrom;
	private DateTimeOffset? _visibleTo;

	private DateTimeOffset? _liveFailedAt;

	private bool _disposed;

	public ChartFootprint(
		ChartTimeframe timeframe,
		double tickSize,
		DateTimeOffset liveFrom,
		DateTimeOffset sessionStart,
		Func<IReadOnlyList<BarDto>> bars,
		TimeProvider timeProvider,
		Action changed,
		Action<Action>? post = null,
		int maxRequests = 1200)
	{
		_timeframe = timeframe;
		_length = timeframe.GetBarLength();
		_getBars = bars;
		_maxRequests = maxRequests;
		TickSize = tickSize;
		LiveFrom = liveFrom;
		SessionStart = sessionStart;

		_post = post ?? (a => Dispatcher.UIThread.Post(a));

		_throttle = new RedrawThrottle(timeProvider, MarketDataConstants.UiFlushInterval,
			() =>
			{
				if (!_disposed)
					changed();
			},
			_post);
	}

	public double TickSize { get; }

	public DateTimeOffset LiveFrom { get; }

	public DateTimeOffset SessionStart { get; }

	public int Requests { get; private set; }

	public bool IsStopped { get; private set; }

	/// <summary>
	/// Takes the window being looked at. <see langword="true"/> only when that window is not
	/// already here — a chart notifies on every size tick, not only when the range changes.
	/// </summary>
	public bool SetVisible(DateTimeOffset from, DateTimeOffset to)
	{
		if (_visibleFrom == from && _visibleTo == to)
			return false;

		_visibleFrom = from;
		_visibleTo = to;
		return true;
	}

	public DateTimeOffset? GetNextPageEnd()
	{
		if (_disposed || IsStopped)
			return null;

		// Reaching the request cap stops backfill for good, and a redraw is requested so bars
		// still loading show as failed.
		if (Requests >= _maxRequests)
		{
			IsStopped = true;
			_throttle.Request();
			return null;
		}

		var all = _getBars();
		var last = all.Count - 1;

		// WHY: The live bars get their trades from the live feed
		while (last >= 0 && all[last].Time >= LiveFrom) last--;

		if (last < 0)
			return null;

		var (first, visibleLast) = GetVisibleRange(all, last);

		// WHY: Bars in the window with nothing loaded yet come first
		for (var i = visibleLast; i >= first; i--)
		{
			if (IsComplete(all[i].Time))
				continue;
			// A cursor equal to the coverage end means no span reaches into the bar at all.
			if (GetCursor(all[i].Time) == GetCoverageEnd(all[i].Time))
				return GetCursor(all[i].Time);
		}

		// WHY: Then the rest of the window, newest first
		for (var i = visibleLast; i >= first; i--)
		{
			if (!IsComplete(all[i].Time))
				return GetCursor(all[i].Time);
		}

		// Backfill past the window goes no further back than the earlier of the session start and
		// the first visible bar.
		var sessionStart = first <= last ? Min(SessionStart, all[first].Time) : SessionStart;

		for (var i = last; i >= 0 && all[i].Time >= sessionStart; i--)
		{
			if (!IsComplete(all[i].Time))
				return GetCursor(all[i].Time);
		}

		return null;
	}

	public void AddPage(IReadOnlyList<TickByTickDto> page, DateTimeOffset before)
	{
		if (_disposed)
			return;

		Requests++;

		var trades = page
			.Where(x => x.Time < before)
			.OrderBy(x => x.Time)
			.ToList();

		if (trades.Count == 0)
		{
			// WHY: A page covers everything up to the cursor even when there were no trades in it
			if (before > _noTradesBefore)
				_noTradesBefore = before;
			_throttle.Request();
			return;
		}

		var tape = trades
			.Where(x => x.Price > 0)
			.Select(x => new FootprintTapeTradeDto(x.Time.ToUnixTimeSeconds(), x.Price, (double)x.Size, FootprintSide.Unknown))
			.ToList();

		// The range starts at the earliest trade, including any with a zero price that were
		// dropped from the tape. Nothing before that first trade is claimed as covered.
		Add(trades[0].Time, before, tape);
		_throttle.Request();
	}

	public DateTimeOffset? GetNextRecordedDay()
	{
		if (_disposed)
			return null;

		var all = _getBars();
		var last = all.Count - 1;

		// WHY: The live bar's trades are already in it
		while (last >= 0 && all[last].Time >= LiveFrom) last--;

		if (last < 0)
			return null;

		var (first, visibleLast) = GetVisibleRange(all, last);

		var sessionStart = first <= last ? Min(SessionStart, all[first].Time) : SessionStart;

		// WHY: The window first, newest first, then the rest of the session
		foreach (var i in Enumerable.Range(0, Math.Max(0, visibleLast - first + 1)).Select(x => visibleLast - x)
					 .Concat(Enumerable.Range(0, last + 1).Select(x => last - x)))
		{
			var bar = all[i];
			if (bar.Time < sessionStart)
				break;
			if (IsComplete(bar.Time))
				continue;

			var end = GetCoverageEnd(bar.Time);

			// WHY: Both starts, not the later of the two: a candle can span two UTC days and its
			// WHY: trades can be recorded under either
			foreach (var day in new[] { bar.Time.UtcDateTime.Date, end.AddTicks(-1).UtcDateTime.Date })
			{
				if (!_recordedDays.Contains(day))
					return new DateTimeOffset(day, TimeSpan.Zero);
			}
		}

		return null;
	}

	public void AddRecorded(DateTimeOffset day, IReadOnlyList<FootprintTapeRangeDto> ranges)
	{
		if (_disposed)
			return;

		// WHY: Even a day with no trades in it was read
		_recordedDays.Add(day.UtcDateTime.Date);

		foreach (var range in ranges)
			Add(range.From, range.To, range.Trades);

		_throttle.Request();
	}

	public void StopBackfill()
	{
		if (IsStopped)
			return;

		IsStopped = true;
		_throttle.Request();
	}

	/// <summary>
	/// NOT on the UI thread. Just stores the trade — the bars are not touched here at all;
	/// the queued trades are folded in on the UI thread.
	/// </summary>
	public void AddLiveTrade(FootprintTradeDto trade)
	{
		if (_disposed || trade.Time < LiveFrom)
			return;

		_liveTrades.Enqueue(trade);

		// At most one fold is posted at a time. Later trades in the same burst ride along with it.
		if (Interlocked.Exchange(ref _liveQueued, 1) == 0)
			_post(FoldLiveTrades);
	}

	public void SetLiveFailed(DateTimeOffset at)
	{
		// Only the first failure time is kept, so a later report never narrows which bars are
		// failed.
		_liveFailedAt ??= at;
		_throttle.Request();
	}

	/// <summary>
	/// The bar's footprint once it is complete or partly loaded; <see langword="null"/> otherwise.
	/// </summary>
	public FootprintBarDto? Get(DateTimeOffset barTime)
	{
		var state = GetState(barTime);
		return state is FootprintBarState.Complete or FootprintBarState.Unclassified ? _bars.GetValueOrDefault(barTime) : null;
	}

	public FootprintBarState GetState(DateTimeOffset barTime)
	{
		var end = barTime + _length;

		// A failed live feed marks every bar ending after the failure and after LiveFrom as
		// failed, ahead of every other state.
		if (end > LiveFrom && _liveFailedAt is { } failedAt && end > failedAt)
			return FootprintBarState.Failed;

		if (barTime >= LiveFrom)
			return FootprintBarState.Complete;

		var any = _bars.TryGetValue(barTime, out var bar) && bar.Levels.Count > 0;

		if (IsComplete(barTime))
			return any || end > _noTradesBefore ? FootprintBarState.Complete : FootprintBarState.Failed;

		if (any)
			return FootprintBarState.Unclassified;

		// After backfill stops, bars that are neither complete nor partly loaded can no longer
		// load, so they are Failed.
		return IsStopped ? FootprintBarState.Failed : FootprintBarState.Loading;
	}

	/// <summary>
	/// Where the loaded trades for this bar start.
	/// </summary>
	public DateTimeOffset? GetLoadedFrom(DateTimeOffset barTime)
	{
		if (GetState(barTime) != FootprintBarState.Unclassified)
			return null;

		return GetCursor(barTime);
	}

	public DateTimeOffset? GetCompleteFrom()
	{
		var all = _getBars();
		DateTimeOffset? from = null;

		// This walks back from the newest pre-live bar and stops at the first incomplete one, so
		// the result is the start of an unbroken complete run.
		for (var i = all.Count - 1; i >= 0; i--)
		{
			var bar = all[i];
			if (bar.Time >= LiveFrom)
				continue;

			if (!IsComplete(bar.Time))
				break;

			from = bar.Time;
		}

		return from;
	}

	/// <summary>
	/// Complete and total over the same bars <see cref="GetNextPageEnd"/> looks at first.
	/// </summary>
	public (int Complete, int Total) GetVisibleProgress()
	{
		var all = _getBars();
		var last = all.Count - 1;

		while (last >= 0 && all[last].Time >= LiveFrom) last--;

		if (last < 0)
			return (0, 0);

		var (first, visibleLast) = GetVisibleRange(all, last);

		var complete = 0;
		for (var i = first; i <= visibleLast; i++)
		{
			if (IsComplete(all[i].Time))
				complete++;
		}

		return (complete, Math.Max(0, visibleLast - first + 1));
	}

	public void Dispose()
	{
		// Set before the throttle is disposed so that a pending redraw does not call changed.
		_disposed = true;
		_throttle.Dispose();
	}

	/// <summary>
	/// WHAT: First and last bar in the window being looked at
	/// WHY: When there is none yet, the most recent ones
	/// </summary>
	private (int First, int VisibleLast) GetVisibleRange(IReadOnlyList<BarDto> bars, int last)
	{
		if (_visibleFrom is not { } from || _visibleTo is not { } to)
			return (Math.Max(0, last - DefaultVisibleBars + 1), last);

		var first = 0;
		while (first <= last && bars[first].Time < from) first++;

		var visibleLast = last;
		while (visibleLast >= first && bars[visibleLast].Time > to) visibleLast--;

		return (first, visibleLast);
	}

	/// <summary>
	/// WHAT: Whether every trade of this bar up to its coverage end is loaded — either a loaded
	///   span reaches back past the bar's open, or empty pages cover what is left.
	/// </summary>
	private bool IsComplete(DateTimeOffset barTime)
	{
		var covering = FindCovering(GetCoverageEnd(barTime));
		// A strict Start < barTime is needed, because a span starting exactly at the open has not
		// yet shown what came before the bar's first trade.
		return (covering is not null && covering.Start < barTime) || GetCursor(barTime) <= _noTradesBefore;
	}

	// WHAT: The cursor's progress through this bar — from where its coverage reaches
	private DateTimeOffset GetCursor(DateTimeOffset barTime)
	{
		var covering = FindCovering(GetCoverageEnd(barTime));
		// With a 5-minute bar at 10:00 and a covering span starting at 10:02, the cursor is 10:02.
		// A span starting before 10:00 gives 10:00. With no covering span, the cursor is the
		// coverage end.
		return covering is null ? GetCoverageEnd(barTime) : Max(covering.Start, barTime);
	}

	// WHAT: History covers a bar no further than where the live feed starts
	private DateTimeOffset GetCoverageEnd(DateTimeOffset barTime) => Min(barTime + _length, LiveFrom);

	private Span? FindCovering(DateTimeOffset time)
	{
		var lo = 0;
		var hi = _spans.Count;
		while (lo < hi)
		{
			var mid = (lo + hi) / 2;
			if (_spans[mid].Start < time)
				lo = mid + 1;
			else
				hi = mid;
		}

		// Returns the last span starting strictly before the time, if its End reaches the time. A
		// span therefore covers (Start, End], so a span ending exactly at a bar's coverage end
		// covers that bar.
		return lo > 0 && _spans[lo - 1].End >= time ? _spans[lo - 1] : null;
	}

	/// <summary>
	/// WHAT: Folds history trades into the gaps between the spans already loaded
	/// </summary>
	private void Add(DateTimeOffset from, DateTimeOffset to, IReadOnlyList<FootprintTapeTradeDto> trades)
	{
		to = Min(to, LiveFrom);
		if (from >= to)
			return;

		// The spans are copied into a list so that Fill can modify _spans while the gaps are being
		// walked.
		foreach (var (gapFrom, gapTo) in FootprintTapeHelpers.GetGaps(_spans.Select(x => (x.Start, x.End)).ToList(), from, to))
		{
			// Tape times are Unix seconds, so gap bounds are truncated to whole seconds before the
			// search.
			var first = FootprintTapeHelpers.LowerBound(trades, gapFrom.ToUnixTimeSeconds());
			var end = FootprintTapeHelpers.LowerBound(trades, gapTo.ToUnixTimeSeconds());
			Fill(gapFrom, gapTo, trades, first, end);
		}
	}

	private void Fill(DateTimeOffset from, DateTimeOffset to, IReadOnlyList<FootprintTapeTradeDto> trades, int first, int end)
	{
		// WHY: _spans is sorted and disjoint — the spans entirely before the hole are kept as they are
		var prefix = 0;
		while (prefix < _spans.Count && _spans[prefix].End < from) prefix++;

		// A span ending exactly where the gap starts, or starting exactly where it ends, is merged
		// with the new one. This keeps _spans disjoint and non-adjacent.
		var left = prefix < _spans.Count && _spans[prefix].End == from ? _spans[prefix] : null;
		var suffix = left is null ? prefix : prefix + 1;
		var right = suffix < _spans.Count && _spans[suffix].Start == to ? _spans[suffix] : null;

		var lastPrice = left?.LastPrice;
		var lastSide = left?.LastSide ?? FootprintSide.Unknown;

		Head? newHead = null;

		var barsList = _getBars();
		var candidate = -1;
		var rangeFrom = DateTimeOffset.MaxValue;
		var rangeTo = DateTimeOffset.MinValue;
		FootprintBarDto? current = null;

		for (var i = first; i < end; i++)
		{
			var trade = trades[i];

			// The bar is looked up again only when the trade leaves the current bar's range, so a
			// run of trades in one bar needs one search.
			if (trade.Time < rangeFrom || trade.Time >= rangeTo)
			{
				candidate = FindBar(barsList, trade.Time, candidate);
				current = null;

				if (candidate >= 0
					&& trade.Time < barsList[candidate].Time + _length
					&& barsList[candidate].Time < LiveFrom)
				{
					rangeFrom = barsList[candidate].Time;
					rangeTo = rangeFrom + _length;
					current = GetOrAdd(rangeFrom);
				}
				else
				{
					// WHY: Trades outside every bar are still classified against — just not into any bar
					rangeFrom = trade.Time;
					// Until the next bar opens, the trades need no new bar lookup. -1 + 1 gives
					// bar 0 for trades before the first bar.
					rangeTo = candidate + 1 < barsList.Count ? barsList[candidate + 1].Time : DateTimeOffset.MaxValue;
				}
			}

			var side = trade.QuoteSide;
			if (side == FootprintSide.Unknown)
				side = FootprintHelpers.ClassifyByTickRule(trade.Price, lastPrice, lastSide);

			var volume = (decimal)trade.Size;

			if (current is not null)
				FootprintHelpers.AddTrade(current, trade.Price, volume, side);

			if (side == FootprintSide.Unknown)
			{
				newHead ??= new Head { Price = trade.Price };
				if (current is not null)
					newHead.Trades.Add((current, FootprintHelpers.GetTickIndex(trade.Price, TickSize), volume));
			}

			lastPrice = trade.Price;
			lastSide = side;
		}

		// WHY: The unclassified trades at the start of the merged span stay its head
		var head = left?.Head;
		if (newHead is not null)
		{
			// A left span without a last price has classified nothing yet, so this fold's leading
			// unclassified trades become the head. Otherwise they join the left head only when
			// they share its price.
			if (left?.LastPrice is null)
				head = newHead;
			else if (head is not null && head.Price == newHead.Price)
				head.Trades.AddRange(newHead.Trades);
		}

		// WHY: The right span's head can now be classified against this fold's last trade
		if (right?.Head is { } rightHead)
		{
			if (lastPrice is { } price)
			{
				// The head's trades were unclassified only for lack of a prior price. Once this
				// fold supplies one, they are re-sided in their bars.
				var headSide = FootprintHelpers.ClassifyByTickRule(rightHead.Price, price, lastSide);
				if (headSide != FootprintSide.Unknown)
				{
					foreach (var (bar, tick, volume) in rightHead.Trades)
						FootprintHelpers.SetSide(bar, tick, volume, headSide);

					if (right.LastSide == FootprintSide.Unknown)
						right.LastSide = headSide;
				}
				else if (head is not null && head.Price == rightHead.Price)
				{
					head.Trades.AddRange(rightHead.Trades);
				}
			}
			else if (head is null)
			{
				head = rightHead;
			}
		}

		var span = new Span
		{
			Start = left?.Start ?? from,
			End = right?.End ?? to,
			LastPrice = right?.LastPrice ?? lastPrice,
			LastSide = right is { LastPrice: not null } ? right.LastSide : lastSide,
			Head = head
		};

		// When a left span exists it sits at prefix and is replaced. Otherwise the new span goes
		// in at suffix, replacing the right span if there is one.
		_spans.RemoveRange(left is not null ? prefix : suffix, (left is not null ? 1 : 0) + (right is not null ? 1 : 0));
		_spans.Insert(left is not null ? prefix : suffix, span);
	}

	private static int FindBar(IReadOnlyList<BarDto> bars, DateTimeOffset time, int from)
	{
		var lo = Math.Max(0, from);
		var hi = bars.Count;

		while (lo < hi)
		{
			var mid = (lo + hi) / 2;
			if (bars[mid].Time <= time)
				lo = mid + 1;
			else
				hi = mid;
		}

		return lo - 1;
	}

	private void FoldLiveTrades()
	{
		// Cleared before draining, so a trade enqueued during the drain posts one more fold
		// instead of being left in the queue.
		Interlocked.Exchange(ref _liveQueued, 0);

		if (_disposed)
			return;

		var bars = _getBars();

		while (_liveTrades.TryDequeue(out var trade))
		{
			if (FootprintHelpers.GetBarTime(bars, trade.Time, _timeframe) is { } barTime)
				FootprintHelpers.AddTrade(GetOrAdd(barTime), trade);
		}

		_throttle.Request();
	}

	private FootprintBarDto GetOrAdd(DateTimeOffset barTime)
	{
		if (!_bars.TryGetValue(barTime, out var bar))
			_bars[barTime] = bar = new FootprintBarDto { Time = barTime, TickSize = TickSize };

		return bar;
	}

	private static DateTimeOffset Min(DateTimeOffset a, DateTimeOffset b) => a < b ? a : b;

	private static DateTimeOffset Max(DateTimeOffset a, DateTimeOffset b) => a > b ? a : b;
}
