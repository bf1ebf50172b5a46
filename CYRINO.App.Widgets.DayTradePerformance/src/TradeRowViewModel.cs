/*
 * Turns one round-trip trade into preformatted strings for a table row. It converts open and close
 * times into the given zone and shows a dash for a missing time, a missing hold, or an option's
 * side.
 */
using System;
using System.Globalization;
using CYRINO.App.Helpers;
using CYRINO.Contracts.Dtos.Performance;
using CYRINO.Contracts.Helpers;

namespace CYRINO.App.Widgets.DayTradePerformance;

public class TradeRowViewModel
{
	public TradeRowViewModel(RoundTripDto trade, TimeZoneInfo zone)
	{
		Symbol = trade.Symbol;
		Account = trade.Account;
		Side = trade.SecurityType.IsOption() ? "—" :
			trade.Side == CYRINO.Contracts.Enums.TradeSide.Long ? "Long" : "Short";
		Quantity = FormatHelpers.Quantity(trade.Quantity);
		Entry = FormatHelpers.Price(trade.EntryPrice);
		Exit = FormatHelpers.Price(trade.ExitPrice);
		Opened = FormatTime(trade.OpenTime, zone);
		Closed = FormatTime(trade.CloseTime, zone);
		Hold = FormatHold(trade.HoldTime);
		Commission = FormatHelpers.Money(trade.Commission);
		NetPnl = FormatHelpers.SignedMoney(trade.NetPnl);
		// Both flags stay false for a break-even trade whose NetPnl is exactly zero.
		IsWin = trade.NetPnl > 0;
		IsLoss = trade.NetPnl < 0;
	}

	public string Symbol { get; }
	public string Account { get; }
	public string Side { get; }
	public string Quantity { get; }
	public string Entry { get; }
	public string Exit { get; }
	public string Opened { get; }
	public string Closed { get; }
	public string Hold { get; }
	public string Commission { get; }
	public string NetPnl { get; }
	public bool IsWin { get; }
	public bool IsLoss { get; }

	private static string FormatTime(DateTimeOffset? time, TimeZoneInfo zone) =>
		time == null ? "—" :
			DisplayTimeHelpers.ToZone(time.Value, zone)
				.ToString("HH:mm:ss", CultureInfo.CurrentCulture);

	public static string FormatHold(TimeSpan? hold)
	{
		if (hold == null)
			return "—";
		var span = hold.Value;
		// Shows the two largest units. For example, 1d 3h 20m → "1d 3h", 75m 5s → "1h 15m", 90s →
		// "1m 30s" and 45s → "45s"; a negative span shows "0s".
		return span.TotalDays >= 1 ? $"{(int)span.TotalDays}d {span.Hours}h" :
			span.TotalHours >= 1 ? $"{(int)span.TotalHours}h {span.Minutes:00}m" :
				span.TotalMinutes >= 1 ? $"{(int)span.TotalMinutes}m {span.Seconds:00}s" :
					$"{Math.Max(0, (int)span.TotalSeconds)}s";
	}
}
