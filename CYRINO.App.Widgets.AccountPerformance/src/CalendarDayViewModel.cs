/*
 * Turns one calendar-day DTO into ready-to-bind strings and flags for a month calendar cell. Days
 * outside the month get no P&L text and are never marked up or down, but their tooltip still shows
 * the date, any P&L and any cash movements. The currency argument is used only in the tooltip's
 * cash movement lines.
 */
using System.Globalization;
using CYRINO.Contracts.Dtos.AccountPerformance;
using CYRINO.Contracts.Enums;

namespace CYRINO.App.Widgets.AccountPerformance;

public class CalendarDayViewModel
{
    public CalendarDayViewModel(CalendarDayDto day, string currency = "")
    {
        DayText = day.Date.Day.ToString(CultureInfo.CurrentCulture);
        // A null P&L or a day outside the month leaves the cell text empty rather than showing
        // zero.
        PnlText = day.IsInMonth && day.Pnl is { } pnl ? Compact(pnl) : string.Empty;
        ToolTipText = BuildToolTip(day, currency);
        IsInMonth = day.IsInMonth;
        IsToday = day.IsToday;
        IsUp = day.IsInMonth && day.Pnl > 0;
        IsDown = day.IsInMonth && day.Pnl < 0;
        // Distinct keeps one badge per kind even when a day has several movements of the same
        // kind.
        CashMovementKinds = day.CashMovements.Select(x => x.Kind).Distinct().ToList();
    }

    public string DayText { get; }
    public string PnlText { get; }
    public string ToolTipText { get; }
    public bool IsInMonth { get; }
    public bool IsToday { get; }
    public bool IsUp { get; }
    public bool IsDown { get; }
    public IReadOnlyList<CashMovementKind> CashMovementKinds { get; }
    public bool HasCashMovements => CashMovementKinds.Count > 0;

    private static string BuildToolTip(CalendarDayDto day, string currency)
    {
        var date = day.Date.ToString("ddd dd MMM yyyy", CultureInfo.CurrentCulture);
        // A missing P&L makes the tooltip's first line the date alone, with no colon.
        var pnl = day.Pnl is { } value
            ? date + ": " + value.ToString("+#,0.00;-#,0.00;0.00", CultureInfo.CurrentCulture)
            : date;

        if (day.CashMovements.Count == 0)
            return pnl;

        var lines = new List<string> { pnl };
        lines.AddRange(day.CashMovements.Select(x => CashMovementText.Full(x, currency)));
        return string.Join(Environment.NewLine, lines);
    }

    /// <summary>
    /// Below 100,000 the value is a signed whole number, e.g. 1234.4 gives "+1,234". At or above it
    /// the value is shown in thousands with one decimal, e.g. 123456.7 gives "+123.5K".
    /// </summary>
    private static string Compact(double pnl)
    {
        return Math.Abs(pnl) >= 100_000
            ? (pnl / 1000).ToString("+#,0.#K;-#,0.#K;0", CultureInfo.CurrentCulture)
            : pnl.ToString("+#,0;-#,0;0", CultureInfo.CurrentCulture);
    }
}
