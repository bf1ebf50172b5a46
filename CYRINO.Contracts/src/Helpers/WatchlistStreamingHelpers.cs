using CYRINO.Contracts.Enums;

namespace CYRINO.Contracts.Helpers;

/// <summary>Decisions for streaming quotes into a watchlist: which rows to cover, when a snapshot is due, and how to describe contracts the broker couldn't find.</summary>
public static class WatchlistStreamingHelpers
{
	/// <summary>The range of row indices to keep streamed: the rows shown on screen plus buffer above and below, with an exclusive end. Null when no row is shown.</summary>
	public static (int Start, int End)? GetLiveRange(int rowCount, IEnumerable<int> shownIndices, int buffer)
	{
		int? first = null;
		int? last = null;
		foreach (int index in shownIndices)
		{
			// Indices outside the rows are ignored, so stale indices from a longer list do no
			// harm.
			if (index < 0 || index >= rowCount)
			{
				continue;
			}

			first = first == null ? index : Math.Min(first.Value, index);
			last = last == null ? index : Math.Max(last.Value, index);
		}

		if (first == null || last == null)
		{
			return null;
		}

		// The end is exclusive and both ends are clamped: 100 rows, shown 10..20, buffer 5 gives
		// (5, 26).
		return (Math.Max(0, first.Value - buffer), Math.Min(rowCount, last.Value + 1 + buffer));
	}

	/// <summary>Whether a row's snapshot is due: never before a pending retry time; otherwise when its last live quote is old enough, or when it has none.</summary>
	public static bool IsSnapshotDue(DateTimeOffset? lastQuoteAt, DateTimeOffset? retryAt, DateTimeOffset now, TimeSpan refreshInterval)
	{
		// A pending retry wins even when no quote has ever arrived.
		if (retryAt != null && now < retryAt.Value)
		{
			return false;
		}

		if (lastQuoteAt != null)
		{
			return now - lastQuoteAt.Value >= refreshInterval;
		}

		return true;
	}

	/// <summary>The message that says which contracts the broker couldn't find. An empty name reads as just "Watchlist".</summary>
	public static string GetUnavailableSummary(string watchlistName, BrokerKind broker, IReadOnlyList<string> symbols)
	{
		string shown = string.Join(", ", symbols.Take(10));
		// Only the first 10 symbols are named: with 13 symbols the message ends "and 3 more".
		int more = symbols.Count - 10;
		string count = symbols.Count == 1 ? "1 symbol isn't" : $"{symbols.Count} symbols aren't";
		string prefix = string.IsNullOrEmpty(watchlistName) ? "Watchlist" : "Watchlist " + watchlistName;
		return $"{prefix}: {count} available on this {BrokerCapabilityHelpers.GetBrokerName(broker)} account: {shown}" + (more > 0 ? $" and {more} more" : string.Empty);
	}
}
