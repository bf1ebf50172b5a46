/*
 * Static helpers that turn chart request DTOs and enums into the text arguments of a history
 * request: a duration such as "30 D", a bar size such as "5 mins", and the kind of data to show.
 * An unknown duration unit or timeframe throws ArgumentOutOfRangeException instead of falling back
 * to a default.
 */
using System.Globalization;

using CYRINO.Contracts.Dtos.Charts;
using CYRINO.Contracts.Enums;

namespace CYRINO.Ibkr.DtoMappings.Charts;

public static class IbkrHistoryMapping
{
	/// <summary>
	/// Joins the value and the unit letter with one space under invariant culture, so a value of 3
	/// in Weeks gives "3 W" whatever the current culture is.
	/// </summary>
	public static string GetDuration(HistoryDurationDto duration)
	{
		return string.Create(CultureInfo.InvariantCulture, $"{duration.Value} {GetDurationUnit(duration.Unit)}");
	}

	private static char GetDurationUnit(HistoryDurationUnit unit)
	{
		return unit switch
		{
			HistoryDurationUnit.Seconds => 'S', 
			HistoryDurationUnit.Days => 'D', 
			HistoryDurationUnit.Weeks => 'W', 
			HistoryDurationUnit.Months => 'M', 
			HistoryDurationUnit.Years => 'Y', 
			_ => throw new ArgumentOutOfRangeException("unit", unit, null), 
		};
	}

	public static string GetBarSize(ChartTimeframe timeframe)
	{
		return timeframe switch
		{
			ChartTimeframe.FiveSeconds => "5 secs", 
			ChartTimeframe.FifteenSeconds => "15 secs", 
			ChartTimeframe.ThirtySeconds => "30 secs", 
			ChartTimeframe.OneMinute => "1 min", 
			ChartTimeframe.TwoMinutes => "2 mins", 
			ChartTimeframe.ThreeMinutes => "3 mins", 
			ChartTimeframe.FiveMinutes => "5 mins", 
			ChartTimeframe.TenMinutes => "10 mins", 
			ChartTimeframe.FifteenMinutes => "15 mins", 
			ChartTimeframe.ThirtyMinutes => "30 mins", 
			ChartTimeframe.OneHour => "1 hour", 
			ChartTimeframe.TwoHours => "2 hours", 
			ChartTimeframe.FourHours => "4 hours", 
			ChartTimeframe.OneDay => "1 day", 
			ChartTimeframe.OneWeek => "1 week", 
			ChartTimeframe.OneMonth => "1 month", 
			_ => throw new ArgumentOutOfRangeException("timeframe", timeframe, null), 
		};
	}

	public static string GetWhatToShow(BarSource source, string securityType)
	{
		switch (source)
		{
		case BarSource.Trades:
			return "TRADES";
		case BarSource.Midpoint:
			return "MIDPOINT";
		// Any other source decides by security type: "CASH" gets MIDPOINT, and every other type,
		// null included, gets TRADES.
		default:
			if (!(securityType == "CASH"))
			{
				return "TRADES";
			}
			return "MIDPOINT";
		}
	}
}
