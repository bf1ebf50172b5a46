using System.ComponentModel;
using System.Globalization;
using System.Text.RegularExpressions;
using CYRINO.Contracts.Enums;

namespace CYRINO.Contracts.Helpers;

/// <summary>Sorting of watchlist rows; pure functions over the rows they are given.</summary>
public static partial class WatchlistSortHelpers
{
	/// <summary>
	/// Strings compare case-insensitively; any other key uses its own CompareTo, so keys of
	/// different types must not be mixed in one sort.
	/// </summary>
	private static readonly IComparer<IComparable> KeyComparer = Comparer<IComparable>.Create((a, b) => a is string x && b is string y
		? StringComparer.OrdinalIgnoreCase.Compare(x, y)
		: a.CompareTo(b));

	/// <summary>The rows in display order: pinned rows first in pin order, then unpinned rows ordered by the sort. Null sort keys go last under either direction.</summary>
	public static List<T> Order<T>(IReadOnlyList<T> rows, Func<T, int?> getPinIndex, WatchlistSortColumn column, ListSortDirection direction, Func<T, WatchlistSortColumn, IComparable?> getSortKey)
	{
		IEnumerable<T> pinned = rows.Select(row => (Row: row, PinIndex: getPinIndex(row)))
			.Where(x => x.PinIndex != null)
			.OrderBy(x => x.PinIndex)
			.Select(x => x.Row);
		// The pin index is read for every row, so the two groups never overlap and together cover
		// all rows.
		List<T> unpinned = rows.Where(row => getPinIndex(row) == null).ToList();
		if (column == WatchlistSortColumn.None)
		{
			// Unsorted rows keep their incoming order.
			return [.. pinned, .. unpinned];
		}

		List<(T Row, IComparable? Key)> keyed = unpinned.Select(row => (Row: row, Key: getSortKey(row, column))).ToList();
		// Null keys are left out of the ordering and appended afterwards, so they stay last in
		// both directions and keep their incoming order.
		IEnumerable<(T Row, IComparable? Key)> withKey = keyed.Where(x => x.Key != null);
		IOrderedEnumerable<(T Row, IComparable? Key)> sorted = direction == ListSortDirection.Descending
			? withKey.OrderByDescending(x => x.Key!, KeyComparer)
			: withKey.OrderBy(x => x.Key!, KeyComparer);
		return [.. pinned, .. sorted.Select(x => x.Row), .. keyed.Where(x => x.Key == null).Select(x => x.Row)];
	}

	/// <summary>The sort a built-in column header click leads to.</summary>
	public static (WatchlistSortColumn Column, ListSortDirection Direction) NextSort(WatchlistSortColumn column, ListSortDirection direction, WatchlistSortColumn clicked)
	{
		(WatchlistSortColumn Column, string? _, ListSortDirection Direction) result = NextSort(column, null, direction, clicked, null);
		return (result.Column, result.Direction);
	}

	/// <summary>The sort a column header click leads to: a column that isn't the sort starts ascending, and the sort column toggles its direction.</summary>
	public static (WatchlistSortColumn Column, string? CustomColumnId, ListSortDirection Direction) NextSort(WatchlistSortColumn column, string? customColumnId, ListSortDirection direction, WatchlistSortColumn clicked, string? clickedCustomColumnId)
	{
		// A custom column is matched by its id as well, so clicking a different custom column
		// starts ascending instead of toggling.
		if (clicked == column && clickedCustomColumnId == customColumnId)
		{
			return direction == ListSortDirection.Ascending
				? (column, customColumnId, ListSortDirection.Descending)
				: (column, customColumnId, ListSortDirection.Ascending);
		}

		return (clicked, clickedCustomColumnId, ListSortDirection.Ascending);
	}

	/// <summary>The sort a saved watchlist has: a custom column needs its id; otherwise a built-in column, falling back to unsorted if it isn't sortable.</summary>
	public static (WatchlistSortColumn Column, string? CustomColumnId, ListSortDirection Direction) ResolveSort(WatchlistSortColumn? column, string? customColumnId, bool? descending)
	{
		// A missing direction means ascending.
		ListSortDirection direction = descending == true ? ListSortDirection.Descending : ListSortDirection.Ascending;
		if (column == WatchlistSortColumn.Custom && !string.IsNullOrEmpty(customColumnId))
		{
			return (WatchlistSortColumn.Custom, customColumnId, direction);
		}

		if (column != null && WatchlistColumnHelpers.BuiltInColumns.Contains(column.Value) && WatchlistColumnHelpers.IsSortable(column.Value))
		{
			return (column.Value, null, direction);
		}

		// The unsorted fallback always resets the direction to ascending, whatever was saved.
		return (WatchlistSortColumn.None, null, ListSortDirection.Ascending);
	}

	/// <summary>The sort key for a custom column cell: numeric when the value parses as a number, otherwise the text. Null for missing or empty cells.</summary>
	public static IComparable? GetCustomSortKey(string? value)
	{
		if (string.IsNullOrWhiteSpace(value))
		{
			return null;
		}

		string text = value.Trim();
		// The original text is kept with the number so non-numeric cells can still sort as text.
		double? number = TryParseNumber(text, out double parsed) ? parsed : (double?)null;
		return new CustomKey(number, text);
	}

	/// <summary>A watchlist cell number: grouped thousands, a trailing %, scientific notation - whichever parses. NaN and infinity aren't numbers, so such cells sort as text.</summary>
	public static bool TryParseNumber(string text, out double value)
	{
		string trimmed = text.Trim();
		if (trimmed.EndsWith('%'))
		{
			// "12.5 %" becomes "12.5"; the value isn't divided by 100, so 12.5% sorts as 12.5.
			trimmed = trimmed[..^1].TrimEnd();
		}

		// Commas are removed only when they group thousands correctly: "1,234.5" parses as 1234.5,
		// while "1,23" stays as it is and fails to parse.
		if (ThousandsPattern().IsMatch(trimmed))
		{
			trimmed = trimmed.Replace(",", string.Empty);
		}

		// The invariant culture means "." is always the decimal point, whatever the user's locale.
		return double.TryParse(trimmed, NumberStyles.Float, CultureInfo.InvariantCulture, out value) && double.IsFinite(value);
	}

	[GeneratedRegex(@"^[+-]?\d{1,3}(,\d{3})+(\.\d+)?$")]
	private static partial Regex ThousandsPattern();

	/// <summary>Whether sorting by the column depends on live quotes.</summary>
	public static bool DependsOnQuotes(WatchlistSortColumn column)
	{
		return column is WatchlistSortColumn.Last
			or WatchlistSortColumn.Change
			or WatchlistSortColumn.ChangePercent
			or WatchlistSortColumn.Bid
			or WatchlistSortColumn.Ask
			or WatchlistSortColumn.Volume
			or WatchlistSortColumn.High
			or WatchlistSortColumn.Low;
	}

	/// <summary>A custom cell's sort key: numbers come before text, numbers compare by value and text case-insensitively.</summary>
	private sealed class CustomKey : IComparable
	{
		public CustomKey(double? number, string text)
		{
			Number = number;
			Text = text;
		}

		private double? Number { get; }

		private string Text { get; }

		public int CompareTo(object? obj)
		{
			if (obj is not CustomKey other)
			{
				// Any other kind of key sorts after a custom key.
				return 1;
			}

			if (Number != null && other.Number != null)
			{
				return Number.Value.CompareTo(other.Number.Value);
			}

			// Numbers come before text in ascending order, e.g. "5" before "abc".
			if (Number != null)
			{
				return -1;
			}

			if (other.Number != null)
			{
				return 1;
			}

			return StringComparer.OrdinalIgnoreCase.Compare(Text, other.Text);
		}
	}
}
