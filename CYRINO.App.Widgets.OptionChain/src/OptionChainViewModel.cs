/*
 * Drives an option chain panel for one underlying contract, which it takes from its link group,
 * the ticker editor or the state restore. It loads the expirations, and selecting an expiration
 * loads that chain and shows a window of strikes around the money. Quote streams for the
 * underlying and for each visible call and put write into latest-value slots. A UI timer drains
 * those slots, and the underlying price moves the window and the moneyness shading. `_load` guards
 * the expiration and chain fetches, while `_quotes` and `_rowQuotes` own the streams, so every
 * reload stops quotes before clearing rows. Quick orders are debounced per key, sent on the
 * session token and followed in the background until done.
 */
using Avalonia.Threading;
using CommunityToolkit.Mvvm.ComponentModel;
using CYRINO.App.Helpers;
using CYRINO.App.Stores;
using CYRINO.App.ViewModels;
using CYRINO.App.Workspace;
using CYRINO.Contracts.Constants;
using CYRINO.Contracts.Dtos.Contracts;
using CYRINO.Contracts.Dtos.MarketData;
using CYRINO.Contracts.Dtos.Options;
using CYRINO.Contracts.Dtos.Orders;
using CYRINO.Contracts.Dtos.Settings;
using CYRINO.Contracts.Enums;
using CYRINO.Contracts.Helpers;
using CYRINO.Contracts.Interfaces.IManagers;
using CYRINO.Contracts.Requests.Options;
using CYRINO.Contracts.Telemetry;
using Microsoft.Extensions.Logging;
using System.Collections.Concurrent;
using System.Collections.ObjectModel;

namespace CYRINO.App.Widgets.OptionChain;

public partial class OptionChainViewModel : ConnectedViewModelBase, ILinkable, ITickerTitled, IWidgetState
{
    private readonly IOptionChainManager _optionChainManager;
    private readonly IContractManager _contractManager;
    private readonly IMarketDataManager _marketDataManager;
    private readonly IMessageLogManager _messageLogManager;
    private readonly IOrderManager _orderManager;
    private readonly AccountStore _accountStore;
    private readonly TimeProvider _timeProvider;
    private readonly DisplayTimeStore _displayTime;
    /// <summary>
    /// Started by ShowTradeStatus, and its first tick clears TradeStatus, so each status message
    /// shows for ten seconds.
    /// </summary>
    private readonly DispatcherTimer _tradeStatusTimer;
    private readonly OrderTicketNavigator _orderTicketNavigator;
    /// <summary>
    /// Not readonly because LoadState replaces the whole set from the saved placement.
    /// </summary>
    private HashSet<OptionQuoteColumn> _hiddenColumns;
    /// <summary>
    /// Last click time per quick-order key, which IsRepeatClick compares against the current time
    /// to drop repeat clicks.
    /// </summary>
    private readonly Dictionary<string, DateTimeOffset> _lastQuickOrderClicks;
    /// <summary>
    /// Keys whose PlaceOrderAsync has not returned yet; a second click on the same key is ignored
    /// until then.
    /// </summary>
    private readonly HashSet<string> _quickOrdersInFlight;

    /// <summary>
    /// Token of the current connection; load tokens are linked to it and quick orders are sent with
    /// it.
    /// </summary>
    private CancellationToken _session;
    private ContractDto _underlying;
    /// <summary>
    /// Cancels the running expiration or chain fetch; RestartLoad replaces it for each new fetch.
    /// </summary>
    private CancellationTokenSource _load;
    /// <summary>
    /// Parent of the underlying stream and of every per-row source, so cancelling it stops all
    /// quotes; null while nothing streams.
    /// </summary>
    private CancellationTokenSource _quotes;
    private OptionChainDto _chain;
    private double? _underlyingPrice;
    private double? _impliedVolatility;
    private DateTimeOffset? _expiration;
    /// <summary>
    /// Index into _chain.Strikes of the strike the row window is centred on.
    /// </summary>
    private int _center;
    /// <summary>
    /// Half-width of the window, set only from a valid StrikesAroundAtm, and the value that
    /// SaveState stores.
    /// </summary>
    private int _strikesAround;
    /// <summary>
    /// Forces the next recenter to re-apply the current center after the window width changed, even
    /// when GetRecenterTarget returns null.
    /// </summary>
    private bool _windowResized;
    // Keyed by the long-lived row, with its session of leg quotes.
    private readonly Dictionary<OptionRowViewModel, RowQuotes> _rowQuotes;
    /// <summary>
    /// Set while RecenterAsync runs so that a concurrent call returns at once.
    /// </summary>
    private bool _recentering;
    /// <summary>
    /// Replaced on every StartQuotes, so a stream from an earlier session writes into an orphaned
    /// slot and cannot reach the panel.
    /// </summary>
    private LatestValue<QuoteDto> _underlyingPending;

    /// <summary>
    /// Raised with the at-the-money row once the rows have moved.
    /// </summary>
    public event Action<OptionRowViewModel> Recentered;

    public ContractLink Link { get; }
    public TickerTitleEditor TickerEditor { get; }
    public ObservableCollection<ExpirationTab> Expirations { get; }
    public ObservableCollection<OptionRowViewModel> Rows { get; }

    [ObservableProperty] public partial string Title { get; set; }
    [ObservableProperty] public partial ExpirationTab? SelectedExpiration { get; set; }
    [ObservableProperty] public partial bool IsLoading { get; set; }
    [ObservableProperty] public partial string InfoText { get; set; }
    [ObservableProperty] public partial string TradeStatus { get; set; }
    [ObservableProperty] public partial decimal? QuickOrderQuantity { get; set; }
    [ObservableProperty] public partial decimal? StrikesAroundAtm { get; set; }

    public OptionChainViewModel(
        IOptionChainManager optionChainManager,
        IContractManager contractManager,
        IMarketDataManager marketDataManager,
        IMessageLogManager messageLogManager,
        IOrderManager orderManager,
        IConnectionManager connectionManager,
        AccountStore accountStore,
        LinkGroupStore linkGroupStore,
        OrderTicketNavigator orderTicketNavigator,
        DisplayTimeStore displayTime,
        TimeProvider timeProvider,
        ILogger<OptionChainViewModel> logger) : base(connectionManager, logger)
    {
        _optionChainManager = optionChainManager;
        _contractManager = contractManager;
        _marketDataManager = marketDataManager;
        _messageLogManager = messageLogManager;
        _orderManager = orderManager;
        _accountStore = accountStore;
        _orderTicketNavigator = orderTicketNavigator;
        _displayTime = displayTime;
        _timeProvider = timeProvider;
        _hiddenColumns = OptionChainHelpers.ResolveHiddenColumns(null);
        _lastQuickOrderClicks = [];
        _quickOrdersInFlight = [];
        _rowQuotes = [];
        _underlyingPending = new LatestValue<QuoteDto>();
        Expirations = [];
        // Rows must exist before the two property assignments below, because the quantity change
        // handler iterates Rows.
        Rows = [];
        // Assigning the default runs OnStrikesAroundAtmChanged, which sets _strikesAround; its
        // recenter returns at once because no chain is loaded yet.
        StrikesAroundAtm = OptionChainHelpers.GetStrikesAroundAtmOrDefault(null);
        QuickOrderQuantity = OptionChainHelpers.GetQuickOrderQuantityOrDefault(null);

        Link = new ContractLink(linkGroupStore, GetUnderlying);
        // Contracts published by other widgets in the group arrive through OnContractReceived.
        Link.ContractReceived += OnContractReceived;
        TickerEditor = new TickerTitleEditor(contractManager, GetIsConnected, OpenTickerAsync, OpenContract);

        // Created stopped; ShowTradeStatus starts it.
        _tradeStatusTimer = new DispatcherTimer { Interval = TimeSpan.FromSeconds(10) };
        _tradeStatusTimer.Tick += OnTradeStatusTimerTick;
        // The flush timer is never stored or stopped; at Background priority it drains the pending
        // quotes into the UI every UiFlushInterval.
        new DispatcherTimer(MarketDataConstants.UiFlushInterval, DispatcherPriority.Background, OnFlushTimerTick).Start();

        // Starts from whatever contract the link group already holds. When not connected, the load
        // only sets Title and InfoText, and OnConnected loads again later.
        _underlying = linkGroupStore.Get(Link.Group);
        _ = LoadExpirationsAsync();
    }

    public void LoadState(WidgetPlacementDto placement)
    {
        // Setting StrikesAroundAtm runs its change handler, which resizes the window when the
        // value differs from the current one.
        StrikesAroundAtm = OptionChainHelpers.GetStrikesAroundAtmOrDefault(placement.OptionStrikesAroundAtm);
        QuickOrderQuantity = OptionChainHelpers.GetQuickOrderQuantityOrDefault(placement.OptionQuickOrderQuantity);
        _hiddenColumns = OptionChainHelpers.ResolveHiddenColumns(placement.OptionHiddenColumns);
        // The view re-reads IsColumnShown for every column when this fires.
        ColumnVisibilityChanged?.Invoke();
    }

    public void SaveState(WidgetPlacementDto placement)
    {
        // An invalid quantity is saved as null, and a valid one is cast to int.
        placement.OptionQuickOrderQuantity = OptionChainHelpers.IsValidQuickOrderQuantity(QuickOrderQuantity)
            ? (int)QuickOrderQuantity.Value
            : null;
        placement.OptionHiddenColumns = OptionChainHelpers.ToSavedHiddenColumns(_hiddenColumns);
        // Saves the width in use, not the raw StrikesAroundAtm, which may hold an invalid entry.
        placement.OptionStrikesAroundAtm = _strikesAround;
    }

    public event Action ColumnVisibilityChanged;

    public bool IsColumnShown(OptionQuoteColumn column) => !_hiddenColumns.Contains(column);

    public void SetColumnShown(OptionQuoteColumn column, bool shown)
    {
        // Unknown columns and changes that match the current state are ignored, so the event fires
        // only on a real change.
        if (!OptionChainHelpers.QuoteColumns.Contains(column) || IsColumnShown(column) == shown) return;
        if (shown) _hiddenColumns.Remove(column);
        else _hiddenColumns.Add(column);
        ColumnVisibilityChanged?.Invoke();
    }

    public void OpenOrderTicket(OptionRowViewModel row, string right)
    {
        if (!IsConnected) return;
        var draft = OptionChainHelpers.GetOrderDraft(row.Strike, right, _accountStore.SelectedAccount, QuickOrderQuantity, row.GetQuote(right));
        // GetOrderDraft yields null when no draft can be built for this strike and right, and then
        // no ticket opens.
        if (draft is null) return;
        _orderTicketNavigator.Open(draft);
    }

    protected override void OnConnected(CancellationToken session)
    {
        _session = session;
        // The load that ran while disconnected stopped before fetching, so it is repeated here.
        _ = LoadExpirationsAsync();
    }

    protected override void OnDisconnected()
    {
        CancelLoad();
        StopQuotes();
        // Each row re-reads the IsConnected callback so that its trading controls reflect the
        // disconnect.
        foreach (var row in Rows) row.RefreshTrading();
    }

    /// <summary>
    /// Quotes follow the streams rather than the connection; StartQuotes does nothing until a chain
    /// is shown.
    /// </summary>
    protected override void OnStreamsStarted(CancellationToken streams) => StartQuotes();

    protected override void OnStreamsStopped() => StopQuotes();

    public override void Dispose()
    {
        Link.Dispose();
        CancelLoad();
        StopQuotes();
        base.Dispose();
    }

    public async Task OpenTickerAsync(string ticker)
    {
        ErrorMessage = null;
        try
        {
            // Resolution failures, for example an unknown ticker, surface as ErrorMessage instead
            // of throwing.
            ShowUnderlying(await _contractManager.ResolveTickerAsync(ticker));
        }
        catch (Exception ex)
        {
            LogHelpers.LogCaught(Logger, ex, LogLevel.Warning);
            ErrorMessage = ErrorMessageHelpers.ToUserMessage(ex);
        }
    }

    public void OpenContract(ContractDto contract)
    {
        _contractManager.AddRecentContract(contract);
        ShowUnderlying(contract);
    }

    private void ShowUnderlying(ContractDto contract)
    {
        // Applied locally before publishing. If the same contract comes back through the link, the
        // instrument-id check makes it a no-op.
        OnContractReceived(contract);
        Link.Publish(contract);
    }

    private void OnContractReceived(ContractDto contract)
    {
        // The same instrument arriving again, for example from another widget, does not reload the
        // chain.
        if (ContractHelpers.HasSameInstrumentId(contract, _underlying)) return;
        _underlying = contract;
        _ = LoadExpirationsAsync();
    }

    private async Task LoadExpirationsAsync()
    {
        // Everything shown is cleared before the first await, so an old chain's rows and quotes
        // never outlive a switch of underlying.
        var load = RestartLoad();
        StopQuotes();
        _chain = null;
        Rows.Clear();
        // The null change is ignored by OnSelectedExpirationChanged.
        SelectedExpiration = null;
        Expirations.Clear();
        ErrorMessage = null;

        var contract = _underlying;
        Title = contract is null ? "Option chain" : ContractHelpers.GetDisplayName(contract);

        if (contract is null)
        {
            InfoText = "Pick a stock or index in a widget of the same link group.";
            return;
        }

        if (!ContractHelpers.SupportsOptionChain(contract))
        {
            InfoText = ContractHelpers.GetDisplayName(contract) + " has no option chain.";
            return;
        }

        InfoText = null;

        // InfoText stays empty, and OnConnected reruns this load.
        if (!IsConnected) return;

        IsLoading = true;
        try
        {
            var expirations = await _optionChainManager.GetExpirationsAsync(contract, load);
            var today = _displayTime.Now.Date;
            foreach (var expiration in expirations) Expirations.Add(new ExpirationTab(expiration, today));
            // Selecting the first tab starts LoadChainAsync, which restarts _load and so cancels
            // this method's token; the finally below then leaves IsLoading to the chain load. With
            // no expirations the tab is null, no chain loads, and IsLoading is cleared here.
            SelectedExpiration = Expirations.FirstOrDefault();
        }
        catch (OperationCanceledException ex) { LogHelpers.LogCancelled(Logger, ex); }
        catch (Exception ex)
        {
            LogHelpers.LogCaught(Logger, ex, LogLevel.Warning);
            ErrorMessage = ErrorMessageHelpers.ToUserMessage(ex);
        }
        finally
        {
            // Only the newest load clears IsLoading; a superseded load leaves it to the load that
            // replaced it.
            if (!load.IsCancellationRequested) IsLoading = false;
        }
    }

    private async Task LoadChainAsync(ExpirationTab tab)
    {
        // Read once, so a later underlying switch does not mix into this request; that switch
        // restarts _load and cancels this fetch.
        var contract = _underlying;
        if (contract is null) return;

        var load = RestartLoad();
        StopQuotes();
        _chain = null;
        _impliedVolatility = null;
        // Kept for ApplyMoneyness, which turns it into years to expiration.
        _expiration = OptionChainHelpers.GetExpirationTime(tab.Expiration.Expiration);
        Rows.Clear();
        ErrorMessage = null;
        InfoText = null;
        IsLoading = true;

        try
        {
            var chain = await _optionChainManager.GetChainAsync(new GetOptionChainRequest
            {
                Underlying = contract,
                Expiry = tab.Expiration.Expiration,
                TradingClass = tab.Expiration.TradingClass
            }, load);
            // Set before ShowChain, which reads _chain.
            _chain = chain;
            ShowChain();
        }
        catch (OperationCanceledException ex) { LogHelpers.LogCancelled(Logger, ex); }
        catch (Exception ex)
        {
            LogHelpers.LogCaught(Logger, ex, LogLevel.Warning);
            ErrorMessage = ErrorMessageHelpers.ToUserMessage(ex);
        }
        finally
        {
            if (!load.IsCancellationRequested) IsLoading = false;
        }
    }

    private void ShowChain()
    {
        if (_chain is null) return;
        // Centers on the strike nearest the chain's own underlying price, or on the middle index
        // when none is found; with 40 strikes that is index 20.
        _center = OptionChainHelpers.GetNearestStrikeIndex(_chain.Strikes, _chain.UnderlyingPrice)
                  ?? _chain.Strikes.Count / 2;
        _windowResized = false;
        // The window is inclusive of both first and last.
        var (first, last) = OptionChainHelpers.GetWindow(_chain.Strikes.Count, _center, _strikesAround);
        for (var i = first; i <= last; i++) Rows.Add(CreateRow(_chain.Strikes[i]));
        // This runs the first recenter, which may insert rows before StartQuotes below subscribes
        // the whole window.
        ApplyUnderlyingPrice(_chain.UnderlyingPrice);
        StartQuotes();
    }

    private void StartQuotes()
    {
        // Restarting cancels every earlier stream first, so rows never receive two subscriptions.
        StopQuotes();
        if (_chain is null || !IsStreaming) return;

        _quotes = CancellationTokenSource.CreateLinkedTokenSource(StreamsToken);
        _underlyingPending = new LatestValue<QuoteDto>();
        // The underlying stream also asks for implied volatility, which the 1σ band needs.
        StartQuote(_chain.Underlying, _underlyingPending, _quotes.Token, QuoteExtras.OptionImpliedVolatility);
        foreach (var row in Rows) StartRowQuotes(row, _quotes.Token);
    }

    private OptionRowViewModel CreateRow(OptionStrikeDto strike)
    {
        var row = new OptionRowViewModel(strike, QuickTradeAsync, () => IsConnected, OpenOrderTicket);
        row.SetQuickOrderQuantity(QuickOrderQuantity);
        return row;
    }

    /// <summary>
    /// Sends a one-click order for a quote cell. Invalid quantities show an error, an order that
    /// cannot be built is dropped, and a repeat click within the debounce or while the same key is
    /// still being placed is ignored.
    /// </summary>
    public async Task QuickTradeAsync(OptionRowViewModel row, string right, OptionQuoteColumn column)
    {
        if (!IsConnected) return;
        var quantity = QuickOrderQuantity;
        var quantityError = OptionChainHelpers.GetQuickOrderQuantityError(quantity);
        if (quantityError is not null)
        {
            ErrorMessage = "Order not sent: " + quantityError;
            return;
        }

        var request = OptionChainHelpers.BuildQuickOrder(row.Strike, right, column, _accountStore.SelectedAccount, quantity);
        if (request is null) return;

        var key = OptionChainHelpers.GetQuickOrderKey(request);
        var now = _timeProvider.GetUtcNow();
        if (_quickOrdersInFlight.Contains(key) ||
            OptionChainHelpers.IsRepeatClick(_lastQuickOrderClicks.TryGetValue(key, out var last) ? last : null, now))
        {
            return;
        }

        // Debounce before sending: the click time is recorded before the broker
        // returns an order id.
        _lastQuickOrderClicks[key] = now;
        _quickOrdersInFlight.Add(key);
        var description = OrderHelpers.Describe(request);

        ErrorMessage = null;
        try
        {
            var placed = await _orderManager.PlaceOrderAsync(request, _session);
            ShowTradeStatus($"Order {placed.OrderId} sent: {description}");
            Log(MessageSeverity.Information, $"Order {placed.OrderId} sent: {description}");
            // Watch the order's life in the background.
            _ = FollowQuickOrderAsync(placed, _session);
        }
        catch (OperationCanceledException ex) { LogHelpers.LogCancelled(Logger, ex); }
        catch (Exception ex)
        {
            LogHelpers.LogCaught(Logger, ex, LogLevel.Warning);
            ErrorMessage = "Order not sent: " + ErrorMessageHelpers.ToUserMessage(ex);
            Log(MessageSeverity.Error, ErrorMessage + " (" + description + ")");
        }
        finally
        {
            // Runs on success, failure and cancellation alike, so a failed send never blocks the
            // key; only the debounce time still applies.
            _quickOrdersInFlight.Remove(key);
        }
    }

    /// <summary>
    /// Follows a quick order's statuses, announcing the final one or a rejection.
    /// It runs on the thread the statuses come in on and posts UI changes to the
    /// UI thread.
    /// </summary>
    private async Task FollowQuickOrderAsync(PlacedOrderDto placed, CancellationToken session)
    {
        try
        {
            // ConfigureAwait(false) lets the loop body run off the UI thread, which is why UI
            // changes below are posted.
            await foreach (var status in placed.Statuses.WithCancellation(session).ConfigureAwait(false))
            {
                // Only final statuses are announced; intermediate ones are skipped.
                if (!status.IsDone) continue;
                var fills = $"Order {placed.OrderId} {status.Status}: {FormatHelpers.Quantity(status.Filled)} filled @ {FormatHelpers.FixedPrice(status.AverageFillPrice)}";
                Dispatcher.UIThread.Post(() => ShowTradeStatus(fills));
                Log(MessageSeverity.Information, fills);
            }
        }
        catch (OperationCanceledException ex) { LogHelpers.LogCancelled(Logger, ex); }
        catch (Exception ex)
        {
            LogHelpers.LogCaught(Logger, ex, LogLevel.Warning);
            var message = $"Order {placed.OrderId} rejected: {ErrorMessageHelpers.ToUserMessage(ex)}";
            Dispatcher.UIThread.Post(() => ErrorMessage = message);
            Log(MessageSeverity.Error, message);
        }
    }

    private void ShowTradeStatus(string text)
    {
        TradeStatus = text;
        // Restarting the timer gives each new message the full ten seconds.
        _tradeStatusTimer.Stop();
        _tradeStatusTimer.Start();
    }

    private void Log(MessageSeverity severity, string text) => _messageLogManager.Add(severity, "Orders", text);

    private void StartRowQuotes(OptionRowViewModel row, CancellationToken quotes)
    {
        // Linked to the session source, so StopQuotes cancels every row at once, while
        // RecenterAsync can cancel one leaving row alone.
        var rowQuotes = CancellationTokenSource.CreateLinkedTokenSource(quotes);
        var tasks = new List<Task>(2);
        // A strike missing one side gets a single task.
        if (row.Strike.Call is { } call) tasks.Add(StartQuote(call, row.CallPending, rowQuotes.Token));
        if (row.Strike.Put is { } put) tasks.Add(StartQuote(put, row.PutPending, rowQuotes.Token));
        // Overwrites any previous entry for the row.
        _rowQuotes[row] = new RowQuotes(rowQuotes, tasks);
    }

    /// <summary>
    /// Slides the window of rows to the new center, creating only the rows that
    /// enter and cancelling the quotes of the rows that leave; rows that stay
    /// keep their quotes. The new rows' quotes start once the leaving ones have
    /// ended. A recenter that arrives while one runs is dropped, and the running
    /// one checks again when it finishes.
    /// </summary>
    private async Task RecenterAsync()
    {
        // Captured so that a chain swap during the await below can be detected.
        var chain = _chain;
        if (chain is null || _recentering) return;
        var center = OptionChainHelpers.GetRecenterTarget(chain.Strikes, _center, _underlyingPrice,
            _strikesAround, 3);
        center ??= _windowResized ? _center : null; // A resize re-applies the current center
        if (center is not { } newCenter) return;

        _recentering = true;
        try
        {
            _center = newCenter;
            _windowResized = false;
            var (first, last) = OptionChainHelpers.GetWindow(chain.Strikes.Count, newCenter, _strikesAround);
            // The strikes of the new window in order, each being a row the window should end up
            // with.
            var added = chain.Strikes.Skip(first).Take(last - first + 1).ToList();
            var keep = added.ToHashSet();

            // Rows that leave give up their quotes at once; their tasks are
            // awaited below.
            var leaving = new List<RowQuotes>();
            // Copied with ToList because the loop removes from Rows while iterating.
            foreach (var row in Rows.Where(x => !keep.Contains(x.Strike)).ToList())
            {
                Rows.Remove(row);
                // A row that was never subscribed, for example while not streaming, is just
                // removed.
                if (!_rowQuotes.Remove(row, out var session)) continue;

                session.Cancellation.Cancel();
                leaving.Add(session);
            }

            var inserted = new List<OptionRowViewModel>();
            // Rows now hold the kept strikes in order, and a row is created wherever a position
            // does not match. For example, moving from strikes 10–20 to 12–22 removes 10 and 11,
            // leaving 12–20 in positions 0–8, so positions 9 and 10 receive new rows for 21 and
            // 22.
            for (var i = 0; i < added.Count; i++)
            {
                if (i >= Rows.Count || !ReferenceEquals(Rows[i].Strike, added[i]))
                {
                    var row = CreateRow(added[i]);
                    Rows.Insert(i, row);
                    inserted.Add(row);
                }
            }

            // Recomputes the at-the-money mark and the InfoText count for the new set of rows.
            ApplyMoneyness();

            // Announced after the rows moved.
            var atm = Rows.FirstOrDefault(x => x.IsAtm);
            if (atm is not null) Recentered?.Invoke(atm);

            // The leaving quotes end before the new ones start.
            try { await Task.WhenAll(leaving.SelectMany(x => x.Tasks)); }
            catch (OperationCanceledException ex) { LogHelpers.LogCancelled(Logger, ex); }

            // Disposed only after their tasks ended, so no stream still holds a live source.
            foreach (var session in leaving) session.Cancellation.Dispose();
            // The chain swapped mid-slide: its quotes are already cancelled,
            // and the rows just inserted belong to a dead session.
            if (!ReferenceEquals(_chain, chain) || _quotes is not { IsCancellationRequested: false }) return;

            // Skips rows that moved out again and rows a StartQuotes during the await already
            // subscribed.
            foreach (var row in inserted.Where(x => Rows.Contains(x) && !_rowQuotes.ContainsKey(x)))
                StartRowQuotes(row, _quotes.Token);
        }
        finally
        {
            _recentering = false;
        }

        // The recursion stops once GetRecenterTarget returns null and no resize is pending.
        await RecenterAsync(); // Flushed during the await? Run again to pick that up
    }

    /// <summary>
    /// One row's cancellation source and its call and put stream tasks, up to two.
    /// </summary>
    private sealed record RowQuotes(
        CancellationTokenSource Cancellation,
        IReadOnlyList<Task> Tasks);

    private void FlushUnderlyingPrice()
    {
        if (_chain is null || _underlyingPending.Take() is not { } quote) return;
        // A quote without a display price keeps the previous price, so an IV-only update still
        // applies.
        var price = TickTypeHelpers.GetDisplayPrice(quote) ?? _underlyingPrice;
        // Implied volatility can change at an unchanged price, and the 1σ band
        // reads it.
        if (price == _underlyingPrice && quote.ImpliedVolatility == _impliedVolatility) return;

        _impliedVolatility = quote.ImpliedVolatility;
        ApplyUnderlyingPrice(price);
    }

    /// <summary>
    /// Sets the underlying price, applies the moneyness and recenters the window;
    /// the recenter applies its own moneyness when it moves the rows.
    /// </summary>
    private void ApplyUnderlyingPrice(double? price)
    {
        if (_chain is null) return;
        _underlyingPrice = price;
        ApplyMoneyness();
        _ = RecenterAsync();
    }

    private void ApplyMoneyness()
    {
        if (_chain is null) return;
        var atm = OptionChainHelpers.GetAtmStrike(_chain.Strikes, _underlyingPrice);
        // With no expiration time, years is 0.
        var years = _expiration.HasValue
            ? OptionChainHelpers.GetYearsToExpiration(_expiration.Value, _timeProvider.GetUtcNow())
            : 0;
        var move = OptionChainHelpers.GetExpectedMove(_underlyingPrice, _impliedVolatility, years);
        foreach (var row in Rows) row.SetUnderlyingPrice(_underlyingPrice, atm, move);

        // IV is shown times 100, so 0.25 gives an IV figure of 25 followed by a percent sign.
        var iv = _impliedVolatility is { } v ? " · IV " + FormatHelpers.FixedPrice(v * 100) + "%" : "";
        var band = move is { } m ? " · 1σ ±" + FormatHelpers.FixedPrice(m) : "";
        // For example, "Underlying 100.00 · IV 25.00% · 1σ ±5.00 · 21 of 80 strikes around the
        // money"; the exact digits come from FixedPrice.
        InfoText = $"Underlying {FormatHelpers.FixedPrice(_underlyingPrice)}{iv}{band} · {Rows.Count} of {_chain.Strikes.Count} strikes around the money";
    }

    private CancellationToken RestartLoad()
    {
        CancelLoad();
        // Linked to the session token, so cancelling the session also cancels the fetch.
        _load = CancellationTokenSource.CreateLinkedTokenSource(_session);
        return _load.Token;
    }

    private void CancelLoad()
    {
        _load?.Cancel();
        _load?.Dispose();
        _load = null;
    }

    /// <summary>
    /// Streams quotes into the latest-value slot until cancelled.
    /// </summary>
    private Task StartQuote(
        ContractDto contract,
        LatestValue<QuoteDto> target,
        CancellationToken token,
        QuoteExtras extras = QuoteExtras.None)
        => Task.Run(async () =>
        {
            try
            {
                await foreach (var quote in _marketDataManager
                                   .SubscribeQuotesAsync(contract, token, extras, "Option chain")
                                   .ConfigureAwait(false))
                    target.Set(quote);
            }
            catch (OperationCanceledException ex) { LogHelpers.LogCancelled(Logger, ex); }
            catch (Exception ex)
            {
                // One dead leg mustn't take the panel with it.
                _messageLogManager.Add(MessageSeverity.Warning, "Options",
                    ContractHelpers.GetDisplayName(contract) + ": " + ErrorMessageHelpers.ToUserMessage(ex), ex);
            }
        }, token);

    private void StopQuotes()
    {
        // Cancelling the parent cancels every row source linked to it before they are disposed
        // below; the stream tasks are not awaited.
        _quotes?.Cancel();
        _quotes?.Dispose();
        _quotes = null;
        foreach (var session in _rowQuotes.Values) session.Cancellation.Dispose();
        _rowQuotes.Clear();
    }

    partial void OnSelectedExpirationChanged(ExpirationTab? value)
    {
        // Null comes from the reset in LoadExpirationsAsync and loads nothing.
        if (value is not null) _ = LoadChainAsync(value);
    }

    partial void OnQuickOrderQuantityChanged(decimal? value)
    {
        // Rows created later pick up the quantity in CreateRow.
        foreach (var row in Rows)
            row.SetQuickOrderQuantity(value);
    }

    partial void OnStrikesAroundAtmChanged(decimal? value)
    {
        // Invalid or unchanged values are ignored; the decimal is truncated to int.
        if (!OptionChainHelpers.IsValidStrikesAroundAtm(value) || (int)value!.Value == _strikesAround) return;
        _strikesAround = (int)value.Value;
        // Marks a resize so that the recenter re-applies the current center even when the price
        // has not moved.
        _windowResized = true;
        _ = RecenterAsync();
    }

    private void OnTradeStatusTimerTick(object sender, EventArgs e)
    {
        // One-shot: stopping here keeps the timer from clearing a later message early.
        _tradeStatusTimer.Stop();
        TradeStatus = null;
    }

    private ContractDto GetUnderlying() => _underlying;

    private bool GetIsConnected() => IsConnected;

    private void OnFlushTimerTick(object sender, EventArgs e)
    {
        using var scope = UiTelemetry.Measure("ui.optionChain.flush");
        // The underlying runs first, so rows a recenter inserts are flushed in the same tick.
        FlushUnderlyingPrice();
        foreach (var row in Rows) row.Flush();
    }
}
