using System;
using System.Collections.Generic;
using System.Linq;
using CYRINO.Contracts.Dtos.Contracts;
using CYRINO.Contracts.Dtos.Charts;
using CYRINO.Contracts.Enums;
using CYRINO.Contracts.Requests.Charts;

namespace CYRINO.Contracts.Helpers;

public static class DailyVolatilityHelpers
{
	/// <summary>
	/// Requests 45 calendar days of regular-hours daily bars ending at the start of today, enough
	/// to cover the trading days FromBars keeps.
	/// </summary>
	public static GetBarsBetweenRequest GetRequest(ContractDto contract, DateOnly today, TimeZoneInfo zone)
		=> new()
		{
			Contract = contract,
			Timeframe = ChartTimeframe.OneDay,
			UseRegularTradingHours = true,
			From = CalendarHelpers.GetDayStart(today.AddDays(-45), zone),
			To = CalendarHelpers.GetDayStart(today, zone),
		};

	public static double? FromBars(IEnumerable<BarDto> bars, DateOnly today, int days)
	{
		// Bars from today or later are excluded so a still-forming session does not affect the
		// result.
		var closes = bars.Where(x => x.Close > 0 && CalendarStatsHelpers.GetBarDay(x) < today)
			.OrderBy(x => x.Time)
			.Select(x => x.Close)
			.ToList();
		// Keeps the last days + 1 closes, giving days returns.
		return FromCloses(closes.Skip(Math.Max(0, closes.Count - (days + 1))).ToList());
	}

	public static double? FromCloses(IReadOnlyList<double> closes)
	{
		// At least three closes are needed so the sample deviation has two returns and a nonzero
		// divisor.
		if (closes.Count < 3 || closes.Any(x => x <= 0 || !double.IsFinite(x))) return null;
		var returns = new double[closes.Count - 1];
		for (var i = 1; i < closes.Count; i++) returns[i - 1] = closes[i] / closes[i - 1] - 1;
		var mean = returns.Average();
		var deviation = Math.Sqrt(returns.Sum(x => (x - mean) * (x - mean)) / (returns.Length - 1));
		return deviation > 0 && double.IsFinite(deviation) ? deviation : null;
	}
}
