using System.Globalization;
using System.Runtime.InteropServices;
using CYRINO.Contracts.Dtos.Contracts;
using CYRINO.Contracts.Entities;
using CYRINO.Contracts.Enums;

namespace CYRINO.Contracts.Helpers;

/// <summary>Broker-agnostic helpers for contract routing, comparison and formatting.</summary>
public static class ContractHelpers
{
    /// <summary>The contracts offered on first run: well-known US stocks with fixed conIds,
    /// SMART-routed with their listing exchange.</summary>
    public static List<ContractEntity> GetStarterContracts()
    {
        // Capacity 4 plus SetCount makes four default slots that the span writes in place; all
        // four must be filled before returning.
        var starters = new List<ContractEntity>(4);
        CollectionsMarshal.SetCount(starters, 4);
        var span = CollectionsMarshal.AsSpan(starters);
        // S&P 500 first — benchmark first run.
        span[0] = CreateSmartStock(756733, "SPY", "ARCA", "SPY");
        // Nasdaq stocks use the trading class NMS, not the exchange name.
        span[1] = CreateSmartStock(272093, "MSFT", "NASDAQ", "NMS");
        span[2] = CreateSmartStock(4815747, "NVDA", "NASDAQ", "NMS");
        span[3] = CreateSmartStock(76792991, "TSLA", "NASDAQ", "NMS");
        return starters;
    }

    /// <summary>Default chart contract — the first starter contract.</summary>
    public static ContractEntity GetStarterChartContract() =>
        GetStarterContracts()[0];

    /// <summary>A SMART-routed USD stock identified by conId with its listing exchange.</summary>
    public static ContractEntity CreateSmartStock(
        int conId,
        string symbol,
        string primaryExchange,
        string tradingClass) =>
        new()
        {
            ConId = conId,
            Symbol = symbol,
            LocalSymbol = symbol,
            SecurityType = "STK",
            Exchange = "SMART",
            PrimaryExchange = primaryExchange,
            Currency = "USD",
            TradingClass = tradingClass
        };

    /// <summary>The instrument identity inside a broker namespace, or empty when unresolved.</summary>
    public static string GetInstrumentKey(BrokerKind broker, int conId, string? instrumentKey) =>
        broker switch
        {
            BrokerKind.InteractiveBrokers => conId > 0 ? conId.ToString(CultureInfo.InvariantCulture) : string.Empty,
            _ => instrumentKey?.Trim() ?? string.Empty
        };

    /// <summary>Broker-prefixed instrument id used for cache keys and bindings.</summary>
    public static string GetInstrumentId(this BrokerKind broker, int conId, string? instrumentKey)
    {
        // An empty key passes through without a prefix, so unresolved contracts never get an id
        // like "ctrader:".
        var key = GetInstrumentKey(broker, conId, instrumentKey);
        return key.Length == 0 ? key : WithBrokerPrefix(broker, key);
    }

    public static string GetInstrumentId(this ContractDto contract) =>
        GetInstrumentId(contract.Broker, contract.ConId, contract.InstrumentKey);

    public static string GetInstrumentId(this ContractEntity contract) =>
        GetInstrumentId(contract.Broker, contract.ConId, contract.InstrumentKey);

    /// <summary>True when the contract carries a broker-proven instrument key.</summary>
    public static bool IsResolved(this ContractDto contract) =>
        GetInstrumentKey(contract.Broker, contract.ConId, contract.InstrumentKey).Length > 0;

    /// <summary>
    /// Interactive Brokers ids stay bare conIds, e.g. conId 756733 gives "756733", while cTrader
    /// key "EURUSD" gives "ctrader:EURUSD".
    /// </summary>
    public static string WithBrokerPrefix(BrokerKind broker, string key) =>
        broker is BrokerKind.InteractiveBrokers ? key : $"{GetBrokerPrefix(broker)}:{key}";

    /// <summary>
    /// Unknown brokers fall back to the enum's number, so two such brokers still get distinct
    /// prefixes.
    /// </summary>
    public static string GetBrokerPrefix(BrokerKind broker) =>
        broker switch
        {
            BrokerKind.InteractiveBrokers => "ibkr",
            BrokerKind.CTrader => "ctrader",
            _ => ((int)broker).ToString(CultureInfo.InvariantCulture)
        };

    public static string GetSearchCacheKey(ContractDto query) =>
        WithBrokerPrefix(query.Broker, $"search|{query.Symbol}|{query.SecurityType}|{query.Exchange}|{query.Currency}");

    /// <summary>Normalizes a wanted contract into the canonical shape used for cache keys and lookups.</summary>
    public static ContractDto ToFindQuery(ContractDto contract)
    {
        // The normalized type is reused so the stock check sees "stk " and "STK" the same.
        var securityType = Normalize(contract.SecurityType);
        // Stocks always collapse to SMART so one find key covers every listing exchange.
        return new ContractDto
        {
            Broker = contract.Broker,
            Symbol = Normalize(contract.Symbol),
            SecurityType = securityType,
            Exchange = securityType == "STK" ? "SMART" : Normalize(contract.Exchange),
            Currency = Normalize(contract.Currency),
            LocalSymbol = contract.LocalSymbol?.Trim() ?? string.Empty,
            LastTradeDateOrContractMonth = contract.LastTradeDateOrContractMonth?.Trim() ?? string.Empty,
            Strike = contract.Strike > 0 ? contract.Strike : 0,
            Right = Normalize(contract.Right),
            Multiplier = contract.Multiplier?.Trim() ?? string.Empty,
            TradingClass = Normalize(contract.TradingClass)
        };
    }

    /// <summary>Stable id for a caller's request.</summary>
    public static string GetFindCacheKey(ContractDto query) =>
        WithBrokerPrefix(query.Broker, string.Join(
            '|',
            "find",
            query.Symbol,
            query.SecurityType,
            query.Exchange,
            query.Currency,
            query.LocalSymbol,
            query.LastTradeDateOrContractMonth,
            query.Strike.ToString(CultureInfo.InvariantCulture),
            query.Right,
            query.Multiplier,
            query.TradingClass));

    /// <summary>The one detail that qualifies, or null. Several details matching one conId is
    /// that instrument, reported once whatever its listing exchange or class; matching several
    /// separate instruments is ambiguous → null.</summary>
    public static ContractDto? PickMatch(ContractDto wanted, IReadOnlyList<ContractDetailsDto> found)
    {
        // Equality on the contract only: the detail's other fields vary per detail.
        var contracts = found.Select(x => x.Contract).Where(x => x.ConId > 0 && IsMatch(wanted, x)).ToList();
        // Candidates need a positive conId; without one, nothing proves which instrument they are.
        if (contracts.Count == 0) return null;

        // With no type wanted, only the first candidate's type is kept, so a stock and an option
        // of the same symbol don't make it ambiguous.
        if (Normalize(wanted.SecurityType).Length == 0)
        {
            var type = contracts[0].SecurityType;
            contracts = contracts.Where(x => x.SecurityType == type).ToList();
        }

        // Without a wanted currency, USD listings win when present; otherwise every currency
        // stays.
        if (Normalize(wanted.Currency).Length == 0) contracts = Prefer(contracts, x => x.Currency == "USD");

        // SMART is left out because it routes rather than lists, so it can't tell listings apart.
        var exchanges = new[] { Normalize(wanted.Exchange), Normalize(wanted.PrimaryExchange) }
            .Where(x => x.Length > 0 && x != "SMART").ToList();
        if (exchanges.Count > 0) contracts = Prefer(contracts, x => exchanges.Contains(Normalize(x.Exchange)) || exchanges.Contains(Normalize(x.PrimaryExchange)));

        // Ambiguity is decided on conIds after the preferences above, so several rows of one conId
        // still count as one instrument.
        if (contracts.Select(x => x.ConId).Distinct().Count() != 1) return null;
        // The row on the wanted exchange comes first, then the SMART row, then any other row.
        return contracts.FirstOrDefault(x => exchanges.Contains(Normalize(x.Exchange)))
            ?? contracts.FirstOrDefault(x => Normalize(x.Exchange) == "SMART")
            ?? contracts[0];
    }

    /// <summary>
    /// Empty fields in the wanted contract match anything; only given fields constrain.
    /// </summary>
    private static bool IsMatch(ContractDto wanted, ContractDto candidate)
    {
        // The expiry is a prefix, so "202412" matches "20241220".
        var expiry = wanted.LastTradeDateOrContractMonth?.Trim() ?? string.Empty;
        var right = Normalize(wanted.Right);
        double? multiplier = GetMultiplier(wanted);
        // Spaces are dropped so padded local symbols compare equal to compact ones.
        var localSymbol = (wanted.LocalSymbol ?? string.Empty).Replace(" ", string.Empty);
        return MatchesIfGiven(wanted.SecurityType, candidate.SecurityType)
               && MatchesIfGiven(wanted.Currency, candidate.Currency)
               && MatchesIfGiven(wanted.TradingClass, candidate.TradingClass)
               && (expiry.Length == 0 || (candidate.LastTradeDateOrContractMonth ?? string.Empty).StartsWith(expiry, StringComparison.Ordinal))
               && (wanted.Strike <= 0 || Math.Abs(wanted.Strike - candidate.Strike) < 0.000001)
               && (right.Length == 0 || Normalize(candidate.Right).StartsWith(right[0]))
               && (multiplier is null || GetMultiplier(candidate) == multiplier)
               && (localSymbol.Length == 0 || string.Equals(localSymbol, (candidate.LocalSymbol ?? string.Empty).Replace(" ", string.Empty), StringComparison.OrdinalIgnoreCase));
    }

    /// <summary>
    /// A preference never empties the list: when nothing qualifies, the input comes back unchanged.
    /// </summary>
    private static List<ContractDto> Prefer(List<ContractDto> contracts, Func<ContractDto, bool> qualifies)
    {
        var selected = contracts.Where(qualifies).ToList();
        return selected.Count > 0 ? selected : contracts;
    }

    private static string Normalize(string? value) => value?.Trim().ToUpperInvariant() ?? string.Empty;

    public static string GetTradingHoursCacheKey(string instrumentId) =>
        "schedule|" + instrumentId;

    /// <summary>
    /// The "details2" prefix keeps these entries apart from any other "details" key.
    /// </summary>
    public static string GetDetailsCacheKey(string instrumentId) =>
        "details2|" + instrumentId;

    public static string GetSymbolSearchCacheKey(string symbol, BrokerKind broker = BrokerKind.InteractiveBrokers) =>
        WithBrokerPrefix(broker, "symbol|" + symbol.Trim().ToUpperInvariant());

    /// <summary>Short label for a contract: options show expiry, strike and right.</summary>
    public static string GetDisplayName(this ContractDto contract) =>
        contract.SecurityType switch
        {
            "OPT" => $"{contract.Symbol} {contract.LastTradeDateOrContractMonth} {contract.Strike.ToString("0.##", CultureInfo.InvariantCulture)} {contract.Right}",
            "STK" or "IND" => contract.Symbol,
            _ => string.IsNullOrEmpty(contract.LocalSymbol) ? contract.Symbol : contract.LocalSymbol
        };

    /// <summary>The contract's multiplier, or null when none usable is reported.</summary>
    public static double? GetMultiplier(this ContractDto contract) =>
        double.TryParse(contract.Multiplier, NumberStyles.Float, CultureInfo.InvariantCulture, out var value) && value > 0
            ? value
            : null;

    /// <summary>Multiplier applied to reported values: the contract's own multiplier when known,
    /// otherwise 1 — except options and futures, which yield null rather than a guess.</summary>
    public static decimal? GetValueMultiplier(this ContractDto? contract)
    {
        // With no contract, values pass through unscaled.
        if (contract is null) return 1;
        if (GetMultiplier(contract) is { } ownMultiplier) return (decimal)ownMultiplier;
        // For options and futures, null tells callers the scale is unknown rather than 1.
        if (IsOption(contract.SecurityType) || Normalize(contract.SecurityType) == "FUT") return null;
        return 1;
    }

    /// <summary>The listing exchange: the primary exchange when known, else the exchange.</summary>
    public static string GetListingExchange(this ContractDto contract) =>
        string.IsNullOrEmpty(contract.PrimaryExchange) ? contract.Exchange : contract.PrimaryExchange;

    /// <summary>Options and futures options.</summary>
    public static bool IsOption(this string securityType)
    {
        var type = Normalize(securityType);
        return type is "OPT" or "FOP";
    }

    /// <summary>Option chains are requested for stocks and indexes; anything else no-ops.</summary>
    public static bool SupportsOptionChain(this ContractDto contract) =>
        contract.SecurityType is "STK" or "IND";

    /// <summary>
    /// Two nulls count as equal; a null and an unresolved contract's empty id don't.
    /// </summary>
    public static bool HasSameInstrumentId(this ContractDto? a, ContractDto? b) =>
        (a is null ? null : GetInstrumentId(a)) == (b is null ? null : GetInstrumentId(b));

    /// <summary>True when two contracts are the same instrument even if the listing exchange differs.</summary>
    public static bool IsSameContract(ContractDto a, ContractDto b)
    {
        // Without a resolved key on both sides, identity falls back to broker, symbol, type and
        // currency, so unresolved listings of one symbol merge.
        if (!IsResolved(a) || !IsResolved(b))
        {
            return a.Broker == b.Broker
                && string.Equals(a.Symbol, b.Symbol, StringComparison.OrdinalIgnoreCase)
                && a.SecurityType == b.SecurityType
                && a.Currency == b.Currency;
        }

        return GetInstrumentId(a) == GetInstrumentId(b);
    }

    /// <summary>Exact listing — same exchange and instrument id; unresolved contracts also need the same symbol, type and currency.</summary>
    public static bool IsSameListing(this ContractDto a, ContractDto b)
    {
        return a.Broker == b.Broker
            && GetInstrumentId(a) == GetInstrumentId(b)
            && IsSameContract(a, b)
            && string.Equals(a.Exchange, b.Exchange, StringComparison.OrdinalIgnoreCase);
    }

    /// <summary>Prepends a contract to a recents list, removing duplicates of the same instrument.</summary>
    public static List<ContractDto> PushRecent(this IEnumerable<ContractDto> recent, ContractDto contract, int max)
    {
        // The new contract goes first and older copies of it are dropped before trimming to max;
        // max 0 or less gives an empty list.
        return recent
            .Where(x => !IsSameContract(x, contract))
            .Prepend(contract)
            .Take(max)
            .ToList();
    }

    /// <summary>
    /// An empty or blank value given means no constraint.
    /// </summary>
    internal static bool MatchesIfGiven(string? given, string? actual) =>
        Normalize(given).Length == 0 || Normalize(given) == Normalize(actual);
}
