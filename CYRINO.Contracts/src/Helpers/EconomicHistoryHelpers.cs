using System.Globalization;
using CYRINO.Contracts.Dtos.Calendar;
using CYRINO.Contracts.Enums;

namespace CYRINO.Contracts.Helpers;

/// <summary>
/// Pure decisions behind the economic history backfill, kept free of I/O so they can be tested directly: the
/// calendar days to walk, which of them are settled, the cache key, and what happens when the clocks change.
/// </summary>
public static class EconomicHistoryHelpers
{
    /// <summary>
    /// Every day to fetch, newest first: today back for the window. Today is fetched too, so the releases
    /// already out are seen.
    /// </summary>
    public static IReadOnlyList<DateOnly> GetDays(this DateOnly today, int lookbackDays)
    {
        var days = new List<DateOnly>();

        // Inclusive of today: a lookback of 3 gives four days, newest first; a negative lookback
        // gives today alone.
        days.AddRange(Enumerable.Range(0, Math.Max(0, lookbackDays) + 1).Select(x => today.AddDays(-x)));

        return days;
    }

    /// <summary>
    /// A day is settled once it is two or more days behind today, so a settled day is safe to cache
    /// indefinitely. Yesterday stays live.
    /// </summary>
    public static bool IsSettled(this DateOnly day, DateOnly today) => day <= today.AddDays(-2);

    public static string GetCacheKey(this DateOnly day)
    {
        // Invariant culture keeps the key the same whatever the machine's locale.
        return $"economic|{day.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture)}";
    }

    /// <summary>
    /// The calendar cache days no longer reachable: the days just before the three-year lookback.
    /// </summary>
    public static IReadOnlyList<DateOnly> GetPruneDays(this DateOnly today)
    {
        // 1095 days matches the three-year cap in ShouldLookFurther.
        var oldestKept = today.AddDays(-1095);
        var days = new List<DateOnly>();

        // Sixty-two days just before the oldest kept day, oldest-kept minus 1 back to minus 62.
        days.AddRange(Enumerable.Range(1, 62).Select(x => oldestKept.AddDays(-x)));

        return days;
    }

    /// <summary>
    /// Keeps only economic rows; the country comes from the type name and the indicator name from
    /// the company field.
    /// </summary>
    public static List<EconomicReleaseDto> ToReleases(this IEnumerable<CalendarEventDto> events, DateTimeOffset? fetchedAt = null)
    {
        return events
            .Where(x => x.Kind == CalendarEventKind.Economic)
            .Select(x => new EconomicReleaseDto
            {
                Date = x.Date,
                TimeText = x.TimeText,
                Country = x.TypeName,
                Name = x.Company,
                Actual = x.Actual,
                Consensus = x.Consensus,
                Previous = x.Previous,
                FetchedAt = fetchedAt,
            })
            .ToList();
    }

    /// <summary>
    /// A fetch is worth redoing when it was made near a US clock change but now is not: the snapshot carried
    /// the stale cell time, and the redo resolves it under the new zone offset.
    /// </summary>
    public static bool NeedsRefetch(this DateTimeOffset fetchedAt, DateTimeOffset now)
    {
        // Redone only once the change is behind both moments, so a redo inside the window cannot
        // carry a stale offset again.
        return EconomicReleaseTimeHelpers.IsNearClockChange(fetchedAt) && !EconomicReleaseTimeHelpers.IsNearClockChange(now);
    }

    /// <summary>
    /// Stamps a fetch time on releases that do not carry their own, so a later request can tell when the
    /// clocks have changed since.
    /// </summary>
    public static List<EconomicReleaseDto> WithFetchedAt(this List<EconomicReleaseDto> releases, DateTimeOffset fetchedAt)
    {
        foreach (var release in releases)
        {
            // A fetch time already present is kept, so a re-stamp cannot hide when the data was
            // really taken.
            release.FetchedAt ??= fetchedAt;
        }

        return releases;
    }

    /// <summary>Whether a snapshot record is the same scheduled event — country plus indicator name.</summary>
    public static bool IsSameEvent(this EconomicReleaseDto release, string country, string name)
    {
        return string.Equals(release.Country, country, StringComparison.Ordinal)
            && string.Equals(release.Name, name, StringComparison.Ordinal);
    }

    /// <summary>
    /// Whether to look further back: some timed releases were found, but fewer than ten, and the window
    /// has not yet reached three years.
    /// </summary>
    public static bool ShouldLookFurther(int timedReleases, int lookbackDays)
    {
        // Zero timed releases stops the search, as does reaching 1095 days.
        return timedReleases > 0
            && timedReleases < 10
            && lookbackDays < 1095;
    }

    /// <summary>A missing figure reads as a dash in the grid.</summary>
    public static string FormatFigure(string? text)
    {
        return string.IsNullOrWhiteSpace(text) ? "—" : text;
    }

    public static string FormatProgress(EconomicHistoryProgressDto progress, int releaseCount)
    {
        // The reached day is shown in the display format, not the cache key format.
        var reached = FormatDay(progress.ReachedDay);

        if (progress.Error != null)
        {
            return $"Stopped at {reached} ({releaseCount} {Plural(releaseCount)} so far): {progress.Error}";
        }

        if (!progress.IsComplete)
        {
            return $"Loading back to {reached} · {progress.DaysDone} of {progress.DaysTotal} days"
                   + (progress.IsExtended ? " · further back for 10 releases" : string.Empty);
        }

        return $"{releaseCount} {Plural(releaseCount)} · {FormatDay(progress.LastDay)} – {FormatDay(progress.FirstDay)}";
    }

    public static string FormatDay(DateOnly day)
    {
        return day.ToString("ddd d MMM yyyy", CultureInfo.InvariantCulture);
    }

    private static string Plural(int count) => count == 1 ? "release" : "releases";
}
