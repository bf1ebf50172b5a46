/*
 * Presents whichever broker client the selector marks as active as one IBrokerClient, so callers
 * can keep a single object while the broker behind it changes. Each property and method reads the
 * selector's Active client when it is invoked, casts it to the narrower interface that declares
 * the member (session, instrument, quote, depth, history, account or trading), and forwards the
 * arguments unchanged. The client's own task, stream or value is returned as is. The selector
 * reference is the only state here, so results, errors and cancellation are those of the client
 * that was active at call time.
 */
using CYRINO.Contracts.Dtos.Account;
using CYRINO.Contracts.Dtos.Brokers;
using CYRINO.Contracts.Dtos.Charts;
using CYRINO.Contracts.Dtos.Contracts;
using CYRINO.Contracts.Dtos.Executions;
using CYRINO.Contracts.Dtos.MarketData;
using CYRINO.Contracts.Dtos.MarketDepth;
using CYRINO.Contracts.Dtos.Orders;
using CYRINO.Contracts.Dtos.Positions;
using CYRINO.Contracts.Enums;
using CYRINO.Contracts.Interfaces.IApiClients;
using CYRINO.Contracts.Requests.Connection;

namespace CYRINO.Domain.Brokers;

public class ActiveBrokerClient : IBrokerClient
{
    /// <summary>
    /// Shared with the code that calls Select on the selector, so switching brokers there changes
    /// the target of every later call made through this object.
    /// </summary>
    private IBrokerClientSelector _selector;
    public ActiveBrokerClient(IBrokerClientSelector selector)
    {
        _selector = selector;
    }

    /// <summary>
    /// Read afresh on each access rather than cached, which is what lets a broker switch take
    /// effect without rebuilding this wrapper.
    /// </summary>
    private IBrokerClient Active => _selector.Active;

    /// <summary>
    /// Broker, Capabilities, Limits, IsConnected and Accounts describe the client active at the
    /// moment of reading, so two reads with a Select between them can report different brokers.
    /// </summary>
    public BrokerKind Broker 
        => ((IBrokerSession)Active).Broker;

    public BrokerCapabilities Capabilities 
        => ((IBrokerSession)Active).Capabilities;

    public BrokerLimitsDto Limits 
        => ((IBrokerSession)Active).Limits;

    public bool IsConnected
        => ((IBrokerSession)Active).IsConnected;

    public IReadOnlyList<string> Accounts 
        => ((IBrokerSession)Active).Accounts;

    /// <summary>
    /// Comes from the quote side of the active client, so the key can change after a broker switch.
    /// </summary>
    public string QuoteFeedKey 
        => ((IQuoteClient)Active).QuoteFeedKey;

    /// <summary>
    /// Connects only the client active right now; selecting another broker later does not connect
    /// that one.
    /// </summary>
    public Task ConnectAsync(BrokerConnectRequest request, CancellationToken cancellationToken = default) 
        => ((IBrokerSession)Active).ConnectAsync(request, cancellationToken);

    /// <summary>
    /// Disconnects whichever client is active when called, which is the newly selected one if the
    /// selection changed after ConnectAsync.
    /// </summary>
    public Task DisconnectAsync() 
        => ((IBrokerSession)Active).DisconnectAsync();

    public Task<DateTimeOffset> GetServerTimeAsync(CancellationToken cancellationToken = default) 
        => ((IBrokerSession)Active).GetServerTimeAsync(cancellationToken);

    public Task<IReadOnlyList<ContractDetailsDto>> SearchContractsAsync(ContractDto query, CancellationToken cancellationToken = default)
        => ((IInstrumentClient)Active).SearchContractsAsync(query, cancellationToken);

    public Task<IReadOnlyList<ContractDetailsDto>> SearchInstrumentsAsync(InstrumentSearchDto query, CancellationToken cancellationToken = default)
        => ((IInstrumentClient)Active).SearchInstrumentsAsync(query, cancellationToken);

    /// <summary>
    /// The client is picked when this method is called, not when enumeration starts, so a stream
    /// obtained before a broker switch keeps reading from the earlier client until it ends or its
    /// token is cancelled.
    /// </summary>
    public IAsyncEnumerable<MarketDataTickDto> SubscribeMarketDataAsync(ContractDto contract
        , CancellationToken cancellationToken = default, QuoteExtras extras = QuoteExtras.None)
        => ((IQuoteClient)Active).SubscribeMarketDataAsync(contract, cancellationToken, extras);

    public Task<IReadOnlyList<MarketDataTickDto>> GetMarketDataSnapshotAsync(ContractDto contract
        , CancellationToken cancellationToken = default)
        => ((IQuoteClient)Active).GetMarketDataSnapshotAsync(contract, cancellationToken);

    /// <summary>
    /// No range check on rows is made here; rows and isSmartDepth reach the active depth client
    /// exactly as given.
    /// </summary>
    public IAsyncEnumerable<MarketDepthUpdateDto> SubscribeMarketDepthAsync(
        ContractDto contract, int rows, bool isSmartDepth, CancellationToken cancellationToken = default)
        => ((IDepthClient)Active).SubscribeMarketDepthAsync(contract, rows, isSmartDepth, cancellationToken);

    /// <summary>
    /// A null end is forwarded as null, leaving its meaning to the active history client.
    /// </summary>
    public Task<IReadOnlyList<BarDto>> GetBarsAsync(
        ContractDto contract, ChartTimeframe timeframe, HistoryDurationDto duration,
        BarSource source, bool useRegularTradingHours, DateTimeOffset? end = null,
        CancellationToken cancellationToken = default)
        => ((IHistoryClient)Active).GetBarsAsync(contract, timeframe, duration, source, useRegularTradingHours, end, cancellationToken);

    public IAsyncEnumerable<BarDto> SubscribeRealtimeBarsAsync(
        ContractDto contract, BarSource source, bool useRegularTradingHours,
        CancellationToken cancellationToken = default)
        => ((IHistoryClient)Active).SubscribeRealtimeBarsAsync(contract, source, useRegularTradingHours, cancellationToken);

    public IAsyncEnumerable<BarDto> SubscribeLiveBarsAsync(
        ContractDto contract, ChartTimeframe timeframe,
        CancellationToken cancellationToken = default)
        => ((IHistoryClient)Active).SubscribeLiveBarsAsync(contract, timeframe, cancellationToken);

    public IAsyncEnumerable<TickByTickDto> SubscribeTickByTickAsync(
        ContractDto contract, TickByTickType tickType, CancellationToken cancellationToken = default)
        => ((IHistoryClient)Active).SubscribeTickByTickAsync(contract, tickType, cancellationToken);

    public Task<IReadOnlyList<TickByTickDto>> GetHistoricalTicksAsync(ContractDto contract
        , HistoricalTickType tickType, int count, DateTimeOffset before
        , bool useRegularTradingHours, CancellationToken cancellationToken = default)
        => ((IHistoryClient)Active).GetHistoricalTicksAsync(contract, tickType, count, before, useRegularTradingHours, cancellationToken);

    /// <summary>
    /// Like the other subscriptions, this stream is bound to the client that was active when the
    /// method was called.
    /// </summary>
    public IAsyncEnumerable<IReadOnlyList<AccountValueDto>> SubscribeAccountSummaryAsync(CancellationToken cancellationToken = default)
        => ((IAccountClient)Active).SubscribeAccountSummaryAsync(cancellationToken);

    public Task<AccountHistoryDto> GetAccountHistoryAsync(DateTimeOffset from, DateTimeOffset to
        , CancellationToken cancellationToken = default)
    => ((IAccountClient)Active).GetAccountHistoryAsync(from, to, cancellationToken);

    /// <summary>
    /// Past executions go through the trading interface, not the account one, even though the
    /// date-range parameters match GetAccountHistoryAsync.
    /// </summary>
    public Task<IReadOnlyList<ExecutionDto>> GetPastExecutionsAsync(
        DateTimeOffset from, DateTimeOffset to, CancellationToken cancellationToken = default)
        => ((ITradingClient)Active).GetPastExecutionsAsync(from, to, cancellationToken);

    public IAsyncEnumerable<AccountPnlDto> SubscribeAccountPnlAsync(
        string account, CancellationToken cancellationToken = default)
        => ((IAccountClient)Active).SubscribeAccountPnlAsync(account, cancellationToken);

    public Task<IReadOnlyList<PositionDto>> GetPositionsAsync(CancellationToken cancellationToken = default)
        => ((ITradingClient)Active).GetPositionsAsync(cancellationToken);

    public IAsyncEnumerable<PositionDto> SubscribePositionsAsync(CancellationToken cancellationToken = default)
        => ((ITradingClient)Active).SubscribePositionsAsync(cancellationToken);

    public IAsyncEnumerable<PositionPnlDto> SubscribePositionPnlAsync(
        PositionDto position, CancellationToken cancellationToken = default)
        => ((ITradingClient)Active).SubscribePositionPnlAsync(position, cancellationToken);

    public Task<IReadOnlyList<OpenOrderDto>> GetOpenOrdersAsync(CancellationToken cancellationToken = default)
        => ((ITradingClient)Active).GetOpenOrdersAsync(cancellationToken);

    public Task<IReadOnlyList<ExecutionDto>> GetExecutionsAsync(CancellationToken cancellationToken = default)
        => ((ITradingClient)Active).GetExecutionsAsync(cancellationToken);

    /// <summary>
    /// Placing, modifying and cancelling orders all target the broker active at call time; DTOs or
    /// ids obtained earlier from another broker are passed through unchanged.
    /// </summary>
    public Task<PlacedOrderDto> PlaceOrderAsync(
        ContractDto contract, OrderDto order, CancellationToken cancellationToken = default)
        => ((ITradingClient)Active).PlaceOrderAsync(contract, order, cancellationToken);

    public Task ModifyOrderAsync(OpenOrderDto order, OrderChangeDto change,
        CancellationToken cancellationToken = default) 
        => ((ITradingClient)Active).ModifyOrderAsync(order, change, cancellationToken);

    /// <summary>
    /// The answer comes from the active client's implementation.
    /// </summary>
    public bool IsOwnOrder(OpenOrderDto order) 
        => ((ITradingClient)Active).IsOwnOrder(order);

    /// <summary>
    /// A null quantity is forwarded as null; the active client decides what it means.
    /// </summary>
    public Task<PlacedOrderDto> ClosePositionAsync(PositionDto position, decimal? quantity = null,
        CancellationToken cancellationToken = default) 
        => ((ITradingClient)Active).ClosePositionAsync(position, quantity, cancellationToken);

    public Task ModifyPositionProtectionAsync(PositionDto position, decimal? stopLoss, decimal? takeProfit,
        CancellationToken cancellationToken = default) 
        => ((ITradingClient)Active).ModifyPositionProtectionAsync(position, stopLoss, takeProfit, cancellationToken);

    /// <summary>
    /// Only a numeric id is passed, so the call relies on the id being known to the currently
    /// active broker.
    /// </summary>
    public Task CancelOrderAsync(long orderId, CancellationToken cancellationToken = default) 
        => ((ITradingClient)Active).CancelOrderAsync(orderId, cancellationToken);
}
