using System;
using System.Collections.Generic;
using System.Linq;
using System.Globalization;
using CYRINO.Contracts.Constants;
using CYRINO.Contracts.Dtos.Calendar;
using CYRINO.Contracts.Dtos.Charts;
using CYRINO.Contracts.Enums;

namespace CYRINO.Contracts.Helpers;

/// <summary>
/// Maps earnings reports onto daily bars to measure the price reaction around each report.
/// </summary>
public static class EarningsHistoryHelpers
{
	public static string ToYahooSymbol(string symbol)
		=> symbol.Trim().ToUpperInvariant().Replace('.', '-').Replace('/', '-').Replace(' ', '-');

	public static CalendarEventTime GetSession(TimeOnly newYorkTime)
		=> newYorkTime < EarningsHistoryConstants.SessionOpen
			? CalendarEventTime.BeforeOpen
			: newYorkTime < EarningsHistoryConstants.SessionClose ? CalendarEventTime.DuringMarket : CalendarEventTime.AfterClose;

	public static IReadOnlyList<EarningsHistoryRowDto> BuildRows(IReadOnlyList<EarningsReportDto> reports, IReadOnlyList<BarDto> bars)
	{
		// One session per calendar day, keeping the last bar of the day and dropping bars with no
		// positive close, sorted by day.
		var sessions = bars.Where(x => x.Close > 0).GroupBy(CalendarStatsHelpers.GetBarDay).Select(x => (Day: x.Key, Bar: x.Last())).OrderBy(x => x.Day).ToList();
		var days = sessions.Select(x => x.Day).ToList();
		var trailingEps = GetTrailingEps(reports);
		var rows = new List<EarningsHistoryRowDto>();
		rows.AddRange(reports.Select(report =>
		{
			var row = new EarningsHistoryRowDto { Report = report, TrailingEps = trailingEps.TryGetValue(report, out var trailing) ? trailing : null };
			var preReportIndex = GetPreReportIndex(days, report);
			if (preReportIndex < 0) return row;
			var preReportClose = sessions[preReportIndex].Bar.Close;
			row.PreReportClose = preReportClose;
			if (preReportIndex >= 1) row.PriorDayChangePercent = CalendarStatsHelpers.GetChangePercent(sessions[preReportIndex - 1].Bar.Close, preReportClose);
			if (row.TrailingEps is { } eps && eps > 0) row.PriceEarnings = preReportClose / (double)eps;
			var reactionIndex = preReportIndex + 1;
			// A reaction session more than 7 days after the report date is treated as unrelated,
			// leaving the row without reaction fields.
			if (reactionIndex >= sessions.Count || sessions[reactionIndex].Day.DayNumber - report.Date.DayNumber > 7) return row;
			var reaction = sessions[reactionIndex].Bar;
			row.ReactionDate = sessions[reactionIndex].Day;
			if (reaction.Open > 0) row.GapPercent = CalendarStatsHelpers.GetChangePercent(preReportClose, reaction.Open);
			row.ReactionChangePercent = CalendarStatsHelpers.GetChangePercent(preReportClose, reaction.Close);
			// Five sessions after the reaction day, e.g. reaction at index 10 reads the close at
			// index 15.
			var weekIndex = reactionIndex + 5;
			if (weekIndex < sessions.Count) row.WeekChangePercent = CalendarStatsHelpers.GetChangePercent(preReportClose, sessions[weekIndex].Bar.Close);
			return row;
		}));
		return rows;
	}

	/// <summary>
	/// After-close reports may use the report day itself as the pre-report session; other sessions
	/// need a strictly earlier day. Returns -1 when no such day lies within 7 days.
	/// </summary>
	public static int GetPreReportIndex(IReadOnlyList<DateOnly> days, EarningsReportDto report)
	{
		var isAfterClose = report.Time == CalendarEventTime.AfterClose;
		var index = -1;
		for (var i = 0; i < days.Count && (isAfterClose ? days[i] <= report.Date : days[i] < report.Date); i++) index = i;
		return index >= 0 && report.Date.DayNumber - days[index].DayNumber <= 7 ? index : -1;
	}

	public static IReadOnlyDictionary<EarningsReportDto, decimal> GetTrailingEps(IReadOnlyList<EarningsReportDto> reports)
	{
		var ordered = reports.OrderBy(x => x.Date).ToList();
		// Reference equality keeps two reports with equal values as separate keys.
		var result = new Dictionary<EarningsReportDto, decimal>(ReferenceEqualityComparer.Instance);
		const int quarters = 4;
		for (var i = quarters - 1; i < ordered.Count; i++)
		{
			var window = ordered.GetRange(i - quarters + 1, quarters);
			// Skips windows with any missing EPS, or whose four reports span more than 320 days,
			// so a gap in reporting does not produce a false trailing sum.
			if (window.Any(x => x.EpsActual is null) || window[^1].Date.DayNumber - window[0].Date.DayNumber > 320) continue;
			result[ordered[i]] = window.Sum(x => x.EpsActual ?? 0m);
		}
		return result;
	}

	/// <summary>
	/// Rows without a reaction or week change are excluded from the matching averages; a zero move
	/// counts toward Count but neither UpCount nor DownCount.
	/// </summary>
	public static EarningsMoveSummaryDto GetSummary(IEnumerable<EarningsHistoryRowDto> rows)
	{
		var list = rows.ToList();
		var move = list.Select(x => x.ReactionChangePercent).OfType<double>().ToList();
		var week = list.Select(x => x.WeekChangePercent).OfType<double>().ToList();
		return new EarningsMoveSummaryDto
		{
			Count = move.Count,
			UpCount = move.Count(x => CalendarStatsHelpers.GetSign(x) > 0),
			DownCount = move.Count(x => CalendarStatsHelpers.GetSign(x) < 0),
			AverageAbsoluteMovePercent = move.Count > 0 ? move.Average(Math.Abs) : null,
			AverageMovePercent = move.Count > 0 ? move.Average() : null,
			AverageWeekChangePercent = week.Count > 0 ? week.Average() : null,
		};
	}

	public static string FormatSession(this CalendarEventTime time) => time switch
	{
		CalendarEventTime.BeforeOpen => "BMO",
		CalendarEventTime.DuringMarket => "Intraday",
		CalendarEventTime.AfterClose => "AMC",
		_ => string.Empty,
	};

	public static string FormatPriceEarnings(double? ratio) => ratio is { } value ? value.ToString("0.0", CultureInfo.InvariantCulture) : "—";

	public static string FormatPrice(double? price) => price is { } value ? value.ToString("0.00", CultureInfo.InvariantCulture) : "—";
}
