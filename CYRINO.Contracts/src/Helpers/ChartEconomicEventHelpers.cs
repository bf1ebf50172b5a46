using CYRINO.Contracts.Constants;
using CYRINO.Contracts.Dtos.Calendar;
using CYRINO.Contracts.Dtos.Charts;
using System.Linq;
namespace CYRINO.Contracts.Helpers;

/// <summary>
/// Economic-release overlay on a chart: the day range to request, which releases show as labels (and whether that is
/// by default), the label, the marker detail, and what one shared label says when several releases land together.
/// </summary>
public static class ChartEconomicEventHelpers
{
	/// <summary>
	/// Days from to back to from, newest first, both ends included; e.g. 1 to 3 March gives 3, 2, 1
	/// March. Empty when from is after to.
	/// </summary>
	public static IReadOnlyList<DateOnly> GetDays(DateOnly from, DateOnly to)
	{
		if (from > to)
		{
			return Array.Empty<DateOnly>();
		}

		var days = new List<DateOnly>();
		days.AddRange(Enumerable.Range(0, to.DayNumber - from.DayNumber + 1).Select(x => to.AddDays(-x)));

		return days;
	}

	/// <summary>
	/// The day range to ask the feed about: from the earliest of our prices to the later of the latest price and
	/// <paramref name="now"/>, but no further back than 365 days before that end (about 366 days shown). Nothing
	/// (null), when there are no prices. The returned flag is whether the earliest price had to be cut.
	/// </summary>
	public static (DateOnly From, DateOnly To, bool IsCapped)? GetRange(IReadOnlyList<BarDto> bars, DateTimeOffset now)
	{
		if (bars.Count == 0)
		{
			return null;
		}

		// Reads the first and last bars as the earliest and latest, so the bars are expected in
		// time order.
		var firstDay = CalendarHelpers.GetToday(bars[0].Time);
		var to = DateOnly.FromDayNumber(Math.Max(CalendarHelpers.GetToday(bars[bars.Count - 1].Time).DayNumber,
			CalendarHelpers.GetToday(now).DayNumber));
		// Cutting at 365 days before the end keeps 366 days in the range, the figure the capped
		// status line quotes.
		var limit = to.AddDays(-365);

		return firstDay < limit ? (limit, to, true) : (firstDay, to, false);
	}

	/// <summary>
	/// Whether a release is shown: the user's choice when there is one, otherwise the default - which is to show it
	/// only when it is in the hand-made list (<see cref="IsShownByDefault"/>).
	/// </summary>
	public static bool IsShown(EconomicEventKeyDto key, IReadOnlyDictionary<EconomicEventKeyDto, bool> overrides)
	{
		return overrides.TryGetValue(key, out var isShown) ? isShown : IsShownByDefault(key);
	}

	/// <summary>Whether the release is in the hand-made list, which is what turns its label on by default.</summary>
	public static bool IsShownByDefault(EconomicEventKeyDto key)
	{
		return FindListed(key) != null;
	}

	/// <summary>
	/// The label of the release: its short name when it is listed, the speaker for a speech, otherwise its own name
	/// (cut to 24 letters).
	/// </summary>
	public static string GetLabel(EconomicEventKeyDto key)
	{
		var listed = FindListed(key);
		if (listed is { } label)
		{
			return label.Short;
		}

		var speech = GetSpeechLabel(key.Name);
		if (speech != null)
		{
			return speech;
		}

		var name = key.Name.Trim();
		const int maxLength = 24;

		// Keeps 23 letters and adds an ellipsis, so a cut label is at most 24 characters long.
		return name.Length > maxLength ? name.Substring(0, maxLength - 1).TrimEnd() + "…" : name;
	}

	/// <summary>
	/// Turns the releases into the markers AddChartEconomicEvents puts on a chart: the releases with no time are left
	/// out (there is nothing to point at), the ones landing at the same moment share one label and one marker (their
	/// details stacked), and only the releases <paramref name="isShown"/> accepts add to the label. The details also
	/// list the other releases at that moment from the same countries or from the United States.
	/// </summary>
	public static List<ChartEconomicEventDto> BuildEvents(IEnumerable<EconomicReleaseDto> releases,
		Func<EconomicEventKeyDto, bool> isShown)
	{
		var result = new List<ChartEconomicEventDto>();
		var withTimes = releases
			.Select(x => (Release: x, Time: EconomicReleaseTimeHelpers.GetReleaseTime(x)))
			.Where(x => x.Time != null)
			.GroupBy(x => x.Time!.Value)
			.OrderBy(x => x.Key);

		foreach (var group in withTimes)
		{
			var shown = group
				.Select(x =>
				{
					var key = new EconomicEventKeyDto(x.Release.Country, x.Release.Name);
					var isReleaseShown = isShown(key);
					var label = isReleaseShown ? GetLabel(key) : null;
					var listed = isReleaseShown ? FindListed(key) : null;
					// Listed releases sort by their place in the list, shown unlisted ones just
					// after all of them (importance equal to the list's count), hidden ones last.
					var importance = isReleaseShown
						? listed?.Importance ?? ChartEconomicEventConstants.MajorReleases.Count
						: int.MaxValue;

					return (x.Release, isReleaseShown, label, importance);
				})
				.OrderBy(x => x.importance)
				.ThenBy(x => x.isReleaseShown ? x.Release.Name : string.Empty, StringComparer.Ordinal)
				.ToList();

			// Hidden releases still go into the details when they come from a country with a shown
			// release at that moment, or from the United States, which is always added.
			var sharedCountries = shown
				.Where(x => x.isReleaseShown)
				.Select(x => x.Release.Country)
				.Append("United States")
				.ToHashSet(StringComparer.Ordinal);
			var releasesAtTime = shown.Where(x => x.isReleaseShown || sharedCountries.Contains(x.Release.Country)).ToList();
			// Two releases with the same label, such as two speeches by one speaker, put it in the
			// shared label only once.
			var names = shown.Where(x => x.isReleaseShown).Select(x => x.label!).Distinct().ToList();

			if (names.Count == 0)
			{
				continue; // none of the releases at this moment carries a label the timeline keeps
			}

			result.Add(new ChartEconomicEventDto
			{
				Time = group.Key,
				Label = string.Join(" · ", names),
				IsTimeUncertain = releasesAtTime.Any(x => x.isReleaseShown && EconomicReleaseTimeHelpers.IsUncertain(x.Release)),
				Details = releasesAtTime.Select(x => FormatDetail(x.Release)).ToList()
			});
		}

		return result;
	}

	/// <summary>
	/// A release as one chart line: &quot;name: actual · consensus · previous&quot; (the numbers the release has), or
	/// just the name.
	/// </summary>
	public static string FormatDetail(EconomicReleaseDto release)
	{
		var numbers = new (string Label, string? Value)[]
			{
				("Act.", release.Actual), ("Cons.", release.Consensus), ("Prev.", release.Previous)
			}
			.Where(x => !string.IsNullOrWhiteSpace(x.Value))
			.Select(x => x.Label + " " + x.Value)
			.ToList();

		return numbers.Count == 0 ? release.Name : release.Name + ": " + string.Join(" · ", numbers);
	}

	/// <summary>
	/// The line next to the chart while economic events load: the reason when it fails (&quot;only from &lt;day&gt;&quot;
	/// when part of the range was reached), &quot;loading, back to &lt;day&gt; so far&quot; while loading, the first day
	/// when the range was cut (<paramref name="isCapped"/>), and empty otherwise.
	/// </summary>
	public static string FormatStatus(bool isLoading, DateOnly? reachedDay, string? error, DateOnly from, bool isCapped)
	{
		if (error != null)
		{
			// An error takes priority over loading; with a reached day, the events before it are
			// still shown.
			return reachedDay is { } day
				? " · economic events only from " + EconomicHistoryHelpers.FormatDay(day) + ": " + error
				: " · economic events unavailable: " + error;
		}

		if (isLoading)
		{
			return reachedDay is { } day
				? " · loading economic events, back to " + EconomicHistoryHelpers.FormatDay(day) + " so far"
				: " · loading economic events";
		}

		// Only reached after loading has finished without error.
		return isCapped
			? $" · economic events from {EconomicHistoryHelpers.FormatDay(from)} (366 days at most)"
			: string.Empty;
	}

	/// <summary>The hand-made entry the release is listed under (United States only), and its place in the list.</summary>
	private static (string Short, int Importance)? FindListed(EconomicEventKeyDto key)
	{
		if (!string.Equals(key.Country, "United States", StringComparison.Ordinal))
		{
			return null;
		}

		for (var i = 0; i < ChartEconomicEventConstants.MajorReleases.Count; i++)
		{
			// Matches on the start of the name, ignoring case, so versions of a release with extra
			// wording share one entry; the first match wins, so a more specific name has to come
			// before a shorter one that it starts with.
			if (key.Name.StartsWith(ChartEconomicEventConstants.MajorReleases[i].Name, StringComparison.OrdinalIgnoreCase))
			{
				return (ChartEconomicEventConstants.MajorReleases[i].Short, i);
			}
		}

		return null;
	}

	/// <summary>
	/// The speaker's first word and surname for speeches, which otherwise all share the same title in the feed; a
	/// Fed speaker gets &quot;Fed&quot; in place of the first word.
	/// </summary>
	private static string? GetSpeechLabel(string name)
	{
		if (!name.EndsWith(" Speaks", StringComparison.OrdinalIgnoreCase))
		{
			return null;
		}

		var parts = name[..^" Speaks".Length]
			.Split(' ', StringSplitOptions.RemoveEmptyEntries);
		// A single word before " Speaks" gives no first word and surname, so the name is used as
		// it is.
		if (parts.Length < 2)
		{
			return null;
		}

		// The last part is the surname, so only the words before it are checked for a Fed marker.
		var isFedSpeaker = parts
			.SkipLast(1)
			.Any(x => ChartEconomicEventConstants.FedSpeechMarkers.Contains(x, StringComparer.OrdinalIgnoreCase));

		return (isFedSpeaker ? "Fed" : parts[0]) + " " + parts[^1];
	}
}
