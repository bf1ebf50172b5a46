using Avalonia.Threading;
using CommunityToolkit.Mvvm.ComponentModel;
using CYRINO.App.Helpers;
using CYRINO.App.Stores;
using CYRINO.App.ViewModels;
using CYRINO.App.Workspace;
using CYRINO.Contracts.Constants;
using CYRINO.Contracts.Dtos.Contracts;
using CYRINO.Contracts.Dtos.MarketDepth;
using CYRINO.Contracts.Enums;
using CYRINO.Contracts.Helpers;
using CYRINO.Contracts.Interfaces.IManagers;
using CYRINO.Contracts.Requests.MarketDepth;
using CYRINO.Contracts.Telemetry;
using Microsoft.Extensions.Logging;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace CYRINO.App.Widgets.Depth;

/// <summary>Level 2 order book.</summary>
public partial class DepthViewModel : ConnectedViewModelBase, ILinkable, ITickerTitled, IWidgetOpenState
{
    private readonly IContractManager _contractManager;
    private readonly IChartManager _chartManager;
    private readonly DepthFeed _feed;

    /// <summary>Repaints the pending book.</summary>
    private readonly DispatcherTimer _flushTimer;

    private ContractDto? _contract;
    /// <summary>
    /// Starts cancelled, so nothing uses a live session before the first connect hands one over.
    /// </summary>
    private CancellationToken _session = new(true);
    private CancellationTokenSource? _volatilityLoad;
    private string _volatilityInstrumentId = "";
    private double? _dailyVolatility;
    private OrderBookDto? _book;
    private bool _isOpen = true;

    /// <summary>The ask ladder, best price at the bottom.</summary>
    public ObservableCollection<DepthLevelViewModel> Asks { get; } = [];

    /// <summary>The bid ladder, best price on the top.</summary>
    public ObservableCollection<DepthLevelViewModel> Bids { get; } = [];

    /// <summary>Gets or sets the widget title.</summary>
    [ObservableProperty]
    public partial string Title { get; set; } = "Depth";

    /// <summary>Gets or sets a value indicating whether aggregated exchange composite depth should replace the order book.</summary>
    [ObservableProperty]
    public partial bool IsSmartDepth { get; set; } = true;

    /// <summary>Gets or sets a value indicating whether the selected contract has a venue that can replace the depth.</summary>
    [ObservableProperty]
    public partial bool CanUseSmartDepth { get; set; } = true;

    /// <summary>Gets a value indicating whether the broker can aggregate another exchange's depth.</summary>
    public bool SupportsSmartDepth => Supports(BrokerCapabilities.SmartDepth);

    /// <summary>Gets or sets the spread and mid line.</summary>
    [ObservableProperty]
    public partial string? SpreadText { get; set; }

    /// <summary>Gets or sets the total visible bid size.</summary>
    [ObservableProperty]
    public partial string? BidTotalText { get; set; }

    /// <summary>Gets or sets the total visible ask size.</summary>
    [ObservableProperty]
    public partial string? AskTotalText { get; set; }

    /// <summary>Gets or sets the bid's share of visible depth, from 0 to 1.</summary>
    [ObservableProperty]
    public partial double BidShare { get; set; } = 0.5;

    /// <summary>Gets or sets a value indicating whether total depth is known.</summary>
    [ObservableProperty]
    public partial bool HasTotals { get; set; }

    /// <summary>Gets or sets the exchange that supplied the shown depth.</summary>
    [ObservableProperty]
    public partial string? SourceText { get; set; }

    /// <summary>Gets or sets the description shown with an empty book.</summary>
    [ObservableProperty]
    public partial string? InfoText { get; set; }

    /// <summary>Gets or sets a value indicating whether a book is being fetched.</summary>
    [ObservableProperty]
    public partial bool IsWaiting { get; set; }

    /// <summary>Raised when the book subscription starts.</summary>
    public event Action? BookStarted;

    /// <summary>Initializes a new instance of the <see cref="DepthViewModel"/> class.</summary>
    public DepthViewModel(
        IMarketDepthManager marketDepthManager,
        IContractManager contractManager,
        IChartManager chartManager,
        IConnectionManager connectionManager,
        LinkGroupStore linkGroupStore,
        ILogger<DepthViewModel> logger) : base(connectionManager, logger)
    {
        _contractManager = contractManager;
        _chartManager = chartManager;
        _feed = new DepthFeed(marketDepthManager, OnFeedError, Logger);

        // The rows are made once and only refilled, so the bound views never see the collections
        // change; 20 matches the rows asked of the feed.
        for (var i = 0; i < 20; i++)
        {
            Asks.Add(new DepthLevelViewModel(false));
            Bids.Add(new DepthLevelViewModel(true));
        }

        Link = new ContractLink(linkGroupStore, () => _contract);
        Link.ContractReceived += OnContractReceived;

        TickerEditor = new TickerTitleEditor(
            contractManager,
            () => IsConnected,
            OpenTickerAsync,
            OpenContract);

        // The link group's current contract is shown straight away, before any link event arrives.
        _contract = linkGroupStore.Get(Link.Group);
        ShowContract();

        // Each push overwrites the last, so only this repaint touches the visual tree
        _flushTimer = new DispatcherTimer(
            MarketDepthConstants.UiFlushInterval,
            DispatcherPriority.Background,
            (_, _) =>
            {
                using var measured = UiTelemetry.Measure("ui.depth.flush");

                // Take empties the slot, so a tick with no new push paints nothing.
                var book = _feed.Pending.Take();
                if (book is not null)
                {
                    ShowBook(book);
                }
            }
        );
        _flushTimer.Start();
    }

    /// <summary>Gets the link to the widget's link group.</summary>
    public ContractLink Link { get; }

    /// <summary>Gets the title editor.</summary>
    public TickerTitleEditor TickerEditor { get; }

    /// <inheritdoc />
    protected override void OnCapabilitiesChanged()
    {
        OnPropertyChanged(nameof(SupportsSmartDepth));
        ShowContract();
    }

    /// <summary>Sets whether the widget's window is open.</summary>
    public void SetOpen(bool isOpen)
    {
        _isOpen = isOpen;
        UpdateFeedOpen();
    }

    /// <inheritdoc />
    protected override void OnShownChanged() => UpdateFeedOpen();

    private void UpdateFeedOpen()
    {
        var active = _isOpen && IsShown;
        // Only a real change clears the book, so repeated open or shown calls keep what is on
        // screen.
        if (active == _feed.IsOpen)
        {
            return;
        }

        // Reopening waits for a fresh book
        _feed.SetOpen(active);

        ClearBook();
        ErrorMessage = null;
        ShowWaiting();
    }

    /// <inheritdoc />
    protected override void OnConnected(CancellationToken session)
    {
        _session = session;
        Restart();
    }

    /// <inheritdoc />
    protected override void OnDisconnected()
    {
        // Passing no request drops the subscription; the old session token is reused since no new
        // one exists yet.
        _feed.Subscribe(null, _session);
        ClearBook();
        IsWaiting = false;
    }

    /// <inheritdoc />
    public override void Dispose()
    {
        // The timer goes first so no flush paints into a widget being torn down.
        _flushTimer.Stop();
        _volatilityLoad?.Cancel();
        Link.Dispose();
        _feed.Dispose();
        base.Dispose();
    }

    /// <summary>Resolves a typed ticker and shows it here only.</summary>
    public async Task OpenTickerAsync(string ticker)
    {
        ErrorMessage = null;

        try
        {
            var contract = await _contractManager.ResolveTickerAsync(ticker);
            // Publishing to the link group as well keeps linked widgets on the typed ticker.
            ShowListing(contract);
        }
        catch (Exception ex)
        {
            LogHelpers.LogCaught(Logger, ex, Microsoft.Extensions.Logging.LogLevel.Warning, nameof(OpenTickerAsync));
            ErrorMessage = ErrorMessageHelpers.ToUserMessage(ex);
        }
    }

    /// <summary>Shows a picked contract here only.</summary>
    public void OpenContract(ContractDto contract)
    {
        _contractManager.AddRecentContract(contract);
        ShowListing(contract);
    }

    private void ShowListing(ContractDto contract)
    {
        OnContractReceived(contract);
        Link.Publish(contract);
    }

    private void OnContractReceived(ContractDto contract)
    {
        var current = _contract;
        // The same listing arriving again, including our own publish echoed back, must not restart
        // the feed and blank the book.
        if (current is not null && ContractHelpers.IsSameListing(current, contract))
        {
            return;
        }

        _contract = contract;
        Restart();
    }

    /// <summary>
    /// Smart depth changes which exchange feeds the book, so the subscription starts over.
    /// </summary>
    partial void OnIsSmartDepthChanged(bool value) => Restart();

    private void ShowContract()
    {
        Title = _contract is null ? "Depth" : ContractHelpers.GetDisplayName(_contract);
        InfoText = _contract is null
            ? "Type a ticker in the title, or pick a contract in a widget of the same link group."
            : null;
        SourceText = null;

        if (_contract is null)
        {
            return;
        }

        // Set before the depth contract is picked, so the toggle reflects whether this contract
        // can use another venue.
        CanUseSmartDepth = OrderBookHelpers.CanUseSmartDepth(_contract, Capabilities);

        var (depthContract, isSmartDepth) = OrderBookHelpers.GetDepthContract(_contract, IsSmartDepth, Capabilities);
        SourceText = OrderBookHelpers.GetSourceText(depthContract, isSmartDepth);
    }

    private void Restart()
    {
        // The old contract's rows are cleared first so they never show under the new title.
        ClearBook();
        ErrorMessage = null;
        ShowContract();

        _feed.Subscribe(_contract is null || !IsConnected
            ? null
            : new SubscribeOrderBookRequest
            {
                Contract = _contract,
                Rows = 20,
                PreferSmartDepth = IsSmartDepth
            },
            _session);

        UpdateVolatility();
        ShowWaiting();
    }

    private void UpdateVolatility()
    {
        // An empty id means no load is held; a different instrument drops the old load and its
        // value.
        if ((_contract is null ? null : ContractHelpers.GetInstrumentId(_contract)) != _volatilityInstrumentId)
        {
            _volatilityLoad?.Cancel();
            _volatilityLoad = null;
            _volatilityInstrumentId = "";
            _dailyVolatility = null;
        }

        // A non-empty id here means a load is running or done for this instrument, so it is not
        // fetched twice.
        if (_contract is null || !IsConnected || _volatilityInstrumentId.Length > 0)
        {
            return;
        }

        var contract = _contract;
        _volatilityInstrumentId = ContractHelpers.GetInstrumentId(contract);

        // Ends with the session, and alone when the contract changes
        var load = CancellationTokenSource.CreateLinkedTokenSource(_session);
        _volatilityLoad = load;

        _ = LoadVolatilityAsync(contract, load);
    }

    private async Task LoadVolatilityAsync(ContractDto contract, CancellationTokenSource load)
    {
        try
        {
            var volatility = await _chartManager.GetDailyVolatilityAsync(contract, load.Token);

            // A newer load or a contract change has replaced this one, so its result is dropped.
            if (_volatilityLoad != load)
            {
                return;
            }

            _dailyVolatility = volatility;

            // Repaints the current book with the heatmap on, when there is one
            var book = _book;
            if (book is not null)
            {
                ShowBook(book);
            }
        }
        catch (Exception ex)
        {
            if (ex is OperationCanceledException)
            {
                LogHelpers.LogCancelled(Logger, ex, nameof(LoadVolatilityAsync));
            }
            else
            {
                LogHelpers.LogCaught(Logger, ex, Microsoft.Extensions.Logging.LogLevel.Debug, nameof(LoadVolatilityAsync));
            }

            // Only the load still current clears the id, so the next restart can try again.
            if (_volatilityLoad != load)
            {
                return;
            }

            _volatilityLoad = null;
            // Resetting the id lets a later restart retry after a failure or cancel.
            _volatilityInstrumentId = "";
        }
    }

    private void ShowWaiting()
    {
        // Waiting shows only while a subscription exists; with none, the empty book is the final
        // state.
        IsWaiting = _feed.IsSubscribed;
        if (_feed.IsSubscribed)
        {
            BookStarted?.Invoke();
        }
    }

    private void OnFeedError(Exception ex, CancellationToken stream)
    {
        // Errors arrive off the UI thread; the stream token drops errors from a subscription that
        // has since been replaced.
        Dispatcher.UIThread.Post(() =>
        {
            if (stream.IsCancellationRequested)
            {
                return;
            }

            IsWaiting = false;
            ErrorMessage = ErrorMessageHelpers.ToUserMessage(ex);
        });
    }

    private void ShowBook(OrderBookDto book)
    {
        IsWaiting = false;
        _book = book;

        var decimals = OrderBookHelpers.GetPriceDecimals(book);
        var bidTotals = OrderBookHelpers.GetCumulativeSizes(book.Bids);
        var askTotals = OrderBookHelpers.GetCumulativeSizes(book.Asks);
        // With both sides empty the largest size is 0, which Fill turns into empty size bars.
        var largest = book.Bids.Concat(book.Asks).Select(level => level.Size).DefaultIfEmpty(0m).Max();

        var (bidShades, askShades) = OrderBookHelpers.GetRowShades(
            book,
            _dailyVolatility,
            0.2);

        // Asks are listed best first; the rows run best last, so they fill in reverse
        for (var row = 0; row < Bids.Count; row++)
        {
            Fill(Bids[row], book.Bids, bidTotals, bidShades, row, decimals, largest);
        }

        for (var row = 0; row < Asks.Count; row++)
        {
            // Book index 0 is the best ask; it goes to the last row, so with 20 rows index 0 fills
            // row 19.
            Fill(Asks[Asks.Count - 1 - row], book.Asks, askTotals, askShades, row, decimals, largest);
        }

        ShowTotals(book);

        // Spread and mid need both sides; a one-sided book shows the ladder without them.
        if (book.Bids.Count == 0 || book.Asks.Count == 0)
        {
            SpreadText = null;
            return;
        }

        var bid = book.Bids[0].Price;
        var ask = book.Asks[0].Price;
        var mid = (bid + ask) / 2;

        // The mid can fall half a step between prices, so it shows a digit more when it
        // does, rather than rounding to one of them
        var midDecimals = Math.Abs(Math.Round(mid, decimals) - mid) < 1e-9
            ? decimals
            : decimals + 1;

        SpreadText = "Spread " + FormatPrice(ask - bid, decimals) + "  ·  Mid " + FormatPrice(mid, midDecimals);
    }

    private static void Fill(
        DepthLevelViewModel row,
        IReadOnlyList<OrderBookLevelDto> side,
        IReadOnlyList<decimal> totals,
        IReadOnlyList<double> shades,
        int index,
        int decimals,
        decimal largest)
    {
        // A book shorter than the ladder leaves the remaining rows blank.
        if (index >= side.Count)
        {
            row.Clear();
            return;
        }

        var level = side[index];
        row.Set(
            FormatPrice(level.Price, decimals),
            FormatSize(level.Size),
            FormatSize(totals[index]),
            level.MarketMaker,
            largest > 0 ? (double)(level.Size / largest) : 0,
            shades[index],
            index == 0
        );
    }

    /// <summary>Shows what each side totals and how much of it is on the bid.</summary>
    private void ShowTotals(OrderBookDto book)
    {
        var (bidTotal, askTotal, bidShare) = OrderBookHelpers.GetSideTotals(book);

        HasTotals = bidShare.HasValue;
        // With no share known the old total texts stay, hidden by HasTotals being false.
        if (bidShare is not { } share)
        {
            return;
        }

        BidShare = share;
        BidTotalText = $"{FormatSize(bidTotal)} · {share:P0}";
        // The ask share is the remainder, so the two percentages always add up to the whole.
        AskTotalText = $"{1 - share:P0} · {FormatSize(askTotal)}";
    }

    private void ClearBook()
    {
        foreach (var level in Asks.Concat(Bids))
        {
            level.Clear();
        }

        _book = null;
        SpreadText = null;
        HasTotals = false;
        BidTotalText = null;
        AskTotalText = null;
        // 0.5 splits the bar evenly while there is no book.
        BidShare = 0.5;
    }

    private static string FormatPrice(double price, int decimals) =>
        price.ToString("#,0." + new string('0', decimals), CultureInfo.CurrentCulture);

    /// <summary>
    /// Sizes from 100,000 up use the volume format, smaller ones the quantity format.
    /// </summary>
    private static string FormatSize(decimal size) =>
        size >= 100_000
            ? FormatHelpers.Volume(size)!
            : FormatHelpers.Quantity(size)!;
}
