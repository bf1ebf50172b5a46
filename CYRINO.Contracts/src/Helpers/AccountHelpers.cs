/*
 * Turns flat tagged account value rows into a typed summary and derives a margin-level percentage
 * from it. BuildSummary keeps one row per tag for the chosen account and parses each tag with
 * ParseValue, so missing or unparseable tags become null rather than failing.
 */
using System;
using System.Globalization;
using CYRINO.Contracts.Dtos.Account;
using System.Collections.Generic;
using System.Linq;

namespace CYRINO.Contracts.Helpers;

public static class AccountHelpers
{
    /// <summary>
    /// NumberStyles.Any with the invariant culture parses "1,234.50" as 1234.50 on any machine
    /// locale; null or unparseable text yields null.
    /// </summary>
    public static decimal? ParseValue(string value)
    {
        if (!decimal.TryParse(value,
                              NumberStyles.Any,
                              CultureInfo.InvariantCulture,
                              out var parsed))
        {
            return null;
        }

        return parsed;
    }

    /// <summary>
    /// Net liquidation as a percentage of initial margin, rounded to two places; e.g. 15000 / 10000
    /// * 100 gives 150.00.
    /// </summary>
    public static decimal? GetMarginLevel(this AccountSummaryDto summary)
    {
        // Zero or negative margin returns null, so the division never sees zero.
        if (summary == null
            || summary.NetLiquidation == null
            || summary.InitMarginReq == null
            || summary.InitMarginReq <= 0)
        {
            return null;
        }

        return Math.Round(
            summary.NetLiquidation.Value / summary.InitMarginReq.Value * 100m,
            2
        );
    }

    public static AccountSummaryDto BuildSummary(string account,
                                                 IEnumerable<AccountValueDto> values,
                                                 DateTimeOffset updatedAt)
    {
        // Only the first row per tag is kept; later duplicates are ignored.
        var rows = values.Where(x => x.Account == account)
                         .GroupBy(x => x.Tag)
                         .ToDictionary(x => x.Key, x => x.First());

        return new AccountSummaryDto
        {
            Account = account,
            Currency = rows.TryGetValue("NetLiquidation", out var row)
                       ? row.Currency
                       : string.Empty,
            NetLiquidation = GetValue("NetLiquidation"),
            TotalCashValue = GetValue("TotalCashValue"),
            BuyingPower = GetValue("BuyingPower"),
            AvailableFunds = GetValue("AvailableFunds"),
            ExcessLiquidity = GetValue("ExcessLiquidity"),
            InitMarginReq = GetValue("InitMarginReq"),
            MaintMarginReq = GetValue("MaintMarginReq"),
            GrossPositionValue = GetValue("GrossPositionValue"),
            UpdatedAt = updatedAt
        };

        // An absent tag yields null, the same as an unparseable value.
        decimal? GetValue(string tag)
        {
            if (!rows.TryGetValue(tag, out var item))
            {
                return null;
            }

            return ParseValue(item.Value);
        }
    }
}
