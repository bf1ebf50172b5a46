using CYRINO.Contracts.Dtos.Brokers;

namespace CYRINO.Ibkr;

/// <summary>Broker constants the client can answer without talking to IB.</summary>
public static class IbkrBroker
{
    /// <summary>IB's default allowances for one login: 100 quote lines, 3 depth and tick-by-tick streams, 50 messages a second.</summary>
    public static BrokerLimitsDto Limits { get; } = new()
    {
        MaxQuoteLines = 100,
        MaxTickByTick = 3,
        MaxConcurrentSnapshots = 50,
        MaxDepthSubscriptions = 3,
        MaxMessagesPerSecond = 50,
    };
}
