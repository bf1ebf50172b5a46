using System.Globalization;

using CYRINO.Contracts.Dtos.Charts;
using CYRINO.Contracts.Helpers;

using DrabeTia.Mapper.Contracts;

namespace CYRINO.Ibkr.DtoMappings.Contracts;

/// <summary>
/// Parses the broker's trading-hours text, entries split by ';' as "yyyyMMdd:HHmm-HHmm,..." or
/// "yyyyMMdd:CLOSED", into per-date sessions and a typical weekly pattern.
/// </summary>
public static class IbkrTradingHours
{
	public static TradingScheduleDto? Parse(string? hours, string? timeZoneId)
	{
		TimeZoneInfo? zone;
		// Returns null when the text is blank or the zone id can't be resolved, so callers never
		// get a schedule without a zone.
		if (string.IsNullOrWhiteSpace(hours) || (zone = TradingHoursHelpers.FindZone(timeZoneId)) == null)
		{
			return null;
		}
		Dictionary<DateOnly, List<TradingSessionDto>> source = new Dictionary<DateOnly, List<TradingSessionDto>>();
		foreach (string item in hours.Split(';', StringSplitOptions.TrimEntries | StringSplitOptions.RemoveEmptyEntries))
		{
			int num = item.IndexOf(':');
			if (num >= 0 && TryParseDate(item.Substring(0, num), out var date))
			{
				// The date gets an entry before the CLOSED check, so closed days stay in Days with
				// an empty list.
				if (!source.TryGetValue(date, out var value))
				{
					source[date] = value = new List<TradingSessionDto>();
				}
				string text = item.Substring(num + 1);
				if (text.Equals("CLOSED", StringComparison.OrdinalIgnoreCase))
				{
					continue;
				}
				string[] array = text.Split(',', StringSplitOptions.TrimEntries);
				foreach (string text2 in array)
				{
					int num2 = text2.IndexOf('-');
					// A bound may carry its own date ("20240102:0930"); otherwise it takes the
					// entry's date. Malformed ranges are skipped silently.
					if (num2 >= 0 && TryParsePoint(text2.Substring(0, num2), date, out var result) && TryParsePoint(text2.Substring(num2 + 1), date, out var result2))
					{
						// An end at or before the start is taken as the next day, e.g. 1700-0300
						// becomes an 11-hour session and 0930-0930 a full 24 hours.
						if (result2 <= result)
						{
							result2 = result2.AddDays(1.0);
						}
						value.Add(new TradingSessionDto
						{
							Start = TimeOnly.FromDateTime(result),
							Length = result2 - result
						});
					}
				}
			}
		}
		// Only dates with at least one session vote on the weekly pattern; if none remain there is
		// no schedule.
		List<KeyValuePair<DateOnly, List<TradingSessionDto>>> list = source.Where((KeyValuePair<DateOnly, List<TradingSessionDto>> x) => x.Value.Count > 0).ToList();
		if (list.Count == 0)
		{
			return null;
		}
		// The most frequent session pattern wins; ties go to the pattern whose latest date is
		// newest.
		List<TradingSessionDto> value2 = list.GroupBy((KeyValuePair<DateOnly, List<TradingSessionDto>> x) => GetPatternKey(x.Value)).OrderByDescending((IGrouping<string, KeyValuePair<DateOnly, List<TradingSessionDto>>> x) => x.Count()).ThenByDescending((IGrouping<string, KeyValuePair<DateOnly, List<TradingSessionDto>>> x) => x.Max((KeyValuePair<DateOnly, List<TradingSessionDto>> y) => y.Key)).First().First()
			.Value;
		Dictionary<DayOfWeek, IReadOnlyList<TradingSessionDto>> dictionary = new Dictionary<DayOfWeek, IReadOnlyList<TradingSessionDto>>();
		foreach (DayOfWeek day in Enum.GetValues<DayOfWeek>())
		{
			// Weekdays always get the pattern; Saturday and Sunday only when some trading date in
			// the input falls on them.
			if ((day != DayOfWeek.Sunday && day != DayOfWeek.Saturday) || list.Any((KeyValuePair<DateOnly, List<TradingSessionDto>> x) => x.Key.DayOfWeek == day))
			{
				dictionary[day] = value2;
			}
		}
		return new TradingScheduleDto
		{
			Zone = zone,
			Days = source.ToDictionary((KeyValuePair<DateOnly, List<TradingSessionDto>> x) => x.Key, (KeyValuePair<DateOnly, List<TradingSessionDto>> x) => (IReadOnlyList<TradingSessionDto>)x.Value),
			Week = dictionary
		};
	}

	/// <summary>
	/// Key such as "0930+390" per session, joined by commas, so equal days group together.
	/// </summary>
	private static string GetPatternKey(IEnumerable<TradingSessionDto> sessions)
	{
		return string.Join(",", sessions.Select((TradingSessionDto x) => $"{x.Start:HHmm}+{x.Length.TotalMinutes}"));
	}

	private static bool TryParseDate(string text, out DateOnly date)
	{
		return DateOnly.TryParseExact(text.Trim(), "yyyyMMdd", CultureInfo.InvariantCulture, DateTimeStyles.None, out date);
	}

	private static bool TryParsePoint(string text, DateOnly entryDate, out DateTime point)
	{
		point = default(DateTime);
		int num = text.IndexOf(':');
		DateOnly result = entryDate;
		if (num >= 0 && !TryParseDate(text.Substring(0, num), out result))
		{
			return false;
		}
		string text2 = (num >= 0 ? text.Substring(num + 1) : text).Trim();
		// "2400" is not valid for HHmm, so it is mapped to midnight of the next day.
		if (text2 == "2400")
		{
			point = result.AddDays(1).ToDateTime(TimeOnly.MinValue);
			return true;
		}
		if (!TimeOnly.TryParseExact(text2, "HHmm", CultureInfo.InvariantCulture, DateTimeStyles.None, out var result2))
		{
			return false;
		}
		point = result.ToDateTime(result2);
		return true;
	}
}
