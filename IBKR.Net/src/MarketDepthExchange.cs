namespace IBKR.Net;

/// <summary>
/// An exchange that serves market depth, as reported by <c>reqMktDepthExchanges</c>.
/// </summary>
/// <param name="Exchange">The market-depth exchange name.</param>
/// <param name="SecurityType">The security type served.</param>
/// <param name="ListingExchange">The listing exchange.</param>
/// <param name="ServiceDataType">The service data type (e.g. Deep2).</param>
/// <param name="AggregatedGroup">The aggregated-book group, when the exchange aggregates.</param>
public sealed record MarketDepthExchange(
    string Exchange,
    string SecurityType,
    string ListingExchange,
    string ServiceDataType,
    int? AggregatedGroup);
