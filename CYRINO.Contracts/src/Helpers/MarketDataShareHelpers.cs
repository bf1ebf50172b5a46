/*
 * Builds string keys under which identical market-data subscriptions are shared, and copies stream
 * records with their deduplicated owners and subscriber count. Quote keys and tick-by-tick keys
 * both start with the listing key and differ in the suffix after it.
 */
using CYRINO.Contracts.Dtos.Contracts;
using CYRINO.Contracts.Dtos.MarketData;
using CYRINO.Contracts.Enums;

namespace CYRINO.Contracts.Helpers;

public static class MarketDataShareHelpers
{
    /// <summary>
    /// Extras are written as their integer value, so each flag combination yields its own key.
    /// </summary>
    public static string GetShareKey(ContractDto contract, QuoteExtras extras, string feedKey) =>
        $"{GetListingKey(contract)}#{(int)extras}#{feedKey}";

    public static string GetTickByTickShareKey(ContractDto contract, TickByTickType tickType)
    {
        // The "tbt:" marker keeps these keys apart from quote keys, whose second segment is a bare
        // number.
        return $"{GetListingKey(contract)}#tbt:{(int)tickType}";
    }

    // Resolved contracts are keyed by instrument and exchange; unresolved ones by their fields
    // under the broker's prefix.
    public static string GetListingKey(ContractDto contract) => ContractHelpers.IsResolved(contract)
        ? ContractHelpers.GetInstrumentId(contract) + "@" + Normalize(contract.Exchange)
        : ContractHelpers.WithBrokerPrefix(contract.Broker, GetFieldsKey(contract));

    private static string GetFieldsKey(ContractDto contract)
    {
        var separator = "|";
        // Field order is part of the key; changing it stops new keys from matching ones built
        // earlier. Null and blank fields both become empty text.
        return string.Join(separator, [
            Normalize(contract.Symbol),
            Normalize(contract.SecurityType),
            Normalize(contract.Exchange),
            Normalize(contract.PrimaryExchange),
            Normalize(contract.Currency),
            Normalize(contract.LastTradeDateOrContractMonth),
            contract.Strike.ToString("R", System.Globalization.CultureInfo.InvariantCulture),
            Normalize(contract.Right),
            Normalize(contract.Multiplier),
            Normalize(contract.LocalSymbol),
            Normalize(contract.TradingClass)
        ]);
    }

    /// <summary>
    /// Drops null and empty names and removes case-sensitive duplicates, keeping the first-seen
    /// order.
    /// </summary>
    public static IReadOnlyList<string> GetOwners(IEnumerable<string> owners)
    {
        var list = new List<string>();
        list.AddRange(owners.Where(x => !string.IsNullOrEmpty(x)).Distinct(StringComparer.Ordinal));
        return list.AsReadOnly();
    }

    public static MarketDataStreamDto WithSubscribers(this MarketDataStreamDto stream, IEnumerable<string> subscriberOwners)
    {
        // Subscribers counts every entry, while Owners is deduplicated; e.g. ["a", "a", ""] gives
        // Owners ["a"], Owner "a" and Subscribers 3.
        var subscribers = subscriberOwners.ToList();
        var owners = GetOwners(subscribers);
        return new()
        {
            Id = stream.Id,
            Kind = stream.Kind,
            Contract = stream.Contract,
            Extras = stream.Extras,
            Owner = string.Join(", ", owners),
            Owners = owners,
            Subscribers = subscribers.Count,
            OpenedAt = stream.OpenedAt
        };
    }

    private static string Normalize(string? value) => (value ?? string.Empty).Trim().ToUpperInvariant();
}
