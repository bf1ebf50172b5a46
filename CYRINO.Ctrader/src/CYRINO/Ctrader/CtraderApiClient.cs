/*
 * Manages a single cTrader Open API session over a stream opened by the factory. ConnectAsync
 * checks the request and tears down any previous session. OpenAsync then opens the link and
 * authorises the app. StartSessionAsync authorises the account and reads its trader record,
 * assets, enabled symbols and, best effort, categories and asset classes into a CtraderSession.
 * Connect and disconnect are serialised by one semaphore, and the current session lives in a
 * single field that DisconnectCoreAsync swaps to null. Afterwards OnMessage applies unsolicited
 * server messages to the session's account state, and contract searches read full symbol
 * definitions on demand into a per-session cache.
 */
using System.Globalization;
using Google.Protobuf;
using CYRINO.Contracts.Constants;
using CYRINO.Contracts.Dtos.Brokers;
using CYRINO.Contracts.Dtos.Contracts;
using CYRINO.Contracts.Dtos.Ctrader;
using CYRINO.Contracts.Enums;
using CYRINO.Contracts.Exceptions;
using CYRINO.Contracts.Helpers;
using CYRINO.Contracts.Interfaces.IApiClients;
using CYRINO.Contracts.Requests.Connection;
using Microsoft.Extensions.Logging;
using CYRINO.Ctrader.DtoMappings;
using CYRINO.Ctrader.Transport;

namespace CYRINO.Ctrader;

/// <summary>
/// One cTrader Open API connection for one account: the TCP+TLS link, the app and account
/// handshake, and everything read once at the start.
/// </summary>
/// <remarks>
/// <para><b>The handshake:</b> open the link, send the app's credentials, then the account's access
/// token.</para>
///
/// <para><b>The session:</b> what's read once is the account and its currencies, the list of traded
/// symbols, and the symbol categories and asset classes. Events then keep the account balance, the
/// margin and the quotes up to date.</para>
///
/// <para><b>If the link closes on its own</b> — dropped, or the server ended the session — the
/// session ends and the close is logged.</para>
/// </remarks>
public sealed partial class CtraderApiClient : ICtraderApiClient
{
    /// <summary>
    /// Opens the raw stream to a host and port; the public constructor passes a TlsStreamFactory.
    /// </summary>
    private readonly ICtraderStreamFactory _streams;
    private readonly TimeProvider _time;
    private readonly ILogger<CtraderApiClient> _logger;
    /// <summary>
    /// Both throttles are built once per client and handed to every connection it opens, including
    /// the short-lived one in GetAccountsAsync. Requests on all of those connections therefore
    /// count against the same instances, and each request picks one by its historical flag.
    /// </summary>
    private readonly RequestThrottle _general;
    private readonly RequestThrottle _historical;
    /// <summary>
    /// Lets only one connect or disconnect run at a time; both public entry points take it before
    /// calling DisconnectCoreAsync.
    /// </summary>
    private readonly SemaphoreSlim _connect = new(1, 1);
    /// <summary>
    /// The live session, or null before the first connect, after a connect that failed and after a
    /// disconnect.
    /// </summary>
    private CtraderSession? _session;

    /// <summary>A client that opens its link to the public internet.</summary>
    public CtraderApiClient(ILogger<CtraderApiClient> logger)
        : this(new TlsStreamFactory(), TimeProvider.System, logger)
    {
    }

    /// <summary>A client that opens its link with the given factory, on the given clock.</summary>
    public CtraderApiClient(
        ICtraderStreamFactory streams,
        TimeProvider time,
        ILogger<CtraderApiClient> logger)
    {
        _streams = streams;
        _time = time;
        _logger = logger;
        // The general limit is the same CtraderBroker.Limits value that the Limits property
        // exposes.
        _general = new RequestThrottle(CtraderBroker.Limits.MaxMessagesPerSecond,
            TimeSpan.FromSeconds(1), time, logger, "cTrader requests");
        _historical = new RequestThrottle(4,
            TimeSpan.FromSeconds(1), time, logger, "cTrader historical");
    }

    /// <inheritdoc />
    public BrokerKind Broker => BrokerKind.CTrader;

    /// <inheritdoc />
    public BrokerCapabilities Capabilities => CtraderBroker.GetCapabilities(_session?.IsNetting == true);

    /// <inheritdoc />
    public BrokerLimitsDto Limits => CtraderBroker.Limits;

    /// <inheritdoc />
    public bool IsConnected => _session?.Connection is { IsOpen: true };

    /// <inheritdoc />
    public IReadOnlyList<string> Accounts => _session is { } session ? [session.Account] : [];

    /// <summary>Always empty for cTrader.</summary>
    public string QuoteFeedKey => string.Empty;

    /// <inheritdoc />
    public async Task ConnectAsync(
        BrokerConnectRequest request,
        CancellationToken cancellationToken = default)
    {
        // All three checks run before the semaphore is taken, so a malformed request fails at once
        // without disturbing a live session; a null or empty token is rejected.
        CTraderConnectRequest ctrader = request.CTrader
            ?? throw new ArgumentException("A cTrader connect request needs its account.", nameof(request));
        CtraderAppDto app = ctrader.App
            ?? throw new ArgumentException("A cTrader connect request needs the Open API app.", nameof(request));

        if (string.IsNullOrEmpty(ctrader.AccessToken))
        {
            throw new ArgumentException("A cTrader connect request needs an access token.", nameof(request));
        }

        // A cancellation while waiting here throws before anything has changed.
        await _connect.WaitAsync(cancellationToken);
        try
        {
            // Any earlier session is ended and disposed first, so a connect replaces rather than
            // adds; if the new connect then fails, the client is left with no session.
            await DisconnectCoreAsync();

            // Live and demo accounts are served by different hosts, both on port 5035.
            string host = ctrader.IsLive ? "live.ctraderapi.com" : "demo.ctraderapi.com";
            _logger.LogInformation("Connecting to cTrader {Host}:{Port}, account {Account}", host,
                5035, LogRedactionHelpers.MaskAccount(ctrader.AccountId.GetId()));

            // OpenAsync returns an app-authorised connection or throws after disposing its own;
            // from here on this method owns the connection.
            CtraderConnection connection = await OpenAsync(host, app, cancellationToken);
            try
            {
                // On any failure the connection is disposed, and _session keeps the null that
                // DisconnectCoreAsync left, because the assignment never happens.
                _session = await StartSessionAsync(connection, ctrader, cancellationToken);
            }
            catch
            {
                await connection.DisposeAsync();
                throw;
            }

            // Account ids are masked before they are logged, here and in every other log line of
            // this client.
            _logger.LogInformation(
                "cTrader account {Account} connected: {Broker}, {Mode}, {Symbols} symbols",
                LogRedactionHelpers.MaskAccount(_session.Account), _session.BrokerName,
                _session.IsNetting ? "netting" : "hedging", _session.Symbols.Count);
        }
        finally
        {
            _connect.Release();
        }
    }

    /// <summary>
    /// The TCP connection and the app's handshake. The timeout covers the connection, so a port that
    /// hangs can't hold the connect indefinitely.
    /// </summary>
    private async Task<CtraderConnection> OpenAsync(string host, CtraderAppDto app,
        CancellationToken cancellationToken)
    {
        using CancellationTokenSource timeout = new(CtraderConstants.ConnectTimeout, _time);
        using CancellationTokenSource linked = CancellationTokenSource
            .CreateLinkedTokenSource(cancellationToken, timeout.Token);

        // The linked token stops the stream connect on the caller's cancellation or after
        // CtraderConstants.ConnectTimeout on the injected clock, whichever comes first.
        Stream stream;
        try
        {
            stream = await _streams.ConnectAsync(host, 5035, linked.Token);
        }
        catch (OperationCanceledException) when (timeout.IsCancellationRequested)
        {
            // Only a cancel caused by the timeout becomes a TimeoutException; a cancel by the
            // caller passes through as an OperationCanceledException.
            throw new TimeoutException($"cTrader {host} didn't answer in time.");
        }

        CtraderConnection connection = new(stream, _time, _general, _historical, _logger);
        connection.Start();

        try
        {
            // The app handshake is sent with the caller's token only, so the connect timeout does
            // not limit how long it waits for the answer.
            await connection.RequestAsync<ProtoOAApplicationAuthRes>(
                new ProtoOAApplicationAuthReq
                {
                    ClientId = app.ClientId,
                    ClientSecret = app.ClientSecret,
                },
                historical: false, cancellationToken);
        }
        catch
        {
            // A rejected or failed app handshake disposes the connection here, so the caller never
            // receives one it must clean up.
            await connection.DisposeAsync();
            throw;
        }

        return connection;
    }

    /// <summary>
    /// The account handshake and the reads that start the session, in order: authorise the account,
    /// then its currencies, its symbols, and their categories. Every step is a typed request.
    /// </summary>
    private async Task<CtraderSession> StartSessionAsync(CtraderConnection connection,
        CTraderConnectRequest request, CancellationToken cancellationToken)
    {
        // 2. The account: its token against the one account.
        await connection.RequestAsync<ProtoOAAccountAuthRes>(
            new ProtoOAAccountAuthReq
            {
                CtidTraderAccountId = request.AccountId,
                AccessToken = request.AccessToken,
            },
            historical: false, cancellationToken);

        // 3. The account, with its currencies.
        ProtoOATraderRes traderResponse = await connection.RequestAsync<ProtoOATraderRes>(
            new ProtoOATraderReq { CtidTraderAccountId = request.AccountId },
            historical: false, cancellationToken);
        // The trader record supplies the balance, money digits, broker name, account type and
        // deposit asset used below.
        ProtoOATrader trader = traderResponse.Trader;

        ProtoOAAssetListRes assetResponse = await connection.RequestAsync<ProtoOAAssetListRes>(
            new ProtoOAAssetListReq { CtidTraderAccountId = request.AccountId },
            historical: false, cancellationToken);
        // Asset ids map to their display name when the server sends one, and to their plain name
        // otherwise. ToDictionary throws on a repeated id, which aborts the session start and
        // makes ConnectAsync dispose the connection.
        Dictionary<long, string> assets = assetResponse.Asset
            .ToDictionary(x => x.AssetId, x => x.HasDisplayName
                    ? x.DisplayName
                    : x.Name);

        // 4. The symbols traded on the account: ids, names and how they're priced.
        ProtoOASymbolsListRes symbolsResponse = await connection.RequestAsync<ProtoOASymbolsListRes>(
            new ProtoOASymbolsListReq
            {
                CtidTraderAccountId = request.AccountId,
            }, historical: false, cancellationToken);

        // A symbol is kept unless it carries an explicit Enabled of false; one without the field
        // counts as enabled. Dropped symbols are not found by search and get the id-only contract
        // in GetContract.
        Dictionary<long, ProtoOALightSymbol> symbols = symbolsResponse.Symbol
            .Where(x => !x.HasEnabled || x.Enabled)
            .ToDictionary(x => x.SymbolId);

        // This id string is the account key shown in Accounts and in the log lines.
        string account = request.AccountId.GetId();
        // Without money digits in the record, amounts are scaled with 2 digits, and later events
        // that omit their own digits fall back to this same value.
        uint moneyDigits = trader.HasMoneyDigits ? trader.MoneyDigits : 2;
        // The broker name is empty when absent. It feeds ServerKey, which together with a symbol
        // id forms each instrument key, and it also becomes the contract's exchange.
        string brokerName = trader.HasBrokerName ? trader.BrokerName : string.Empty;

        // The session is built before the categories are read, so it exists even if that read
        // fails. The deposit currency is the deposit asset's name, or empty if the asset list
        // lacks it.
        CtraderSession session = new()
        {
            Connection = connection,
            AccountId = request.AccountId,
            Account = account,
            IsLive = request.IsLive,
            ServerKey = CtraderSymbols.GetServerKey(brokerName, request.IsLive),
            BrokerName = brokerName,
            IsNetting = trader.AccountType == ProtoOAAccountType.Netted,
            MoneyDigits = moneyDigits,
            AccountState = new CtraderAccountState(
                account,
                assets.GetValueOrDefault(trader.DepositAssetId, string.Empty))
            {
                Balance = CtraderUnits.ToMoney(trader.Balance, moneyDigits),
            },
            Symbols = symbols,
            Assets = assets,
        };

        // 5. The symbol categories and the asset classes they belong to. Best effort: a failed read
        //    is logged and the session goes on without them.
        try
        {
            ProtoOASymbolCategoryListRes categories = await connection.RequestAsync<
                    ProtoOASymbolCategoryListRes>(
                    new ProtoOASymbolCategoryListReq { CtidTraderAccountId = request.AccountId },
                    historical: false, cancellationToken);
            // Categories are keyed by id, because GetAssetClass and GetDetailsAsync look them up
            // by a light symbol's category id.
            session.Categories = categories.SymbolCategory.ToDictionary(x => x.Id);

            ProtoOAAssetClassListRes classes = await connection.RequestAsync<ProtoOAAssetClassListRes>(
                new ProtoOAAssetClassListReq { CtidTraderAccountId = request.AccountId },
                historical: false, cancellationToken);
            // Asset classes without an id are skipped, and a missing name becomes empty. Only
            // CtraderRequestException is caught below, so a cancellation or a repeated id still
            // fails the whole start.
            session.AssetClasses = classes.AssetClass
                .Where(x => x.HasId)
                .ToDictionary(x => x.Id, x => x.HasName ? x.Name : string.Empty);
        }
        catch (CtraderRequestException ex)
        {
            // If only the second read fails, the categories read before it stay in the session.
            _logger.LogWarning("cTrader asset classes not read: {Code}", ex.Code);
        }

        // Both handlers capture this session rather than the field, so events from an old
        // connection act only on the session they belong to.
        connection.MessageReceived += message => OnMessage(session, message);
        connection.Closed += error => OnClosed(session, error);

        // The close handler is attached only now, so a close that came before it is acted on here.
        if (!connection.IsOpen)
        {
            OnClosed(session, null);
        }

        return session;
    }

    /// <inheritdoc />
    public async Task DisconnectAsync()
    {
        // Waits without a cancellation token, so a disconnect queued behind a running connect
        // waits for that connect to finish.
        await _connect.WaitAsync();
        try
        {
            await DisconnectCoreAsync();
        }
        finally
        {
            _connect.Release();
        }
    }

    private async Task DisconnectCoreAsync()
    {
        // Taking the session out and nulling the field in one step means a second disconnect finds
        // nothing and returns.
        CtraderSession? session = Interlocked.Exchange(ref _session, null);
        if (session is null)
        {
            return;
        }

        // The session is ended before its connection is disposed, so OnClosed sees it as ended and
        // does not log the close as unexpected.
        session.End();
        await session.Connection.DisposeAsync();
        _logger.LogInformation("cTrader disconnected");
    }

    /// <inheritdoc />
    public async Task<DateTimeOffset> GetServerTimeAsync(CancellationToken cancellationToken = default)
    {
        // The version request only proves that the link answers. The value returned is the
        // injected clock's time, read after the reply. With no open session this throws the
        // not-connected error.
        await GetSession().Connection.RequestAsync<ProtoOAVersionRes>(
            new ProtoOAVersionReq(), historical: false, cancellationToken);

        return _time.GetUtcNow();
    }

    /// <inheritdoc />
    public async Task<IReadOnlyList<CtraderAccountDto>> GetAccountsAsync(
        CtraderAppDto app, string accessToken, CancellationToken cancellationToken = default)
    {
        // Opens a separate short-lived connection on the demo host, authorised as the app only and
        // independent of any session. It is disposed whether the listing succeeds or fails.
        CtraderConnection connection = await OpenAsync("demo.ctraderapi.com", app, cancellationToken);
        try
        {
            ProtoOAGetAccountListByAccessTokenRes response = await connection.RequestAsync<
                    ProtoOAGetAccountListByAccessTokenRes>(
                    new ProtoOAGetAccountListByAccessTokenReq { AccessToken = accessToken },
                    historical: false,
                    cancellationToken);

            // Each listed account is mapped by ToAccount, and an empty listing comes back as an
            // empty list.
            return [.. response.CtidTraderAccount.Select(ToAccount)];
        }
        finally
        {
            await connection.DisposeAsync();
        }
    }

    /// <summary>
    /// IsLive is true only when the field is present and true. A missing trader login becomes null,
    /// and a missing short broker title becomes empty.
    /// </summary>
    internal static CtraderAccountDto ToAccount(ProtoOACtidTraderAccount account)
    {
        return new CtraderAccountDto
        {
            AccountId = (long)account.CtidTraderAccountId,
            IsLive = account is { HasIsLive: true, IsLive: true },
            TraderLogin = account.HasTraderLogin ? account.TraderLogin : null,
            BrokerName = account.HasBrokerTitleShort ? account.BrokerTitleShort : string.Empty,
        };
    }

    /// <summary>
    /// Returns the current session only while its connection reports open; otherwise it throws the
    /// shared not-connected error, so the callers below never act on a closed link.
    /// </summary>
    private CtraderSession GetSession()
    {
        if (_session is not { Connection.IsOpen: true } session)
        {
            throw BrokerErrorHelpers.CreateNotConnected("cTrader");
        }

        return session;
    }

    /// <summary>
    /// Runs on every close of a session's connection. A session already ended returns early.
    /// Otherwise the close is logged, with its exception if one came, and the session is ended.
    /// _session is left set, but GetSession refuses it once the connection no longer reports open.
    /// </summary>
    private void OnClosed(CtraderSession session, Exception? error)
    {
        if (session.Ended.IsCancellationRequested)
        {
            return; // we closed it ourselves
        }

        if (error is null)
        {
            _logger.LogWarning("The cTrader connection closed");
        }
        else
        {
            _logger.LogWarning(error, "The cTrader connection closed");
        }

        session.End();
    }

    /// <summary>
    /// One server message that answers no request: quotes, depth, executions, account updates,
    /// disconnects and errors.
    /// </summary>
    private void OnMessage(CtraderSession session, IMessage message)
    {
        // Messages of any other type match no case and are ignored.
        switch (message)
        {
            case ProtoOASpotEvent spot:
                OnSpot(session, spot);
                break;

            case ProtoOADepthEvent depth:
                OnDepth(session, depth);
                break;

            case ProtoOAExecutionEvent execution:
                OnExecution(session, execution);
                // The execution updates account state first and only then reaches Executions
                // subscribers, so they see the new balance and margin.
                session.Executions.Publish(execution);
                break;

            case ProtoOAOrderErrorEvent orderError:
                _logger.LogWarning("cTrader order error {Code} (order {OrderId})",
                    orderError.ErrorCode, orderError.OrderId);
                session.Executions.Publish(orderError);
                break;

            case ProtoOATraderUpdatedEvent traderUpdated:
                // Account state is written only under AccountLock, and AccountChanged is published
                // after the lock is released.
                lock (session.AccountLock)
                {
                    // The money digits come from the updated record if it has them, and from the
                    // session otherwise.
                    session.AccountState.Balance = CtraderUnits.ToMoney(traderUpdated.Trader.Balance,
                        traderUpdated.Trader.HasMoneyDigits
                            ? traderUpdated.Trader.MoneyDigits
                            : session.MoneyDigits);
                }

                session.AccountChanged.Publish(true);
                break;

            case ProtoOAv1PnLChangeEvent pnl:
                lock (session.AccountLock)
                {
                    // The PnL event's own digits are used, with no fallback to the session's.
                    session.AccountState.UnrealizedPnl = CtraderUnits.ToMoney(pnl.NetUnrealizedPnL,
                        pnl.MoneyDigits);
                }

                session.AccountChanged.Publish(true);
                break;

            case ProtoOAMarginChangedEvent margin:
                lock (session.AccountLock)
                {
                    // Used margin is kept per position id; OnExecution clears an entry when its
                    // position stops being open.
                    session.AccountState.SetUsedMargin((long)margin.PositionId, CtraderUnits.ToMoney((long)margin.UsedMargin,
                        margin.HasMoneyDigits ? margin.MoneyDigits : session.MoneyDigits));
                }

                session.AccountChanged.Publish(true);
                break;

            case ProtoOASymbolChangedEvent changed:
                // Removing the cached full definitions makes the next GetDetailsAsync or
                // GetFullSymbolAsync read them again; the light symbol list is left as it is.
                foreach (long symbolId in changed.SymbolId)
                {
                    session.FullSymbols.TryRemove(symbolId, out _); // re-read on the next use
                }

                break;

            case ProtoOAAccountsTokenInvalidatedEvent tokenWent:
                // The event may list several accounts; only one that names this session's account
                // ends it.
                if (tokenWent.CtidTraderAccountIds.Contains(session.AccountId))
                {
                    _logger.LogWarning("cTrader ended the account's session: the token was invalidated " +
                                        "({Reason})",
                        tokenWent.HasReason ? tokenWent.Reason : "no reason given");
                    // Disposal is not awaited inside the message handler; the resulting close
                    // reaches OnClosed, which logs it and ends the session.
                    _ = session.Connection.DisposeAsync().AsTask(); // the closed handler reports it
                }

                break;

            case ProtoOAClientDisconnectEvent client:
                _logger.LogWarning("cTrader disconnected the app: {Reason}",
                    client.HasReason ? client.Reason : "no reason given");
                // An app-level disconnect ends this session whichever account the event concerns.
                _ = session.Connection.DisposeAsync().AsTask();
                break;

            case ProtoOAAccountDisconnectEvent account:
                if (account.CtidTraderAccountId == session.AccountId)
                {
                    _logger.LogWarning("cTrader ended the account's session");
                    _ = session.Connection.DisposeAsync().AsTask();
                }

                break;

            case ProtoOAErrorRes or ProtoErrorRes:
                // An error that isn't the answer to one of our requests.
                CtraderRequestException? error = CtraderConnection.GetError(message);
                _logger.LogWarning("cTrader error without a request: {Code}", error?.Code);
                break;
        }
    }

    /// <summary>Keeps the account's balance, open positions and used margin in step with an execution.</summary>
    private static void OnExecution(CtraderSession session, ProtoOAExecutionEvent execution)
    {
        lock (session.AccountLock)
        {
            // A closing deal carries the account balance after the close.
            ProtoOAClosePositionDetail? detail = execution.Deal?.ClosePositionDetail;
            if (detail is not null)
            {
                session.AccountState.Balance = CtraderUnits.ToMoney(
                    detail.Balance,
                    detail.HasMoneyDigits ? detail.MoneyDigits : session.MoneyDigits);
            }

            // A deposit or a withdrawal moves the balance, which arrives with this event.
            if (execution.DepositWithdraw is { } movement)
            {
                // If one event has both a closing deal and a deposit or withdrawal, this balance
                // is written last and wins.
                session.AccountState.Balance = CtraderUnits.ToMoney(
                    movement.Balance,
                    movement.HasMoneyDigits ? movement.MoneyDigits : session.MoneyDigits);
            }

            if (execution.Position is { } position)
            {
                // Only the open and closed statuses change the open set; any other status leaves
                // it as it was.
                bool isOpenOrClosed = position.PositionStatus is ProtoOAPositionStatus.PositionStatusOpen
                    or ProtoOAPositionStatus.PositionStatusClosed;
                if (isOpenOrClosed)
                {
                    session.AccountState.SetOpen(position.PositionId,
                        position.PositionStatus == ProtoOAPositionStatus.PositionStatusOpen);
                }

                // A position reported open with used margin stores that margin, scaled by its own
                // digits or the session's. A position reported closed, or open without the field,
                // stores null for its id.
                session.AccountState.SetUsedMargin(position.PositionId, position.PositionStatus
                    == ProtoOAPositionStatus.PositionStatusOpen && position.HasUsedMargin
                    ? CtraderUnits.ToMoney((long)position.UsedMargin,
                        position.HasMoneyDigits ? position.MoneyDigits : session.MoneyDigits)
                    : null);
            }
        }

        // Published on every execution, even one that changed none of the state above.
        session.AccountChanged.Publish(true);
    }

    /// <summary>The one instrument a request names, if it resolves to a symbol of the account.</summary>
    public async Task<IReadOnlyList<ContractDetailsDto>> SearchContractsAsync(
        ContractDto query, CancellationToken cancellationToken = default)
    {
        CtraderSession session = GetSession();
        // TryResolve maps the query to a symbol id of this session; no match gives an empty list
        // rather than an error.
        long? resolved = TryResolve(session, query);
        if (resolved is not { } symbolId)
        {
            return [];
        }

        return await GetDetailsAsync(session, [symbolId], cancellationToken);
    }

    /// <summary>The instruments of the account that match a search.</summary>
    public async Task<IReadOnlyList<ContractDetailsDto>> SearchInstrumentsAsync(
        InstrumentSearchDto query, CancellationToken cancellationToken = default)
    {
        CtraderSession session = GetSession();
        // Find searches the light symbols, with an asset class derived for each symbol from the
        // session's categories.
        IReadOnlyList<long> ids = CtraderSearch.Find(session.Symbols.Values, query,
            symbol => GetAssetClass(session, symbol), 25);
        if (ids.Count == 0)
        {
            return [];
        }

        return await GetDetailsAsync(session, ids, cancellationToken);
    }

    /// <summary>
    /// The full definitions for a set of symbols — read on first use, kept for the session and
    /// dropped again when the server reports a symbol as changed.
    /// </summary>
    private async Task<IReadOnlyList<ContractDetailsDto>> GetDetailsAsync(
        CtraderSession session, IReadOnlyList<long> symbolIds, CancellationToken cancellationToken)
    {
        // One batched read fills the cache for any ids not yet in it.
        await GetFullSymbolsAsync(session, symbolIds, cancellationToken);

        // The UTC date on the injected clock is passed to ToDetails.
        DateOnly today = DateOnly.FromDateTime(_time.GetUtcNow().UtcDateTime);
        List<ContractDetailsDto> result = new(symbolIds.Count);
        foreach (long symbolId in symbolIds)
        {
            // Ids the server did not return are skipped, so the result can be shorter than the
            // request; its order follows symbolIds.
            if (!session.FullSymbols.TryGetValue(symbolId, out var full))
            {
                continue;
            }

            // A symbol missing from the light list still gets details, with no category and an
            // empty asset class.
            var light = session.Symbols.GetValueOrDefault(symbolId);
            var category = light is not null
                ? session.Categories.GetValueOrDefault(light.SymbolCategoryId)
                : null;
            string assetClass = category is not null
                ? session.AssetClasses.GetValueOrDefault(category.AssetClassId, string.Empty)
                : string.Empty;

            result.Add(CtraderSymbols.ToDetails(GetContract(session, symbolId), full, light,
                assetClass, category?.Name ?? string.Empty, today));
        }

        return result;
    }

    /// <summary>
    /// Reads the full definitions of the symbols that aren't in the session already: one request per
    /// call at most.
    /// </summary>
    private static async Task GetFullSymbolsAsync(
        CtraderSession session,
        IReadOnlyList<long> symbolIds,
        CancellationToken cancellationToken)
    {
        // For example, ids 7, 7 and 9 with 9 already cached send one request, for 7 alone.
        List<long> missing = symbolIds
            .Where(x => !session.FullSymbols.ContainsKey(x))
            .Distinct()
            .ToList();
        if (missing.Count == 0)
        {
            return;
        }

        ProtoOASymbolByIdReq request = new() { CtidTraderAccountId = session.AccountId };
        request.SymbolId.AddRange(missing);

        ProtoOASymbolByIdRes response = await session.Connection.RequestAsync<ProtoOASymbolByIdRes>(
            request, historical: false, cancellationToken);
        foreach (ProtoOASymbol full in response.Symbol)
        {
            // Entries are written under the ids in the answer, overwriting any that a concurrent
            // read cached meanwhile.
            session.FullSymbols[full.SymbolId] = full;
        }
    }

    /// <summary>
    /// The single-symbol form, which turns an id the server does not return into a rejected broker
    /// request.
    /// </summary>
    private static async Task<ProtoOASymbol> GetFullSymbolAsync(
        CtraderSession session, long symbolId, CancellationToken cancellationToken)
    {
        await GetFullSymbolsAsync(session, [symbolId], cancellationToken);
        if (!session.FullSymbols.TryGetValue(symbolId, out var full))
        {
            throw new BrokerRequestException(BrokerErrorKind.Rejected,
                $"cTrader doesn't know symbol {symbolId}.");
        }

        return full;
    }

    /// <summary>
    /// A symbol whose category or asset class is unknown passes null, leaving the default to
    /// CtraderSymbols.GetAssetClass.
    /// </summary>
    private static AssetClass GetAssetClass(
        CtraderSession session, ProtoOALightSymbol symbol)
    {
        return CtraderSymbols.GetAssetClass(session.Categories.TryGetValue(
                symbol.SymbolCategoryId, out var category)
            ? session.AssetClasses.GetValueOrDefault(category.AssetClassId)
            : null);
    }

    /// <summary>
    /// The <see cref="ContractDto"/> for a symbol, keyed on the server the symbol is traded on.
    /// </summary>
    private static ContractDto GetContract(
        CtraderSession session, long symbolId)
    {
        if (!session.Symbols.TryGetValue(symbolId, out var symbol))
        {
            // A symbol outside the account's list: only its id is known.
            return new ContractDto
            {
                Broker = BrokerKind.CTrader,
                InstrumentKey = CtraderSymbols.GetInstrumentKey(session.ServerKey, symbolId),
                Symbol = symbolId.ToString(CultureInfo.InvariantCulture),
                SecurityType = CtraderSymbols.Cfd,
                Exchange = session.BrokerName,
            };
        }

        // The quote currency is the quote asset's name, or empty when the symbol has no quote
        // asset or the asset list lacks it.
        return CtraderSymbols.ToContract(symbol, session.ServerKey, session.BrokerName,
            GetAssetClass(session, symbol), symbol.HasQuoteAssetId
                ? session.Assets.GetValueOrDefault(symbol.QuoteAssetId, string.Empty)
                : string.Empty);
    }
}
