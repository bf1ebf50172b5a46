/*
 * Parses a semicolon-separated trading-hours string of "yyyyMMdd:HHmm-HHmm,..." entries into a
 * TradingScheduleDto holding the zone, the sessions for each date and a weekly template. Each
 * dated entry gets a session list, which stays empty for CLOSED days, and every parsed range
 * becomes a start time plus a length. The most common session pattern among trading days is then
 * assigned to Monday through Friday and to any weekend day that trades. Blank input, an unknown
 * zone or no sessions at all give null.
 */
using System.Globalization;

using CYRINO.Contracts.Dtos.Charts;
using CYRINO.Contracts.Helpers;

using DrabeTia.Mapper.Contracts;

namespace CYRINO.Ibkr.DtoMappings.Contracts;

public static class IbkrTradingHours
{
	public static TradingScheduleDto? Parse(string? hours, string? timeZoneId)
	{
		TimeZoneInfo? zone;
		// Empty input or an unresolved time zone returns null before any parsing is done.
		if (string.IsNullOrWhiteSpace(hours) || (zone = TradingHoursHelpers.FindZone(timeZoneId)) == null)
		{
			return null;
		}
		Dictionary<DateOnly, List<TradingSessionDto>> days = new Dictionary<DateOnly, List<TradingSessionDto>>();
		foreach (string item in hours.Split(';', StringSplitOptions.TrimEntries | StringSplitOptions.RemoveEmptyEntries))
		{
			int colon = item.IndexOf(':');
			// Entries without a colon or with an unparsable date are skipped, and a date seen
			// twice reuses its existing list.
			if (colon >= 0 && TryParseDate(item.Substring(0, colon), out var date))
			{
				// The list is created before the CLOSED check, so closed dates still appear in
				// Days with an empty list.
				if (!days.TryGetValue(date, out var sessions))
				{
					days[date] = sessions = new List<TradingSessionDto>();
				}
				string times = item.Substring(colon + 1);
				if (times.Equals("CLOSED", StringComparison.OrdinalIgnoreCase))
				{
					continue;
				}
				string[] ranges = times.Split(',', StringSplitOptions.TrimEntries);
				foreach (string range in ranges)
				{
					int dash = range.IndexOf('-');
					if (dash >= 0 && TryParsePoint(range.Substring(0, dash), date, out var start) && TryParsePoint(range.Substring(dash + 1), date, out var end))
					{
						// An end at or before the start means the session runs past midnight:
						// 2200-0100 becomes a 22:00 start lasting 3 hours.
						if (end <= start)
						{
							end = end.AddDays(1.0);
						}
						sessions.Add(new TradingSessionDto
						{
							Start = TimeOnly.FromDateTime(start),
							Length = end - start
						});
					}
				}
			}
		}
		List<KeyValuePair<DateOnly, List<TradingSessionDto>>> tradingDays = days.Where((KeyValuePair<DateOnly, List<TradingSessionDto>> x) => x.Value.Count > 0).ToList();
		if (tradingDays.Count == 0)
		{
			return null;
		}
		// Groups trading days by identical session lists, takes the largest group, breaks ties by
		// its latest date, and uses the first listed day's sessions as the pattern.
		List<TradingSessionDto> pattern = tradingDays.GroupBy((KeyValuePair<DateOnly, List<TradingSessionDto>> x) => GetPatternKey(x.Value)).OrderByDescending((IGrouping<string, KeyValuePair<DateOnly, List<TradingSessionDto>>> x) => x.Count()).ThenByDescending((IGrouping<string, KeyValuePair<DateOnly, List<TradingSessionDto>>> x) => x.Max((KeyValuePair<DateOnly, List<TradingSessionDto>> y) => y.Key)).First().First()
			.Value;
		Dictionary<DayOfWeek, IReadOnlyList<TradingSessionDto>> week = new Dictionary<DayOfWeek, IReadOnlyList<TradingSessionDto>>();
		foreach (DayOfWeek day in Enum.GetValues<DayOfWeek>())
		{
			if ((day != DayOfWeek.Sunday && day != DayOfWeek.Saturday) || tradingDays.Any((KeyValuePair<DateOnly, List<TradingSessionDto>> x) => x.Key.DayOfWeek == day))
			{
				week[day] = pattern;
			}
		}
		return new TradingScheduleDto
		{
			Zone = zone,
			Days = days.ToDictionary((KeyValuePair<DateOnly, List<TradingSessionDto>> x) => x.Key, (KeyValuePair<DateOnly, List<TradingSessionDto>> x) => (IReadOnlyList<TradingSessionDto>)x.Value),
			Week = week
		};
	}

	private static string GetPatternKey(IEnumerable<TradingSessionDto> sessions)
	{
		// Builds a key such as "0930+390" for each session, so two days match only when they have
		// the same starts and lengths in the same order.
		return string.Join(",", sessions.Select((TradingSessionDto x) => $"{x.Start:HHmm}+{x.Length.TotalMinutes}"));
	}

	private static bool TryParseDate(string text, out DateOnly date)
	{
		return DateOnly.TryParseExact(text.Trim(), "yyyyMMdd", CultureInfo.InvariantCulture, DateTimeStyles.None, out date);
	}

	private static bool TryParsePoint(string text, DateOnly entryDate, out DateTime point)
	{
		point = default(DateTime);
		int colon = text.IndexOf(':');
		DateOnly date = entryDate;
		if (colon >= 0 && !TryParseDate(text.Substring(0, colon), out date))
		{
			return false;
		}
		string clock = (colon >= 0 ? text.Substring(colon + 1) : text).Trim();
		// TimeOnly cannot hold 2400, so it is read as midnight at the start of the next day.
		if (clock == "2400")
		{
			point = date.AddDays(1).ToDateTime(TimeOnly.MinValue);
			return true;
		}
		if (!TimeOnly.TryParseExact(clock, "HHmm", CultureInfo.InvariantCulture, DateTimeStyles.None, out var time))
		{
			return false;
		}
		point = date.ToDateTime(time);
		return true;
	}
}
