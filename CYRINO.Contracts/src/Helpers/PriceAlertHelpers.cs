/*
 * Supports price alerts. It picks a crossing direction from where a level sits against the current
 * price, tests whether a price has crossed, chooses the price to watch from a quote, enforces caps
 * on untriggered alerts and watched instruments, and builds display text.
 */
using CYRINO.Contracts.Dtos.PriceAlerts;
using CYRINO.Contracts.Entities;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using DrabeTia.Validation.Contracts;
using CYRINO.Contracts.Dtos.MarketData;
using CYRINO.Contracts.Enums;
using CYRINO.Contracts.Enums.ValidationCodes;

namespace CYRINO.Contracts.Helpers;

public static class PriceAlertHelpers
{
    public static PriceAlertCondition GetCondition(this double level, double currentPrice)
    {
        // A level equal to the current price gives CrossingDown, which IsCrossed then reports as
        // already crossed, since the test uses <=.
        return level > currentPrice
            ? PriceAlertCondition.CrossingUp
            : PriceAlertCondition.CrossingDown;
    }

    public static bool IsCrossed(this PriceAlertCondition condition, double level, double price)
    {
        // Both tests include the level itself; any other condition never counts as crossed.
        return condition switch
        {
            PriceAlertCondition.CrossingUp => price >= level,
            PriceAlertCondition.CrossingDown => price <= level,
            _ => false
        };
    }

    public static double? GetPrice(this QuoteDto quote, string securityType)
    {
        // A "CASH" security uses the bid/ask midpoint and needs both sides positive, so bid 1.0850
        // and ask 1.0852 give 1.0851. Other types use Last only when it is positive, and otherwise
        // return null.
        if (securityType == "CASH")
        {
            if (quote is not {Bid: > 0.0, Ask: > 0.0})
                return null;

            return (quote.Bid.Value + quote.Ask.Value) / 2.0;
        }

        return quote.Last is > 0.0 ? quote.Last : null;
    }

    public static HashSet<string> GetWatchedInstrumentIds(IEnumerable<PriceAlertEntity> alerts)
    {
        var result = new HashSet<string>();

        // Only untriggered alerts count, and the set merges several alerts on one instrument.
        foreach (var instrumentId in alerts
            .Where(x => !x.TriggeredAt.HasValue)
            .Select(x => ContractHelpers.GetInstrumentId(x.Contract)))
        {
            result.Add(instrumentId);
        }

        return result;
    }

    /// <summary>
    /// Returns a validation message when a new alert would cross the caps, otherwise null.
    /// </summary>
    public static string GetLimitError(IReadOnlyCollection<PriceAlertEntity> alerts, string instrumentId)
    {
        // The cap of 200 untriggered alerts is checked first. After that, the cap of 20 distinct
        // instruments applies only to an instrument not yet watched, so more alerts on a watched
        // instrument still pass at 20.
        if (alerts.Count(x => !x.TriggeredAt.HasValue) >= 200)
            return PriceAlertValidationCodes.PAVC_005.GetValidationMessage(200);

        var watched = GetWatchedInstrumentIds(alerts);

        if (!watched.Contains(instrumentId) && watched.Count >= 20)
            return PriceAlertValidationCodes.PAVC_006.GetValidationMessage(20);

        return null;
    }

    public static string FormatPrice(double price)
    {
        // Uses the current culture, always shows two decimals and at most six.
        return price.ToString("#,0.00####", CultureInfo.CurrentCulture);
    }

    public static string GetDescription(PriceAlertCondition condition, double level)
    {
        var verb = condition == PriceAlertCondition.CrossingUp ? "crossed above" : "crossed below";

        return $"{verb} {FormatPrice(level)}";
    }

    public static string GetTriggeredText(PriceAlertDto alert)
    {
        var text = ContractHelpers.GetDisplayName(alert.Contract) + " " + GetDescription(alert.Condition, alert.Price);

        if (alert.TriggerPrice is not null)
            text += $" (last {FormatPrice(alert.TriggerPrice.Value)})";

        // The note is appended trimmed, after an em dash, only when it has visible text.
        if (!string.IsNullOrWhiteSpace(alert.Note))
            text += " — " + alert.Note.Trim();

        return text;
    }
}
