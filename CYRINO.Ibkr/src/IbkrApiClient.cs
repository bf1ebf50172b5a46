/*
 * Adapts the IBKR.Net client to the app's broker interface. It turns app DTOs into IB contracts
 * and orders, and turns IB replies back into DTOs. ConnectAsync opens the main connection, records
 * the endpoint and builds the account summary and PnL feeds; DisconnectAsync tears all of them
 * down again. One-shot requests wait on the shared message throttle, log, call the main client and
 * map the reply, and historical requests first pass the pacing gate as well. Subscriptions go
 * through StreamAsync, which checks the connection and the throttle only once iteration begins.
 * Placing, modifying and cancelling orders opens a second connection on demand, under a derived
 * client id and guarded by a semaphore.
 */
using System.Globalization;
using System.Runtime.CompilerServices;
using IBKR.Net;
using CYRINO.Contracts.Constants;
using CYRINO.Contracts.Dtos.Account;
using CYRINO.Contracts.Dtos.Brokers;
using CYRINO.Contracts.Dtos.Calendar;
using CYRINO.Contracts.Dtos.Charts;
using CYRINO.Contracts.Dtos.Contracts;
using CYRINO.Contracts.Dtos.Executions;
using CYRINO.Contracts.Dtos.MarketData;
using CYRINO.Contracts.Dtos.MarketDepth;
using CYRINO.Contracts.Dtos.News;
using CYRINO.Contracts.Dtos.Options;
using CYRINO.Contracts.Dtos.Orders;
using CYRINO.Contracts.Dtos.Positions;
using CYRINO.Contracts.Enums;
using CYRINO.Contracts.Exceptions;
using CYRINO.Contracts.Helpers;
using CYRINO.Contracts.Interfaces.IApiClients;
using CYRINO.Contracts.Requests.Connection;
using CYRINO.Contracts.Telemetry;
using CYRINO.Ibkr.DtoMappings.Charts;
using CYRINO.Ibkr.DtoMappings.Contracts;
using CYRINO.Ibkr.DtoMappings.MarketData;
using DrabeTia.Mapper.Domain;
using Microsoft.Extensions.Logging;
using ApiContract = IBKR.Net.Contract;
using ApiOrder = IBKR.Net.Order;
using ApiOrderStatus = IBKR.Net.OrderStatus;
using OrderMapping = CYRINO.Ibkr.DtoMappings.Orders.IbkrOrderMapping;

namespace CYRINO.Ibkr;

/// <summary>
/// The IB broker behind this app. One is a client of one Trader Workstation or IB Gateway. Every request asks under
/// the main connection. A second connection, under the order client id, places orders, cancels and modifies them
/// and hears back about them.
/// </summary>
public class IbkrApiClient : IIbkrApiClient
{
    /// <summary>
    /// Labels passed to Watch so that notices and drops in the log say which of the two connections
    /// they came from.
    /// </summary>
    private const string MainConnection = "main";
    private const string OrderConnection = "order";

    private readonly ILogger<IbkrApiClient> _logger;
    private readonly TimeProvider _timeProvider;

    /// <summary>
    /// Every request goes through this one - the main connection and the order connection share it, and IB's message
    /// limit counts them together.
    /// </summary>
    private readonly RequestThrottle _messages;

    /// <summary>
    /// Pacing gate for historical bars and ticks, waited on before the message throttle; Record
    /// marks each request as it is about to be sent.
    /// </summary>
    private readonly HistoricalPacing _historical;
    /// <summary>
    /// Changed only through Interlocked and read through Volatile, because several historical
    /// requests can be in flight on different threads at once.
    /// </summary>
    private int _pendingHistorical;

    /// <summary>
    /// Null whenever there is no main connection, both before the first connect and after
    /// DisconnectAsync; RequireClient turns that null into a not-connected exception.
    /// </summary>
    private IbkrClient? _client;
    private AccountSummaryFeed? _accountSummary;
    private AccountPnlFeed? _accountPnl;
    /// <summary>
    /// Kept from the last connect attempt, even a failed one, so that the order connection can
    /// later reach the same host and port and derive its client id.
    /// </summary>
    private ConnectRequest? _endpoint;

    /// <summary>
    /// Opened lazily by RequireOrderClientAsync, not at connect time, so a session that never
    /// trades needs only one client id.
    /// </summary>
    private IbkrClient? _orderClient;
    /// <summary>
    /// Lets one caller at a time check, replace or open the order connection, so two orders placed
    /// at once cannot open two connections.
    /// </summary>
    private readonly SemaphoreSlim _orderConnect = new(1, 1);

    public IbkrApiClient(ILogger<IbkrApiClient> logger, TimeProvider? timeProvider = null)
    {
        _logger = logger;
        _timeProvider = timeProvider ?? TimeProvider.System;
        // The throttle is given IB's per-second message cap and a one-second window; every request
        // path in this class waits on it once before sending.
        _messages = new RequestThrottle(IbkrBroker.Limits.MaxMessagesPerSecond, TimeSpan.FromSeconds(1), logger: logger, label: "IB messages");
        _historical = new HistoricalPacing(logger: logger);
    }

    public BrokerKind Broker => BrokerKind.InteractiveBrokers;

    /// <summary>
    /// Flags combined into one value; any capability not listed here is not advertised for IB.
    /// </summary>
    public BrokerCapabilities Capabilities => BrokerCapabilities.Account | BrokerCapabilities.Charts
        | BrokerCapabilities.MarketDepth | BrokerCapabilities.SymbolSearch | BrokerCapabilities.MarketData | BrokerCapabilities.News
        | BrokerCapabilities.Options | BrokerCapabilities.Orders | BrokerCapabilities.Positions | BrokerCapabilities.RealtimeBars5s | BrokerCapabilities.TickByTick
        | BrokerCapabilities.Wsh | BrokerCapabilities.ModifyOrders | BrokerCapabilities.StopOrders | BrokerCapabilities.DayOrders | BrokerCapabilities.CashQuantity
        | BrokerCapabilities.OutsideRth | BrokerCapabilities.SmartDepth | BrokerCapabilities.Snapshots | BrokerCapabilities.ContractDetails | BrokerCapabilities.UsEquities
        | BrokerCapabilities.RegularTradingHours | BrokerCapabilities.TradeTape | BrokerCapabilities.HistoryImport;

    public BrokerLimitsDto Limits => IbkrBroker.Limits;

    /// <summary>
    /// False both when there is no client and when the client exists but its socket has dropped.
    /// </summary>
    public bool IsConnected => _client?.IsConnected ?? false;

    /// <summary>
    /// The client id orders are sent under, or null while not connected.
    /// </summary>
    public int? OrderClientId => !IsConnected || _endpoint is null ? null : OrderHelpers.GetOrderClientId(_endpoint.ClientId);

    /// <summary>
    /// Historical requests waiting for their turn or for IB's answer.
    /// </summary>
    public int PendingHistoricalRequests => Volatile.Read(ref _pendingHistorical);

    /// <summary>
    /// The pacing gate's own count of recent historical requests, as opposed to the pending count
    /// above, which also includes those still waiting.
    /// </summary>
    public int RecentHistoricalRequests => _historical.GetRecentCount();

    /// <summary>
    /// The accounts the connection manages.
    /// </summary>
    public IReadOnlyList<string> Accounts
    {
        get
        {
            // Copied to a local so that a concurrent DisconnectAsync clearing the field cannot
            // null it between the check and the use.
            IbkrClient? client = _client;
            return client is null ? [] : ConnectionHelpers.ParseAccounts(string.Join(',', client.ManagedAccounts));
        }
    }

    /// <summary>
    /// The feed key of the market data type quotes are requested under.
    /// </summary>
    public string QuoteFeedKey => IbkrQuoteMapping.GetFeedKey(MarketDataType);

    public async Task ConnectAsync(BrokerConnectRequest request, CancellationToken cancellationToken = default)
    {
        // Only the IB part of the broker request is used; a request without it fails before any
        // connection is touched.
        ConnectRequest ibkr = request.Ibkr ?? throw new ArgumentException("An Interactive Brokers connect request needs its host, port and client id.", nameof(request));
        await ConnectAsync(ibkr, cancellationToken);
        // Applied after the connection is up, so that SetMarketDataType finds the new client and
        // sends the type to it; with no type in the request, the stored value is left as it was.
        if (ibkr.MarketDataType is { } marketDataType)
            SetMarketDataType(marketDataType);
    }

    private async Task ConnectAsync(ConnectRequest request, CancellationToken cancellationToken = default)
    {
        // Tears down the feeds and both connections of any previous session first, so a reconnect
        // never leaves an old connection or feed open.
        await DisconnectAsync();

        // Stored before connecting; if the connect then fails, OrderClientId still reads null
        // because IsConnected is false.
        _endpoint = request;
        _logger.LogInformation("Connecting to {Host}:{Port} with client id {ClientId}", request.Host, request.Port, request.ClientId);

        IbkrClient client;
        try
        {
            client = await IbkrClient.ConnectAsync(new IbkrClientOptions
            {
                Host = request.Host,
                Port = request.Port,
                ClientId = request.ClientId,
                ConnectTimeout = ConnectionConstants.ConnectTimeout
            }, cancellationToken);
        }
        catch (Exception ex)
        {
            _logger.Log(LogHelpers.GetCaughtLevel(ex, LogLevel.Warning), ex, "Connecting to {Host}:{Port} failed", request.Host, request.Port);
            throw;
        }

        // Handlers are attached before the field is set, so notices and drops from the new client
        // are logged from the start.
        Watch(client, MainConnection);
        _client = client;

        _logger.LogInformation("Connected to {Host}:{Port} (client id {ClientId}): server version {ServerVersion}, server time {ConnectionTime}, accounts {Accounts}",
            request.Host, request.Port, request.ClientId, client.ServerVersion, client.ConnectionTime, LogRedactionHelpers.MaskAccountList(string.Join(',', client.ManagedAccounts)));

        // The feeds get factories rather than live streams: each subscription runs through
        // StreamAsync, which takes the current main client, waits on the throttle and logs as any
        // other stream does.
        _accountSummary = new AccountSummaryFeed(ct => StreamAsync<AccountValue, AccountValueDto>(
            (client, token) => client.SubscribeAccountSummaryAsync(AccountConstants.SummaryTags, cancellationToken: token),
            "reqAccountSummary", null, ct), _logger);
        _accountPnl = new AccountPnlFeed((account, ct) => StreamAsync<AccountPnl, AccountPnlDto>(
            (client, token) => client.SubscribeAccountPnlAsync(account, token),
            "reqPnL", null, ct), _logger);
    }

    public async Task DisconnectAsync()
    {
        // Each field is swapped to null before it is disposed, so two overlapping disconnects
        // never dispose the same object twice. The feeds go first because their streams run over
        // the main client.
        AccountSummaryFeed? accountSummary = Interlocked.Exchange(ref _accountSummary, null);
        if (accountSummary is not null) await accountSummary.DisposeAsync();

        AccountPnlFeed? accountPnl = Interlocked.Exchange(ref _accountPnl, null);
        if (accountPnl is not null) await accountPnl.DisposeAsync();

        IbkrClient? client = Interlocked.Exchange(ref _client, null);
        if (client is not null)
        {
            _logger.LogInformation("Disconnecting the main IB connection");
            await client.DisposeAsync();
        }

        // The order connection is closed as well, so the next order after a reconnect opens a
        // fresh one under the new endpoint.
        IbkrClient? orders = Interlocked.Exchange(ref _orderClient, null);
        if (orders is not null)
        {
            _logger.LogInformation("Disconnecting the order IB connection");
            await orders.DisposeAsync();
        }
    }

    public async Task<DateTimeOffset> GetServerTimeAsync(CancellationToken cancellationToken = default)
    {
        await _messages.WaitAsync(cancellationToken);

        LogRequest("reqCurrentTime");
        try
        {
            return await RequireClient().GetServerTimeAsync(cancellationToken);
        }
        catch (IbkrException ex) when (LogIbError(ex, "reqCurrentTime"))
        {
            // Never reached: LogIbError returns false, so the filter only logs, and the original
            // IbkrException reaches the caller unchanged. The other filtered catches in this class
            // work the same way.
            throw;
        }
    }

    public MarketDataType? MarketDataType { get; private set; }

    public void SetMarketDataType(MarketDataType marketDataType)
    {
        // Stored even while disconnected, so QuoteFeedKey reflects the choice at once.
        MarketDataType = marketDataType;
        _logger.LogInformation("Market data type {MarketDataType}", marketDataType);

        // The send is not awaited; a connection that closes meanwhile is absorbed by
        // SendQuietlyAsync as a debug log instead of failing the caller.
        IbkrClient? client = _client;
        if (client is not null)
            _ = SendQuietlyAsync(() => client.SetMarketDataTypeAsync(marketDataType));
    }

    public async Task<IReadOnlyList<ContractDetailsDto>> SearchContractsAsync(ContractDto query, CancellationToken cancellationToken = default)
    {
        await _messages.WaitAsync(cancellationToken);

        LogRequest("reqContractDetails", query);
        try
        {
            // The app contract is mapped to an IB contract for the query, and every match is
            // mapped back to a details DTO.
            return (await RequireClient().GetContractDetailsAsync(query.ToMapped<ApiContract>(), cancellationToken)).ToMappedList<ContractDetailsDto>();
        }
        catch (IbkrException ex) when (LogIbError(ex, "reqContractDetails", query))
        {
            throw;
        }
    }

    /// <summary>
    /// One symbol search per asset class - IB can filter a search by security type but not to several of them at
    /// once, so a class of two asks twice and the answers are folded together. A class that fails alone is left out
    /// of the answer rather than failing it.
    /// </summary>
    public async Task<IReadOnlyList<ContractDetailsDto>> SearchInstrumentsAsync(InstrumentSearchDto query, CancellationToken cancellationToken = default)
    {
        // Answers from each security type are appended in the order of the types, and duplicates
        // across types are not removed.
        List<ContractDetailsDto> results = [];
        Exception? firstError = null;

        // If the asset class maps to no types, the loop never runs and an empty list is returned
        // without any request.
        IReadOnlyList<string> types = IbkrInstrumentMapping.GetSecurityTypes(query.AssetClass);
        foreach (string type in types)
        {
            try
            {
                results.AddRange(await SearchContractsAsync(IbkrInstrumentMapping.ToQuery(query.Text, type), cancellationToken));
            }
            catch (Exception ex) when (ex is not OperationCanceledException && types.Count > 1)
            {
                // Reached only with two or more types; for a single type the filter is false, so
                // its failure propagates directly. Cancellation always propagates.
                _logger.LogCaught(ex, LogLevel.Warning);
                firstError ??= ex;
            }
        }

        // The first error is rethrown only when no type returned anything. For example, with two
        // types where the first throws and the second finds three contracts, the caller gets those
        // three and the error is only logged.
        if (results.Count == 0 && firstError is not null) throw firstError;
        return results;
    }

    public async Task<IReadOnlyList<OptionChainParametersDto>> GetOptionChainParametersAsync(ContractDto underlying, CancellationToken cancellationToken = default)
    {
        await _messages.WaitAsync(cancellationToken);

        LogRequest("reqSecDefOptParams", underlying);
        try
        {
            // Only the symbol, security type and conId of the underlying are sent; the rest of the
            // contract does not reach IB.
            return (await RequireClient().GetOptionChainParametersAsync(underlying.Symbol, underlying.SecurityType, underlying.ConId, cancellationToken: cancellationToken)).ToMappedList<OptionChainParametersDto>();
        }
        catch (IbkrException ex) when (LogIbError(ex, "reqSecDefOptParams", underlying))
        {
            throw;
        }
    }

    public async IAsyncEnumerable<MarketDataTickDto> SubscribeMarketDataAsync(ContractDto contract,
        [EnumeratorCancellation] CancellationToken cancellationToken = default, QuoteExtras extras = QuoteExtras.None)
    {
        // The requested quote extras become IB generic tick codes; the same string is also passed
        // as the log detail.
        string? genericTicks = IbkrQuoteMapping.GetGenericTicks(extras);

        await using IAsyncEnumerator<MarketDataTickDto> enumerator = StreamAsync<MarketDataTick, MarketDataTickDto>(
            (client, ct) => client.SubscribeMarketDataAsync(contract.ToMapped<ApiContract>(), genericTicks, ct),
            "reqMktData", contract, cancellationToken, detail: genericTicks, map: IbkrQuoteMapping.ToTick).GetAsyncEnumerator(cancellationToken);

        // The enumerator is driven by hand because C# forbids yield return inside a try that has a
        // catch, so each item is read inside the try and yielded outside it.
        while (true)
        {
            MarketDataTickDto item;
            try
            {
                if (!await enumerator.MoveNextAsync()) break;

                item = enumerator.Current;
            }
            catch (IbkrException ex)
            {
                // A refused or failed market data stream reaches the caller as
                // IbkrRequestException, keeping IB's code and the original as inner exception.
                throw new IbkrRequestException(ex.Code, ex.Message, ex);
            }

            yield return item;
        }
    }

    public async Task<IReadOnlyList<MarketDataTickDto>> GetMarketDataSnapshotAsync(ContractDto contract, CancellationToken cancellationToken = default)
    {
        // Checked before the throttle wait, so a disconnected call fails at once without waiting
        // for a message slot.
        IbkrClient client = RequireClient();

        await _messages.WaitAsync(cancellationToken);

        LogRequest("reqMktData snapshot", contract);
        try
        {
            IReadOnlyList<MarketDataTick> ticks = await client.GetMarketDataSnapshotAsync(contract.ToMapped<ApiContract>(), cancellationToken);
            List<MarketDataTickDto> items = [];
            // ToTick may return null for a tick it does not map; OfType drops those nulls, so the
            // list holds only mapped ticks.
            items.AddRange(ticks.Select(IbkrQuoteMapping.ToTick).OfType<MarketDataTickDto>());
            return items;
        }
        catch (IbkrException ex)
        {
            LogIbError(ex, "reqMktData snapshot", contract);
            // Unlike the filtered catches, this one both logs and wraps the error, so callers see
            // IbkrRequestException here.
            throw new IbkrRequestException(ex.Code, ex.Message, ex);
        }
    }

    public async IAsyncEnumerable<MarketDepthUpdateDto> SubscribeMarketDepthAsync(ContractDto contract, int rows, bool isSmartDepth, [EnumeratorCancellation] CancellationToken cancellationToken = default)
    {
        // The log detail is "smart" for smart depth and the contract's exchange otherwise, which
        // tells apart two depth streams for the same symbol.
        await using IAsyncEnumerator<MarketDepthUpdateDto> enumerator = StreamAsync<MarketDepthUpdate, MarketDepthUpdateDto>(
            (client, ct) => client.SubscribeMarketDepthAsync(contract.ToMapped<ApiContract>(), rows, isSmartDepth, ct),
            "reqMktDepth", contract, cancellationToken, detail: isSmartDepth ? "smart" : contract.Exchange).GetAsyncEnumerator(cancellationToken);

        while (true)
        {
            MarketDepthUpdateDto item;
            try
            {
                if (!await enumerator.MoveNextAsync()) break;

                item = enumerator.Current;
            }
            catch (IbkrException ex)
            {
                throw new IbkrRequestException(ex.Code, ex.ErrorText, ex);
            }

            yield return item;
        }
    }

    /// <summary>
    /// Turns the app's timeframe, duration and bar source into IB's duration, bar size and
    /// what-to-show strings; the what-to-show choice also depends on the contract's security type.
    /// </summary>
    public Task<IReadOnlyList<BarDto>> GetBarsAsync(ContractDto contract, ChartTimeframe timeframe, HistoryDurationDto duration,
        BarSource source, bool useRegularTradingHours, DateTimeOffset? end = null, CancellationToken cancellationToken = default) =>
        GetHistoricalBarsAsync(contract, IbkrHistoryMapping.GetDuration(duration), IbkrHistoryMapping.GetBarSize(timeframe),
            IbkrHistoryMapping.GetWhatToShow(source, contract.SecurityType), useRegularTradingHours, end, cancellationToken);

    private async Task<IReadOnlyList<BarDto>> GetHistoricalBarsAsync(ContractDto contract, string duration, string barSize, string whatToShow, bool useRegularTradingHours,
        DateTimeOffset? end, CancellationToken cancellationToken)
    {
        // Counted before waiting, so PendingHistoricalRequests includes requests still queued
        // behind the pacing gate, not only those sent to IB.
        Interlocked.Increment(ref _pendingHistorical);
        try
        {
            // Pacing is waited on before the message throttle, so a request held back by pacing
            // does not occupy a message slot meanwhile.
            await _historical.WaitAsync(barSize, cancellationToken);
            await _messages.WaitAsync(cancellationToken);

            // Recorded only after both waits succeed, so a request cancelled while waiting does
            // not count toward the pacing history.
            _historical.Record();

            LogRequest("reqHistoricalData", contract, $"{duration} of {barSize} {whatToShow}");
            // The end time is sent in UTC as year, month and day digits, a dash, then hours,
            // minutes and seconds; with no end, an empty string is sent.
            return (await RequireClient().GetHistoricalBarsAsync(contract.ToMapped<ApiContract>(), duration, barSize, whatToShow,
                useRegularTradingHours, end?.UtcDateTime.ToString("yyyyMMdd-HH:mm:ss", CultureInfo.InvariantCulture) ?? string.Empty, cancellationToken)).ToMappedList<BarDto>();
        }
        catch (IbkrException ex)
        {
            LogIbError(ex, "reqHistoricalData", contract);
            throw new IbkrRequestException(ex.Code, ex.Message, ex);
        }
        finally
        {
            // Runs on every exit, whether the request succeeded, failed or was cancelled while
            // waiting, so the pending count cannot drift upward.
            Interlocked.Decrement(ref _pendingHistorical);
        }
    }

    public async Task<IReadOnlyList<TickByTickDto>> GetHistoricalTicksAsync(ContractDto contract, HistoricalTickType tickType, int count, DateTimeOffset before,
        bool useRegularTradingHours, CancellationToken cancellationToken = default)
    {
        Interlocked.Increment(ref _pendingHistorical);
        try
        {
            // The tick gate is held until ReleaseTicks, unlike the bar path, so the acquire and
            // its release are split across two try blocks.
            await _historical.WaitTicksAsync(cancellationToken);
        }
        catch
        {
            // If the wait itself fails or is cancelled, nothing was acquired, so only the pending
            // count is undone and ReleaseTicks must not run.
            Interlocked.Decrement(ref _pendingHistorical);
            throw;
        }

        try
        {
            await _messages.WaitAsync(cancellationToken);

            _historical.Record();

            LogRequest("reqHistoricalTicks", contract, $"{tickType} x{count}");
            return (await RequireClient().GetHistoricalTicksAsync(contract.ToMapped<ApiContract>(), tickType, count, null, before, useRegularTradingHours, false, cancellationToken)).ToMappedList<TickByTickDto>();
        }
        catch (IbkrException ex)
        {
            LogIbError(ex, "reqHistoricalTicks", contract);
            throw new IbkrRequestException(ex.Code, ex.ErrorText, ex);
        }
        finally
        {
            // Reached only after WaitTicksAsync succeeded, so each acquire is matched by exactly
            // one release, including when the throttle wait or the request fails.
            _historical.ReleaseTicks();
            Interlocked.Decrement(ref _pendingHistorical);
        }
    }

    /// <summary>
    /// IB streams five second bars - there is no reqRealTimeBars for a timeframe IB names one by.
    /// </summary>
    public IAsyncEnumerable<BarDto> SubscribeLiveBarsAsync(ContractDto contract, ChartTimeframe timeframe, CancellationToken cancellationToken = default) =>
        throw new NotSupportedException("IB's live bars of a timeframe aren't built.");

    /// <summary>
    /// IB errors on this stream are logged in StreamAsync but not wrapped, so they reach the caller
    /// as IbkrException.
    /// </summary>
    public IAsyncEnumerable<BarDto> SubscribeRealtimeBarsAsync(ContractDto contract, BarSource source, bool useRegularTradingHours, CancellationToken cancellationToken = default) =>
        StreamAsync<Bar, BarDto>((client, ct) => client.SubscribeRealtimeBarsAsync(contract.ToMapped<ApiContract>(), IbkrHistoryMapping.GetWhatToShow(source, contract.SecurityType), useRegularTradingHours, ct), "reqRealTimeBars", contract, cancellationToken);

    public async IAsyncEnumerable<TickByTickDto> SubscribeTickByTickAsync(ContractDto contract, TickByTickType tickType, [EnumeratorCancellation] CancellationToken cancellationToken = default)
    {
        // The tick type's name goes in as the log detail; the loop below converts IB errors as the
        // market data stream does.
        await using IAsyncEnumerator<TickByTickDto> enumerator = StreamAsync<TickByTick, TickByTickDto>(
            (client, ct) => client.SubscribeTickByTickAsync(contract.ToMapped<ApiContract>(), tickType, cancellationToken: ct),
            "reqTickByTickData", contract, cancellationToken, tickType.ToString()).GetAsyncEnumerator(cancellationToken);

        while (true)
        {
            TickByTickDto item;
            try
            {
                if (!await enumerator.MoveNextAsync()) break;

                item = enumerator.Current;
            }
            catch (IbkrException ex)
            {
                throw new IbkrRequestException(ex.Code, ex.ErrorText, ex);
            }

            yield return item;
        }
    }

    /// <summary>
    /// reqAccountSummary sends its values one at a time, so they are batched over the summary window and a snapshot
    /// goes out as one list.
    /// </summary>
    public IAsyncEnumerable<IReadOnlyList<AccountValueDto>> SubscribeAccountSummaryAsync(CancellationToken cancellationToken = default) =>
        (_accountSummary ?? throw NotConnected()).SubscribeAsync(cancellationToken)
                                                 .BatchAsync(AccountConstants.SummaryBatchWindow, _timeProvider, cancellationToken);

    /// <summary>
    /// Evaluated when the method is called, not on first iteration, so a missing connection throws
    /// at once. The feed takes the account, so each account gets its own PnL stream.
    /// </summary>
    public IAsyncEnumerable<AccountPnlDto> SubscribeAccountPnlAsync(string account, CancellationToken cancellationToken = default) =>
        (_accountPnl ?? throw NotConnected()).SubscribeAsync(account, cancellationToken);

    /// <summary>
    /// One ask rather than a lookup per contract - TWS sends every open position in one answer.
    /// </summary>
    public async Task<IReadOnlyList<PositionDto>> GetPositionsAsync(CancellationToken cancellationToken = default)
    {
        // The same IB request also serves SubscribePositionsAsync below; this call awaits the full
        // list instead of streaming it.
        await _messages.WaitAsync(cancellationToken);

        LogRequest("reqPositions");
        try
        {
            return (await RequireClient().GetPositionsAsync(cancellationToken)).ToMappedList<PositionDto>();
        }
        catch (IbkrException ex) when (LogIbError(ex, "reqPositions"))
        {
            throw;
        }
    }

    /// <summary>
    /// One ask, and every change of the account's positions after it.
    /// </summary>
    public IAsyncEnumerable<PositionDto> SubscribePositionsAsync(CancellationToken cancellationToken = default) =>
        StreamAsync<IBKR.Net.Position, PositionDto>((client, ct) => client.SubscribePositionsAsync(ct), "reqPositions stream", null, cancellationToken);

    /// <summary>
    /// Per position, per account.
    /// </summary>
    public IAsyncEnumerable<PositionPnlDto> SubscribePositionPnlAsync(PositionDto position, CancellationToken cancellationToken = default)
    {
        string account = position.Account;
        // The position's own contract id is preferred; if it is zero or negative, the nested
        // contract's conId is used. For example, a position with ContractId 0 and Contract.ConId
        // 1234 subscribes under 1234.
        int contractId = position.ContractId > 0 ? position.ContractId : position.Contract.ConId;
        return StreamAsync<IBKR.Net.PositionPnl, PositionPnlDto>((client, ct) => client.SubscribePositionPnlAsync(account, contractId, ct), "reqPnLSingle", null, cancellationToken, detail: $"conId {contractId}");
    }

    public async Task<IReadOnlyList<NewsProviderDto>> GetNewsProvidersAsync(CancellationToken cancellationToken = default)
    {
        await _messages.WaitAsync(cancellationToken);

        LogRequest("reqNewsProviders");
        try
        {
            return (await RequireClient().GetNewsProvidersAsync(cancellationToken)).ToMappedList<NewsProviderDto>();
        }
        catch (IbkrException ex) when (LogIbError(ex, "reqNewsProviders"))
        {
            throw;
        }
    }

    public async Task<NewsHeadlinesPageDto> GetHistoricalNewsAsync(int contractId, IReadOnlyList<string> providerCodes, int maxResults, DateTimeOffset? before = null, CancellationToken cancellationToken = default)
    {
        await _messages.WaitAsync(cancellationToken);

        LogRequest("reqHistoricalNews", detail: $"conId {contractId} {string.Join("+", providerCodes)}");
        IBKR.Net.HistoricalNews history;
        try
        {
            history = await RequireClient().GetHistoricalNewsAsync(contractId, providerCodes, maxResults, before, cancellationToken);
        }
        catch (IbkrException ex) when (LogIbError(ex, "reqHistoricalNews"))
        {
            throw;
        }

        // Mapping happens outside the try, so a mapping failure is not logged as an IB error.
        // HasMore passes through so the caller can page further back with before.
        return new NewsHeadlinesPageDto { Headlines = history.Headlines.ToMappedList<NewsHeadlineDto>(), HasMore = history.HasMore };
    }

    public async Task<NewsArticleDto?> GetNewsArticleAsync(string providerCode, string articleId, CancellationToken cancellationToken = default)
    {
        await _messages.WaitAsync(cancellationToken);

        LogRequest("reqNewsArticle", detail: $"{providerCode} {articleId}");
        try
        {
            // A single article, looked up by provider code and article id and mapped to a DTO.
            return (await RequireClient().GetNewsArticleAsync(providerCode, articleId, cancellationToken)).ToMapped<NewsArticleDto>();
        }
        catch (IbkrException ex) when (LogIbError(ex, "reqNewsArticle"))
        {
            throw;
        }
    }

    /// <summary>
    /// IB has no news subscription of its own - the headlines come over a market data request for the contract.
    /// </summary>
    public IAsyncEnumerable<NewsHeadlineDto> SubscribeNewsAsync(ContractDto contract, IReadOnlyList<string>? providerCodes = null, CancellationToken cancellationToken = default) =>
        StreamAsync<NewsHeadline, NewsHeadlineDto>((client, ct) => client.SubscribeNewsAsync(contract.ToMapped<ApiContract>(), providerCodes, ct), "reqMktData news", contract, cancellationToken);

    public async Task<IReadOnlyList<ContractDto>> GetBroadTapeContractsAsync(string providerCode, CancellationToken cancellationToken = default)
    {
        await _messages.WaitAsync(cancellationToken);

        LogRequest("reqContractDetails broad tape", detail: providerCode);
        try
        {
            return (await RequireClient().GetBroadTapeContractsAsync(providerCode, cancellationToken)).ToMappedList<ContractDto>();
        }
        catch (IbkrException ex) when (IbkrErrors.NoBroadTape.Contains(ex.Code))
        {
            // IB codes listed as no broad tape count as an empty answer rather than a failure;
            // this clause is tested before the logging one below, so those codes are never logged
            // as errors.
            _logger.LogDebug("No broad tape for {Provider}: IB error {Code} (reqId {ReqId}): {Message}", providerCode, ex.Code, ex.RequestId, ex.ErrorText);
            return [];
        }
        catch (IbkrException ex) when (LogIbError(ex, "reqContractDetails broad tape"))
        {
            throw;
        }
    }

    public async Task<IReadOnlyList<OpenOrderDto>> GetOpenOrdersAsync(CancellationToken cancellationToken = default)
    {
        await _messages.WaitAsync(cancellationToken);

        LogRequest("reqAllOpenOrders");
        try
        {
            // Asked over the main connection, so the list can include orders placed from other
            // client ids; IsOwnOrder tells this app's own orders apart.
            return (await RequireClient().GetOpenOrdersAsync(cancellationToken)).ToMappedList<OpenOrderDto>();
        }
        catch (IbkrException ex) when (LogIbError(ex, "reqAllOpenOrders"))
        {
            throw;
        }
    }

    /// <summary>
    /// Past fills and account history are not served over this connection and always throw.
    /// </summary>
    public Task<IReadOnlyList<ExecutionDto>> GetPastExecutionsAsync(DateTimeOffset from, DateTimeOffset to, CancellationToken cancellationToken = default) =>
        throw new NotSupportedException("IB's past fills come from Flex.");

    public Task<AccountHistoryDto> GetAccountHistoryAsync(DateTimeOffset from, DateTimeOffset to, CancellationToken cancellationToken = default) =>
        throw new NotSupportedException("IB's account history comes from Flex.");

    public async Task<IReadOnlyList<ExecutionDto>> GetExecutionsAsync(CancellationToken cancellationToken = default)
    {
        await _messages.WaitAsync(cancellationToken);

        LogRequest("reqExecutions");
        try
        {
            return (await RequireClient().GetExecutionsAsync(cancellationToken)).ToMappedList<ExecutionDto>();
        }
        catch (IbkrException ex) when (LogIbError(ex, "reqExecutions"))
        {
            throw;
        }
    }

    public async Task<string> GetWshMetaDataAsync(CancellationToken cancellationToken = default)
    {
        await _messages.WaitAsync(cancellationToken);

        LogRequest("reqWshMetaData");
        try
        {
            return await RequireClient().GetWshMetaDataAsync(cancellationToken);
        }
        catch (IbkrException ex)
        {
            LogIbError(ex, "reqWshMetaData");
            throw new IbkrRequestException(ex.Code, ex.ErrorText, ex);
        }
    }

    public async Task<string> GetWshEventDataAsync(WshEventQueryDto query, CancellationToken cancellationToken = default)
    {
        await _messages.WaitAsync(cancellationToken);

        LogRequest("reqWshEventData");
        try
        {
            return await RequireClient().GetWshEventDataAsync(query.ToMapped<WshEventDataRequest>(), cancellationToken);
        }
        catch (IbkrException ex)
        {
            LogIbError(ex, "reqWshEventData");
            throw new IbkrRequestException(ex.Code, ex.ErrorText, ex);
        }
    }

    public async Task<PlacedOrderDto> PlaceOrderAsync(ContractDto contract, OrderDto order, CancellationToken cancellationToken = default)
    {
        // The order connection is obtained before the throttle wait, so time spent opening it does
        // not hold a message slot.
        IbkrClient client = await RequireOrderClientAsync(cancellationToken);
        await _messages.WaitAsync(cancellationToken);

        // Quantity and prices are masked in the log, and only whether a limit or stop price is set
        // shows; the account is masked too.
        _logger.LogInformation("Placing order: {Action} {OrderType} {Symbol} ({SecurityType}, {Exchange}) tif {TimeInForce}{OutsideRth} account {Account} qty={Quantity} limit={LimitPrice} stop={StopPrice}",
            order.Action, order.OrderType, contract.GetDisplayName(), contract.SecurityType, contract.Exchange, order.TimeInForce, order.OutsideRegularHours ? " outside RTH" : "",
            LogRedactionHelpers.MaskAccount(order.Account), "***", order.LimitPrice is null ? "none" : "***",
            order.StopPrice is null ? "none" : "***");

        PlacedOrder placed;
        try
        {
            // No retry on failure: the warning is logged and the same exception propagates to the
            // caller.
            placed = await client.PlaceOrderAsync(contract.ToMapped<ApiContract>(), order.ToMapped<ApiOrder>(), cancellationToken);
        }
        catch (Exception ex)
        {
            _logger.LogWarning(ex, "Order not placed: {Action} {OrderType} {Symbol}", order.Action, order.OrderType, contract.GetDisplayName());
            throw;
        }

        _logger.LogInformation("Order {OrderId} placed: {Action} {OrderType} {Symbol}", placed.OrderId, order.Action, order.OrderType, contract.GetDisplayName());
        // MapStatusesAsync is lazy, so its status and fill logging only happens while the caller
        // enumerates Statuses.
        return new PlacedOrderDto { OrderId = placed.OrderId, Statuses = MapStatusesAsync(placed.Statuses, placed.OrderId) };
    }

    /// <summary>
    /// False whenever there is no connection, because OrderClientId is then null.
    /// </summary>
    public bool IsOwnOrder(OpenOrderDto order) => OrderClientId is { } own && order.ClientId == own;

    /// <summary>
    /// GetClosingOrder returns null for a flat position, which becomes InvalidOperationException
    /// before anything is sent.
    /// </summary>
    public Task<PlacedOrderDto> ClosePositionAsync(PositionDto position, decimal? quantity = null, CancellationToken cancellationToken = default) =>
        PlaceOrderAsync(position.Contract, position.GetClosingOrder(quantity) ?? throw new InvalidOperationException("The position is flat."), cancellationToken);

    public Task ModifyPositionProtectionAsync(PositionDto position, decimal? stopLoss, decimal? takeProfit, CancellationToken cancellationToken = default) =>
        throw new NotSupportedException("IB positions carry no stop-loss or take-profit in this app.");

    public async Task ModifyOrderAsync(OpenOrderDto order, OrderChangeDto change, CancellationToken cancellationToken = default)
    {
        IbkrClient client = await RequireOrderClientAsync(cancellationToken);
        await _messages.WaitAsync(cancellationToken);

        _logger.LogInformation("Modifying order {OrderId}: qty={Quantity} limit={LimitPrice} stop={StopPrice}", order.OrderId,
            change.Quantity is null ? "unchanged" : LogRedactionHelpers.MaskQuantity(change.Quantity),
            change.LimitPrice is null ? "unchanged" : LogRedactionHelpers.MaskPrice(change.LimitPrice),
            change.StopPrice is null ? "unchanged" : LogRedactionHelpers.MaskPrice(change.StopPrice));
        try
        {
            // The open order is mapped back to an IB order, the change is applied to that copy,
            // and it is resent under its IB order id with its contract.
            await client.ModifyOrderAsync(IbkrOrderIds.ToIb(order.OrderId), order.Contract.ToMapped<ApiContract>(), OrderMapping.ApplyChange(order.ToMapped<ApiOrder>(), change), cancellationToken);
        }
        catch (Exception ex)
        {
            _logger.LogWarning(ex, "Modify of order {OrderId} failed", order.OrderId);
            throw;
        }
    }

    public async Task CancelOrderAsync(long orderId, CancellationToken cancellationToken = default)
    {
        // Converted before any connection or throttle wait, so an id that cannot become an IB id
        // fails before anything is opened or sent.
        int ibOrderId = IbkrOrderIds.ToIb(orderId);

        IbkrClient client = await RequireOrderClientAsync(cancellationToken);
        await _messages.WaitAsync(cancellationToken);

        _logger.LogInformation("Cancelling order {OrderId}", orderId);
        try
        {
            await client.CancelOrderAsync(ibOrderId, cancellationToken);
        }
        catch (Exception ex)
        {
            _logger.LogWarning(ex, "Cancel of order {OrderId} failed", orderId);
            throw;
        }
    }

    /// <summary>
    /// The connection orders are sent under - opened on first order, reconnected if it has since dropped, and
    /// closed when the app disconnects or connects again.
    /// </summary>
    private async Task<IbkrClient> RequireOrderClientAsync(CancellationToken cancellationToken = default)
    {
        // The order connection depends on the main one: without a main client or a stored endpoint
        // it is never opened.
        if (_client is null || _endpoint is not { } endpoint)
            throw NotConnected();

        await _orderConnect.WaitAsync(cancellationToken);
        try
        {
            // A live order connection is reused; one that has dropped is disposed and replaced
            // below.
            IbkrClient? orders = _orderClient;
            if (orders is not null && orders.IsConnected)
                return orders;

            if (orders is not null)
                await orders.DisposeAsync();

            // The order client id is derived from the main client id, so it stays fixed for an
            // endpoint and matches what OrderClientId reports.
            int clientId = OrderHelpers.GetOrderClientId(endpoint.ClientId);

            _logger.LogInformation("Opening the order connection to {Host}:{Port} with client id {ClientId}", endpoint.Host, endpoint.Port, clientId);
            try
            {
                // The server version is capped at the client's order protocol version for this
                // connection, which the main connection does not do.
                _orderClient = await IbkrClient.ConnectAsync(new IbkrClientOptions
                {
                    Host = endpoint.Host,
                    Port = endpoint.Port,
                    ClientId = clientId,
                    ConnectTimeout = ConnectionConstants.ConnectTimeout,
                    MaxServerVersion = IbkrClient.OrderProtocolVersion
                }, cancellationToken);
            }
            catch (Exception ex)
            {
                _logger.LogWarning(ex, "The order connection could not be opened");
                throw;
            }

            // The order connection's notices and drops are logged under the order label.
            Watch(_orderClient, OrderConnection);
            _logger.LogInformation("Order connection open: server version {ServerVersion}", _orderClient.ServerVersion);

            return _orderClient;
        }
        finally
        {
            // Released on every path, including a failed connect, so a later order can try again.
            _orderConnect.Release();
        }
    }

    /// <summary>
    /// Every status update of a placed order, logging each change of status and each new fill.
    /// </summary>
    private async IAsyncEnumerable<OrderStatusDto> MapStatusesAsync(IAsyncEnumerable<ApiOrderStatus> statuses, int orderId,
        [EnumeratorCancellation] CancellationToken cancellationToken = default)
    {
        // State kept across updates: the last status seen and the filled quantity, which starts at
        // zero.
        string? lastStatus = null;
        decimal filled = 0;

        await foreach (ApiOrderStatus update in statuses.WithCancellation(cancellationToken))
        {
            OrderStatusDto status = update.ToMapped<OrderStatusDto>();
            // The first update always logs because lastStatus starts null. For example, updates
            // Submitted/0, Submitted/50 and Filled/100 log a status, then a fill, then both a
            // status and a fill.
            if (status.Status != lastStatus)
                _logger.LogInformation("Order {OrderId} status {Status}{WhyHeld}", orderId, status.Status, string.IsNullOrEmpty(status.WhyHeld) ? "" : $" (held: {status.WhyHeld})");
            // A fill logs only when the filled quantity rises, and the quantities and price are
            // masked; remaining shows as 0 only when nothing is left.
            if (status.Filled > filled)
                _logger.LogInformation("Order {OrderId} fill: {Status}, filled={Filled} remaining={Remaining} price={Price}", orderId, status.Status, "***", status.Remaining == 0 ? "0" : "***", "***");

            lastStatus = status.Status;
            filled = status.Filled;

            yield return status;
        }
    }

    /// <summary>
    /// Reads the current field, so after a reconnect callers get the new client, and after a
    /// disconnect they get a not-connected error.
    /// </summary>
    private IbkrClient RequireClient() => _client ?? throw NotConnected();

    /// <summary>
    /// Returns the exception rather than throwing it, so callers can use it in throw expressions.
    /// </summary>
    private static BrokerRequestException NotConnected() => BrokerErrorHelpers.CreateNotConnected("TWS / IB Gateway");

    /// <summary>
    /// A request can only fail here because the connection has gone, so the failure is logged rather than thrown.
    /// </summary>
    private async Task SendQuietlyAsync(Func<Task> send)
    {
        // Only IOException is absorbed and logged at debug level; any other exception stays in the
        // returned task.
        try { await send(); }
        catch (IOException ex) { _logger.LogDebug(ex, "IB request not sent: the connection closed"); }
    }

    /// <summary>
    /// Every update of an open subscription, mapped, with how the stream ended logged once it is over. IB ends one
    /// it refuses with an error notice, which reaches the caller as a thrown IbkrException.
    /// </summary>
    private async IAsyncEnumerable<TDto> StreamAsync<TSource, TDto>(Func<IbkrClient, CancellationToken, IAsyncEnumerable<TSource>> subscribe, string kind,
        ContractDto? contract, [EnumeratorCancellation] CancellationToken cancellationToken, string? detail = null, Func<TSource, TDto?>? map = null)
        where TSource : class where TDto : class
    {
        // This iterator body only runs on the first MoveNextAsync, so the connection check, the
        // throttle wait and the request all happen then, not when the method is called.
        IbkrClient client = RequireClient();

        // Only sending the request counts against the message limit
        await _messages.WaitAsync(cancellationToken);

        LogRequest(kind, contract, detail);

        TelemetryCounters telemetryCounters = TelemetryCounters.Shared;
        // One counter per stream kind, for example ib.reqMktData, counting each raw update
        // received.
        string counterName = "ib." + kind;

        // Disposed when the loop ends or the caller stops early, which ends the underlying IB
        // subscription.
        await using IAsyncEnumerator<TSource> enumerator = subscribe(client, cancellationToken).GetAsyncEnumerator(cancellationToken);

        // Stays "ended" for a stream that finishes normally; the catch clauses below overwrite it
        // before rethrowing.
        string ended = "ended";
        try
        {
            while (true)
            {
                bool hasNext;
                try
                {
                    hasNext = await enumerator.MoveNextAsync();
                }
                catch (IbkrException ex) when (LogIbError(ex, kind, contract))
                {
                    // Never reached: the filter only logs, and an IB error then falls to the later
                    // clauses, which record the ending before rethrowing.
                    throw;
                }
                catch (OperationCanceledException)
                {
                    ended = "cancelled";
                    throw;
                }
                catch (Exception ex)
                {
                    ended = $"failed ({ex.GetType().Name}: {ex.Message})";
                    throw;
                }

                if (!hasNext) break;

                // Counted before mapping, so updates that map to null still count.
                telemetryCounters.Increment(counterName);

                TDto? dto = map is not null ? map(enumerator.Current) : enumerator.Current.ToMapped<TDto>();
                // A null from map or mapping drops the update without ending the stream.
                if (dto is null) continue;

                yield return dto;
            }
        }
        finally
        {
            // Logged once per stream, whatever the ending: finished, cancelled or failed.
            _logger.LogDebug("IB stream {Kind} {Symbol} {Ended}", kind, contract is null ? "" : contract.GetDisplayName(), ended);
        }
    }

    private void LogRequest(string kind, ContractDto? contract = null, string? detail = null)
    {
        // The request counter rises even when debug logging is off.
        TelemetryCounters.Shared.Increment("ib.request");

        // Skips building the log arguments, such as the display name, when debug is off.
        if (!_logger.IsEnabled(LogLevel.Debug)) return;

        _logger.LogDebug("IB request {Kind} {Symbol} {SecurityType} conId {ConId} {Detail}", kind, contract is null ? "" : contract.GetDisplayName(),
            contract?.SecurityType ?? "", contract?.ConId ?? 0, detail ?? "");
    }

    /// <summary>
    /// Logs an error from IB at the level of its message code - returns false so the caller's filter
    /// lets the error carry on.
    /// </summary>
    private bool LogIbError(IbkrException ex, string kind, ContractDto? contract = null)
    {
        // The log level depends on IB's message code, so harmless codes stay quiet while real
        // failures stand out.
        _logger.Log(LogHelpers.GetIbMessageLevel(ex.Code), "IB error {Code} on {Kind} {Symbol} (reqId {ReqId}): {Message}", ex.Code, kind,
            contract is null ? "" : contract.GetDisplayName(), ex.RequestId, ex.ErrorText);
        return false;
    }

    private void Watch(IbkrClient client, string connection)
    {
        // The handlers capture the connection label; they are not detached, and the client is
        // disposed with them attached.
        client.Notice += notice => OnNotice(notice, connection);
        client.Disconnected += error => OnDisconnected(error, connection);
    }

    private void OnNotice(IbkrNotice notice, string connection) =>
        _logger.Log(LogHelpers.GetIbMessageLevel(notice.Code), "IB notice {Code} (reqId {ReqId}, {Connection} connection): {Message}", notice.Code, notice.RequestId, connection, notice.Message);

    private void OnDisconnected(Exception? error, string connection)
    {
        // A null error is logged as an orderly close at information level, and any other error as
        // a drop at warning level.
        if (error is null)
        {
            _logger.LogInformation("The {Connection} IB connection closed", connection);
            return;
        }

        _logger.LogWarning(error, "The {Connection} IB connection dropped", connection);
    }
}
