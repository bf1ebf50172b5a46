/*
 * Finds the fill markers under a pointer position and turns their fills into tooltip text.
 * HitFillMarkers tests each marker's box, widened by a slop margin, and returns the hit fills in
 * time order. FormatTip takes such a list and writes a count header when there are several fills.
 * It then writes up to eight fill blocks through AppendFill and ends with a "+N more" line when
 * there are more than eight. GetContractText supplies AppendFill's contract line and can also be
 * called on its own.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using CYRINO.Contracts.Dtos.Charts;
using CYRINO.Contracts.Dtos.Executions;

namespace CYRINO.Contracts.Helpers;

public static class ChartFillTipHelpers
{
    public static List<ExecutionDto> HitFillMarkers(
        IReadOnlyList<ChartFillMarkerDto> markers,
        double x,
        double y,
        double slop)
    {
        var hit = new List<ExecutionDto>();

        foreach (var marker in markers)
        {
            // Horizontal test against the marker's centre: with X=100, HalfWidth=4 and slop=2, any
            // x from 94 to 106 passes.
            if (Math.Abs(x - marker.X) > marker.HalfWidth + slop)
                continue;

            // TipY and BaseY can come in either order, so Min and Max give the vertical span
            // before slop widens it on both ends.
            var top = Math.Min(marker.TipY, marker.BaseY) - slop;
            var bottom = Math.Max(marker.TipY, marker.BaseY) + slop;

            if (!(y >= top && y <= bottom))
                continue;

            hit.Add(marker.Fill);
        }

        // Fills without a Time sort first as MinValue, and ExecId with ordinal comparison breaks
        // ties so the order is the same on every call.
        return hit
            .OrderBy(f => f.Time ?? DateTimeOffset.MinValue)
            .ThenBy(f => f.ExecId, StringComparer.Ordinal)
            .ToList();
    }

    public static string? FormatTip(
        IReadOnlyList<ExecutionDto> fills,
        TimeZoneInfo zone,
        int priceDecimals,
        Func<string, string> mask,
        CultureInfo culture)
    {
        if (fills.Count == 0)
            return null;

        var text = new StringBuilder();

        // The header and the blank line before each fill appear only when there are several fills,
        // so a single fill shows just its own block.
        if (fills.Count > 1)
            text.Append(fills.Count.ToString(culture)).Append(" fills").AppendLine();

        foreach (var fill in fills.Take(8))
        {
            if (fills.Count > 1)
                text.AppendLine();

            AppendFill(text, fill, zone, priceDecimals, mask, culture);
        }

        // With 11 fills, eight blocks are written and then "+3 more".
        if (fills.Count > 8)
            text.AppendLine().Append('+').Append((fills.Count - 8).ToString(culture)).Append(" more");

        // TrimEnd drops the newline left by the last AppendLine.
        return text.ToString().TrimEnd();
    }

    public static string? GetContractText(ExecutionDto fill)
    {
        // A non-blank SecurityType on the fill wins over the contract's, and both are compared
        // trimmed and in upper case.
        var type = (string.IsNullOrWhiteSpace(fill.SecurityType) ? fill.Contract.SecurityType : fill.SecurityType)
            .Trim()
            .ToUpperInvariant();

        // Stocks, indices and fills with no type get no contract line, because null makes
        // AppendFill skip it.
        if (type is "" or "STK" or "IND")
            return null;

        // A non-zero ConId marks a known contract, so the shared display name is used before any
        // raw symbol text.
        if (fill.Contract.ConId != 0)
            return ContractHelpers.GetDisplayName(fill.Contract);

        if (!string.IsNullOrWhiteSpace(fill.LocalSymbol))
            return fill.LocalSymbol.Trim();

        // Last fallback, for example Symbol "ES" with type "FUT" gives "ES FUT".
        return (fill.Symbol + " " + type).Trim();
    }

    private static void AppendFill(
        StringBuilder text,
        ExecutionDto fill,
        TimeZoneInfo zone,
        int priceDecimals,
        Func<string, string> mask,
        CultureInfo culture)
    {
        // The sign of the direction picks the word, and a zero direction shows the raw Side text.
        var action = TradeMatchingHelpers.GetDirection(fill) switch
        {
            > 0 => "Buy",
            < 0 => "Sell",
            _ => fill.Side
        };

        // The action word already carries the direction, so the share count is shown unsigned with
        // up to four decimals before the mask is applied.
        var shares = mask(Math.Abs(fill.Shares).ToString("#,0.####", culture));

        text.Append(action)
            .Append(' ')
            .Append(shares)
            .Append(" @ ")
            .Append(fill.Price.ToString(GetPriceFormat(priceDecimals), culture))
            .AppendLine();

        if (fill.Time is { } time)
            text.AppendLine(DisplayTimeHelpers.ToZone(time, zone).ToString("dd MMM yyyy HH:mm:ss", culture));

        if (GetContractText(fill) is { } contract)
            text.AppendLine(contract);

        var commission = IbValueHelpers.Clean(fill.Commission);
        // A cleaned commission of zero is still shown, whereas a zero realized P&L below is left
        // out.
        if (commission != null)
        {
            text.Append("Commission ")
                .Append(mask(commission.Value.ToString("#,0.00##", culture)))
                .Append(string.IsNullOrWhiteSpace(fill.CommissionCurrency) ? string.Empty : " " + fill.CommissionCurrency)
                .AppendLine();
        }

        var realized = IbValueHelpers.Clean(fill.RealizedPnl);
        if (realized is { } pnl and not 0)
        {
            // The format gives an explicit sign, for example 12.5 becomes "+12.50" and -3 becomes
            // "-3.00".
            text.Append("Realized P&L ")
                .Append(mask(pnl.ToString("+#,0.00;-#,0.00;0.00", culture)))
                .AppendLine();
        }

        // Order id, exchange and masked account share one line, joined by a middle dot, and only
        // the present items are written.
        var meta = new List<string>();
        if (fill.OrderId > 0)
            meta.Add("Order " + fill.OrderId.ToString(culture));
        if (!string.IsNullOrWhiteSpace(fill.Exchange))
            meta.Add(fill.Exchange);
        if (!string.IsNullOrWhiteSpace(fill.Account))
            meta.Add(mask(fill.Account));

        if (meta.Count > 0)
            text.AppendLine(string.Join(" · ", meta));
    }

    private static string GetPriceFormat(int decimals)
    {
        // With decimals=2 the format is "#,0.00##", which always shows 2 and at most 4 decimals;
        // with 0 or less it is "#,0.##".
        return decimals > 0 ? "#,0." + new string('0', decimals) + "##" : "#,0.##";
    }
}
