using IBKR.Net.Protocol;

namespace IBKR.Net;

public sealed partial class IbkrClient
{
    /// <summary>
    /// Live tick-by-tick data of <paramref name="contract"/>, optionally preceded by
    /// <paramref name="historicalTicks"/> past ticks. Cancellation sends cancelTickByTickData
    /// for the subscription.
    /// </summary>
    public IAsyncEnumerable<TickByTick> SubscribeTickByTickAsync(
        Contract contract,
        TickByTickType tickType,
        int historicalTicks = 0,
        bool ignoreSize = false,
        CancellationToken cancellationToken = default) =>
        StreamManyAsync<TickByTick>(
            id => new RequestBuilder("97").Add(id)
                .AddContract(contract)
                .Add(tickType.ToString())
                .Add(historicalTicks)
                .Add(ignoreSize),
            id => new RequestBuilder("98").Add(id),
            fields => fields[0] switch
            {
                "99" => [Decoders.TickByTick(fields)],
                "98" => Decoders.HistoricalTicksLast(fields, tickType),
                "97" => Decoders.HistoricalTicksBidAsk(fields),
                "96" => Decoders.HistoricalTicksMidPoint(fields),
                _ => null,
            },
            cancellationToken);
}
