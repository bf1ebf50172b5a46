using CYRINO.Contracts.Enums;

namespace CYRINO.Contracts.Helpers;

/// <summary>
/// What a broker can do.
/// </summary>
public static class BrokerCapabilityHelpers
{
    /// <summary>
    /// True when <paramref name="capabilities"/> covers every flag in <paramref name="required"/>.
    /// </summary>
    /// <param name="capabilities">What the broker offers.</param>
    /// <param name="required">What the caller needs.</param>
    public static bool Supports(this BrokerCapabilities capabilities, BrokerCapabilities required)
    {
        // An empty required set is always supported, since masking with None yields None.
        return (capabilities & required) == required;
    }

    /// <summary>
    /// Flags in <paramref name="required"/> that <paramref name="capabilities"/> lacks.
    /// </summary>
    /// <param name="capabilities">What the broker offers.</param>
    /// <param name="required">What the caller needs.</param>
    public static BrokerCapabilities GetMissing(BrokerCapabilities capabilities, BrokerCapabilities required)
    {
        // Flags the broker offers beyond what is required never show up here; only the shortfall
        // does.
        return required & ~capabilities;
    }

    /// <summary>
    /// Line for a feature the account's broker cannot supply, each missing capability
    /// named from its own entry. Null when nothing is missing.
    /// </summary>
    /// <param name="broker">The broker in question.</param>
    /// <param name="capabilities">What it offers.</param>
    /// <param name="required">What the caller needs.</param>
    public static string GetUnavailableText(BrokerKind broker, BrokerCapabilities capabilities, BrokerCapabilities required)
    {
        var missing = GetMissing(capabilities, required);

        if (missing == BrokerCapabilities.None)
        {
            return null;
        }

        // Each single flag is tested on its own, so a combined enum member would also be listed if
        // all its bits are missing.
        var names = Enum.GetValues<BrokerCapabilities>()
            .Where(x => x != BrokerCapabilities.None && missing.HasFlag(x))
            .Select(GetName)
            .ToList();

        // With names "options", "news of its own" and "trade tape" this reads "it has no options,
        // news of its own or trade tape".
        return $"Not available with {GetBrokerName(broker)}: it has no {JoinNames(names)}.";
    }

    /// <summary>
    /// The broker's display name.
    /// </summary>
    /// <param name="broker">The broker.</param>
    public static string GetBrokerName(this BrokerKind broker)
    {
        // The onboarding entry wins; the switch only covers brokers it does not list.
        return OnboardingHelpers.FindBroker(broker)?.Name ?? broker switch
        {
            BrokerKind.InteractiveBrokers => "Interactive Brokers",
            BrokerKind.CTrader => "cTrader",
            _ => broker.ToString()
        };
    }

    /// <summary>
    /// The feature's name as it reads in a message.
    /// </summary>
    /// <param name="capability">The capability.</param>
    public static string GetName(BrokerCapabilities capability)
    {
        return capability switch
        {
            BrokerCapabilities.Options => "options",
            BrokerCapabilities.News => "news of its own",
            BrokerCapabilities.Wsh => "Wall Street Horizon events",
            BrokerCapabilities.TradeTape => "trade tape",
            BrokerCapabilities.SmartDepth => "SMART depth",
            BrokerCapabilities.Snapshots => "quote snapshots",
            BrokerCapabilities.RealtimeBars5s => "5-second bars",
            BrokerCapabilities.TickByTick => "tick-by-tick data",
            BrokerCapabilities.CashQuantity => "orders sized in cash",
            BrokerCapabilities.StopLossTakeProfit => "stop-loss and take-profit",
            BrokerCapabilities.HedgedPositions => "hedged positions",
            BrokerCapabilities.OutsideRth => "trading outside regular hours",
            BrokerCapabilities.HistoryImport => "history import",
            BrokerCapabilities.StopOrders => "stop orders",
            BrokerCapabilities.MarketDepth => "market depth",
            BrokerCapabilities.ModifyOrders => "order changes",
            BrokerCapabilities.UsEquities => "US stocks",
            BrokerCapabilities.RegularTradingHours => "regular trading hours",
            BrokerCapabilities.Lots => "lot sizes",
            BrokerCapabilities.DayOrders => "day orders",
            BrokerCapabilities.GoodTillDate => "good-till-date orders",
            BrokerCapabilities.FillOrKill => "fill-or-kill orders",
            BrokerCapabilities.LiveBars => "live bars",
            BrokerCapabilities.FieldSearch => "searches by security type",
            BrokerCapabilities.AccountHistory => "account history",
            _ => capability.ToString()
        };
    }

    private static string JoinNames(IReadOnlyList<string> names)
    {
        // Only the last pair is joined with "or", with no comma before it; an empty list gives an
        // empty string.
        return names.Count > 1
            ? string.Join(", ", names.Take(names.Count - 1)) + " or " + names[^1]
            : names.FirstOrDefault() ?? string.Empty;
    }
}
