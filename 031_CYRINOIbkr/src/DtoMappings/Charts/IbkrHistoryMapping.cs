using System.Globalization;

using CYRINO.Contracts.Dtos.Charts;
using CYRINO.Contracts.Enums;

namespace CYRINO.Ibkr.DtoMappings.Charts;

public static class IbkrHistoryMapping
{
	/// <summary>
	/// Builds the broker duration string, e.g. 3 Days gives "3 D"; invariant culture keeps the
	/// number free of local separators.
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

	/// <summary>
	/// Bar-size text must match the broker's exact wording; unlisted timeframes throw rather than
	/// sending an invalid request.
	/// </summary>
	public static string GetBarSize(ChartTimeframe timeframe)
	{
		return timeframe switch
		{
			ChartTimeframe.Second5 => "5 secs", 
			ChartTimeframe.Second15 => "15 secs", 
			ChartTimeframe.Second30 => "30 secs", 
			ChartTimeframe.Minute1 => "1 min", 
			ChartTimeframe.Minute2 => "2 mins", 
			ChartTimeframe.Minute3 => "3 mins", 
			ChartTimeframe.Minute5 => "5 mins", 
			ChartTimeframe.Minute10 => "10 mins", 
			ChartTimeframe.Minute15 => "15 mins", 
			ChartTimeframe.Minute30 => "30 mins", 
			ChartTimeframe.Hour1 => "1 hour", 
			ChartTimeframe.Hour2 => "2 hours", 
			ChartTimeframe.Hour4 => "4 hours", 
			ChartTimeframe.Day1 => "1 day", 
			ChartTimeframe.Week1 => "1 week", 
			ChartTimeframe.Month1 => "1 month", 
			_ => throw new ArgumentOutOfRangeException("timeframe", timeframe, null), 
		};
	}

	/// <summary>
	/// Chooses the broker's data type for bars from the requested source.
	/// </summary>
	public static string GetWhatToShow(BarSource source, string securityType)
	{
		switch (source)
		{
		case BarSource.Last:
			return "TRADES";
		case BarSource.Midpoint:
			return "MIDPOINT";
		// Any other source picks by security type: CASH has no trade prints, so it uses MIDPOINT.
		default:
			if (!(securityType == "CASH"))
			{
				return "TRADES";
			}
			return "MIDPOINT";
		}
	}
}
