/*
 * Shows one contract's heading, a streamed quote and three tabs (basic info, financials, news),
 * and keeps them in step with a link group, the connection and the chosen data sources. A contract
 * can come from a typed ticker, a picked or dropped contract, the link group or saved widget
 * state, and each path ends in SetContract, which cancels the previous contract's work, clears the
 * quote and tabs, starts the details fetch and starts a quote stream when streams are running.
 * Quotes are written by a background enumeration into a LatestValue buffer and drawn on the UI
 * thread by a timer calling FlushQuote. Connection and stream events from the base class retry
 * details and start or stop the quote. The source selection lives in _sourcesOn, is pushed to
 * every tab, and is saved and restored with the widget placement.
 */
using System.Collections.ObjectModel;
using System.ComponentModel;
using CYRINO.App.Helpers;
using CYRINO.App.Stores;
using CYRINO.App.ViewModels;
using CYRINO.App.Workspace;
using CYRINO.Contracts.Constants;
using CYRINO.Contracts.Dtos.Contracts;
using CYRINO.Contracts.Dtos.MarketData;
using CYRINO.Contracts.Dtos.Settings;
using CYRINO.Contracts.Dtos.Widgets;
using CYRINO.Contracts.Enums;
using CYRINO.Contracts.Helpers;
using CYRINO.Contracts.Interfaces.IManagers;
using CYRINO.Contracts.Telemetry;
using CommunityToolkit.Mvvm.ComponentModel;
using Avalonia.Threading;
using Microsoft.Extensions.Logging;

namespace CYRINO.App.Widgets.Overview;

public partial class OverviewViewModel : ConnectedViewModelBase, ILinkable, ITickerTitled, INotifyPropertyChanged, ITickerDropTarget, IWidgetState, IWidgetSources
{
    private readonly IContractManager _contractManager;
    private readonly IMarketDataManager _marketDataManager;
    private readonly LinkGroupStore _linkGroupStore;
    private readonly ISettingsManager _settingsManager;
    private readonly IXAccountManager _xAccountManager;
    private readonly DispatcherTimer _flushTimer;
    /// <summary>
    /// Cached copy of the app setting, changed only on the UI thread in OnAppSettingsChanged and
    /// read by Sources.
    /// </summary>
    private bool _newsFeeds;
    private ContractDto? _contract;
    private ContractDetailsDto? _details;
    /// <summary>
    /// Non-null exactly while a quote subscription runs: StartQuotes refuses a second one while it
    /// is set, and ShowQuote drops quotes when it is null.
    /// </summary>
    private CancellationTokenSource? _quotes;
    /// <summary>
    /// Set only by a details fetch that finished without its load being cancelled, even when IB
    /// returned nothing, so reconnects do not fetch the same contract again.
    /// </summary>
    private bool _detailsLoaded;
    /// <summary>
    /// Starts with every source id selected.
    /// </summary>
    private List<string> _sourcesOn = AllSourceIds.ToList();

    /// <summary>
    /// These eight fields make up QuoteStats: ShowQuote fills their values and ClearQuote puts each
    /// back to "—".
    /// </summary>
    private readonly OverviewField _bid = new OverviewField("Bid", "—", null, "The highest price a buyer is offering right now, × the quantity bid at it.");
    private readonly OverviewField _ask = new OverviewField("Ask", "—", null, "The lowest price a seller is asking right now, × the quantity offered at it.");
    private readonly OverviewField _open = new OverviewField("Open", "—", null, "The price of today's first trade in the regular session.");
    private readonly OverviewField _previousClose = new OverviewField("Prev close", "—", null, "The previous trading day's closing price; the change next to the price is measured from it.");
    private readonly OverviewField _dayRange = new OverviewField("Day range", "—", null, "Today's lowest and highest traded price.");
    private readonly OverviewField _yearRange = new OverviewField("52-week range", "—", null, "The lowest and highest price of the last 52 weeks.");
    private readonly OverviewField _volume = new OverviewField("Volume", "—", null, "How many shares (or contracts) have traded today.");
    private readonly OverviewField _averageVolume = new OverviewField("Avg volume", "—", null, "How many shares (or contracts) trade on an average day, over the last 90 days.");

    /// <summary>
    /// Created already cancelled, so until OnConnected stores the session token any details request
    /// linked to it is cancelled at once.
    /// </summary>
    private CancellationToken _session = new CancellationToken(true);
    /// <summary>
    /// Replaced on every SetContract; its token marks the details fetch and the tab work of the
    /// current contract only.
    /// </summary>
    private CancellationTokenSource _load = new CancellationTokenSource();
    /// <summary>
    /// Replaced by StartQuotes for each subscription; this first buffer is only what FlushQuote
    /// reads before any stream starts.
    /// </summary>
    private LatestValue<QuoteDto> _pendingQuote = new LatestValue<QuoteDto>();

    public OverviewViewModel(
        IContractManager contractManager,
        IMarketDataManager marketDataManager,
        ISharesOutstandingManager sharesOutstandingManager,
        IFinancialsManager financialsManager,
        INewsManager newsManager,
        ISettingsManager settingsManager,
        IXAccountManager xAccountManager,
        IConnectionManager connectionManager,
        LinkGroupStore linkGroupStore,
        DisplayTimeStore displayTime,
        TimeProvider timeProvider,
        ILogger<OverviewViewModel> logger) :
        base(connectionManager, logger)
    {
        _contractManager = contractManager;
        _marketDataManager = marketDataManager;
        _linkGroupStore = linkGroupStore;
        _settingsManager = settingsManager;
        _xAccountManager = xAccountManager;
        // Read once here and kept current through the AppSettingsChanged handler.
        _newsFeeds = settingsManager.GetAppSettings().NewsFeeds;
        settingsManager.AppSettingsChanged += OnAppSettingsChanged;
        xAccountManager.Changed += OnXChanged;

        // Tabs[0], the basic info tab, is the default selection and the fallback in LoadState.
        Tabs = new ObservableCollection<OverviewTabViewModel>
        {
            new BasicInfoTabViewModel(sharesOutstandingManager, timeProvider, Logger),
            new FinancialsTabViewModel(financialsManager, sharesOutstandingManager, Logger),
            new NewsTabViewModel(newsManager, displayTime, Logger)
        };

        foreach (OverviewTabViewModel tab in Tabs)
        {
            // Each tab gets the initial selection before any contract is shown to it.
            tab.OnSourcesChanged(_sourcesOn);
        }

        // Setting SelectedTab runs OnSelectedTabChanged, so the first tab is told it is selected.
        SelectedTab = Tabs[0];

        QuoteStats = [_bid, _ask, _open, _previousClose, _dayRange, _yearRange, _volume, _averageVolume];

        // The link reads the current contract lazily, so it always sees the field as SetContract
        // last left it.
        Link = new ContractLink(linkGroupStore, () => _contract);
        Link.ContractReceived += OnContractReceived;

        TickerEditor = new TickerTitleEditor(
            contractManager,
            () => IsConnected,
            OpenTickerAsync,
            OpenContract);

        // Shows whatever the link group already holds; a null contract leaves the prompt in
        // InfoText.
        SetContract(linkGroupStore.Get(Link.Group));

        // Render the streamed prices at a fixed rate, not at the tick rate.
        _flushTimer = new DispatcherTimer(
            MarketDataConstants.UiFlushInterval,
            DispatcherPriority.Background,
            (_, _) =>
            {
                using (TelemetryScope _ = UiTelemetry.Measure("ui.overview.flush"))
                {
                    FlushQuote();
                }
            });
        // Runs until Dispose stops it.
        _flushTimer.Start();
    }

    public ContractLink Link { get; }

    public TickerTitleEditor TickerEditor { get; }

    public ObservableCollection<OverviewTabViewModel> Tabs { get; }

    public IReadOnlyList<OverviewField> QuoteStats { get; }

    [ObservableProperty]
    public partial string Title { get; set; } = "Overview";

    [ObservableProperty]
    public partial OverviewTabViewModel? SelectedTab { get; set; }

    [ObservableProperty]
    public partial bool HasContract { get; set; }

    [ObservableProperty]
    public partial string? InfoText { get; set; }

    [ObservableProperty]
    public partial string? NameText { get; set; }

    [ObservableProperty]
    public partial string? ListingText { get; set; }

    [ObservableProperty]
    public partial string? DetailsStatus { get; set; }

    [ObservableProperty]
    public partial bool IsLoadingDetails { get; set; }

    [ObservableProperty]
    public partial string PriceText { get; set; } = "—";

    [ObservableProperty]
    public partial string? ChangeText { get; set; }

    [ObservableProperty]
    public partial bool IsUp { get; set; }

    [ObservableProperty]
    public partial bool IsDown { get; set; }

    [ObservableProperty]
    public partial string? QuoteStatus { get; set; }

    // Renders the newest streamed quote. Also on the UI thread, driven by a timer.
    public void FlushQuote()
    {
        // The buffer keeps only the latest value, so ticks that arrive between flushes are skipped
        // and only the newest one is drawn.
        QuoteDto? quote = _pendingQuote.Take();

        if (quote is not null)
        {
            ShowQuote(quote);
        }
    }

    /// <summary>
    /// Rebuilt on every read, so the broker connection, the feeds setting and the X account status
    /// are current each time; SourcesChanged tells readers to read again.
    /// </summary>
    public IReadOnlyList<WidgetSourceDto> Sources =>
    [
        WidgetSourceHelpers.CreateBroker(ActiveBroker, IsConnected),
        WidgetSourceHelpers.CreateSecEdgar(),
        WidgetSourceHelpers.CreateFeeds(_newsFeeds),
        WidgetSourceHelpers.CreateX(_xAccountManager.GetStatus().IsConnected)
    ];

    public IReadOnlyCollection<string> SelectedSources => _sourcesOn;

    public event Action? SourcesChanged;

    public void SetSourceSelected(string id, bool selected)
    {
        // Unknown ids and requests that change nothing return here, so tabs and SourcesChanged
        // only see real changes; selecting "sec" while it is already on does nothing.
        if (!AllSourceIds.Contains(id) || _sourcesOn.Contains(id) == selected)
        {
            return;
        }

        ApplySources(WidgetSourceHelpers.Toggle(Sources, _sourcesOn, id, selected));
    }

    /// <summary>
    /// The full set and order of ids used when loading, saving and validating selections.
    /// </summary>
    private static IReadOnlyList<string> AllSourceIds => ["ibkr", "sec", "lt", "x"];

    private void ApplySources(List<string> sources)
    {
        // The list is replaced, not edited in place, and the same instance is handed to every tab
        // and exposed as SelectedSources.
        _sourcesOn = sources;

        foreach (OverviewTabViewModel tab in Tabs)
        {
            tab.OnSourcesChanged(_sourcesOn);
        }

        SourcesChanged?.Invoke();
    }

    private void OnAppSettingsChanged(AppSettingsDto settings)
    {
        // Posted to the UI thread, so _newsFeeds and the SourcesChanged handlers are only touched
        // there, whichever thread raised the event.
        Dispatcher.UIThread.Post(() =>
        {
            // Only an actual change of the setting raises SourcesChanged.
            if (settings.NewsFeeds != _newsFeeds)
            {
                _newsFeeds = settings.NewsFeeds;
                SourcesChanged?.Invoke();
            }
        });
    }

    private void OnXChanged()
    {
        Dispatcher.UIThread.Post(() => SourcesChanged?.Invoke());
    }

    public void LoadState(WidgetPlacementDto placement)
    {
        List<string> sources = WidgetSourceHelpers.LoadSelection(Sources, placement.Sources, WidgetSourceMode.Single, AllSourceIds);
        // An equal selection is skipped, so tabs are not reset and SourcesChanged is not raised
        // for nothing.
        if (!sources.SequenceEqual(_sourcesOn))
        {
            ApplySources(sources);
        }

        // A saved tab kind that is missing or matches no tab falls back to the first tab.
        SelectedTab = Tabs.FirstOrDefault(x => x.Kind == placement.OverviewTab) ?? Tabs[0];

        ContractDto? contract = placement.OverviewContract;
        // The saved contract is ignored when absent or unresolved, and also when the widget
        // belongs to a link group that already holds a contract: the group's current contract
        // wins. With LinkGroup.None a resolved saved contract is always restored.
        if (contract is null || !ContractHelpers.IsResolved(contract) || (Link.Group != LinkGroup.None && _linkGroupStore.Get(Link.Group) is not null))
        {
            return;
        }

        // SetContract is called directly, not through Show, so the restore happens even when the
        // same instrument is already shown, and it is then offered to the link group.
        SetContract(contract);
        Link.Publish(contract);
    }

    public void SaveState(WidgetPlacementDto placement)
    {
        // A null contract is saved too; LoadState skips it on restore.
        placement.OverviewContract = _contract;
        placement.OverviewTab = SelectedTab?.Kind;
        placement.Sources = WidgetSourceHelpers.SaveSelection(_sourcesOn, AllSourceIds);
    }

    // A ticker typed into the title or dropped on the widget, published to its own link group.
    public async Task OpenTickerAsync(string ticker)
    {
        // Cleared first, so a successful lookup does not leave an earlier error on screen.
        ErrorMessage = null;

        try
        {
            // A failed lookup only sets ErrorMessage; the contract already shown stays.
            ContractDto contract = await _contractManager.ResolveTickerAsync(ticker);

            Show(contract);
        }
        catch (Exception ex)
        {
            Logger.LogCaught(ex, LogLevel.Warning);
            ErrorMessage = ex.ToUserMessage();
        }
    }

    public void OpenContract(ContractDto contract)
    {
        // Recorded in the recent contracts before it is shown.
        _contractManager.AddRecentContract(contract);

        Show(contract);
    }

    // A contract dragged over from another widget.
    public void DropContract(ContractDto contract)
    {
        ErrorMessage = null;

        _contractManager.AddRecentContract(contract);

        Show(contract);
    }

    protected override void OnConnected(CancellationToken session)
    {
        // Stored so details requests are linked to it and end when the session ends.
        _session = session;

        // Retries a contract whose lookup failed before the connection was up.
        _ = LoadDetailsAsync();

        foreach (OverviewTabViewModel tab in Tabs)
        {
            tab.OnConnectionChanged(connected: true);
        }
    }

    protected override void OnDisconnected()
    {
        // The quote stream ends with the connection; "Not connected" is shown only when a contract
        // is on screen.
        StopQuotes();

        if (_contract is not null)
        {
            QuoteStatus = "Not connected";
        }

        // While disconnected, LoadDetailsAsync only sets the "Not connected" status and returns,
        // so this updates the status line of a contract still without details.
        if (!_detailsLoaded)
        {
            _ = LoadDetailsAsync();
        }

        foreach (OverviewTabViewModel tab in Tabs)
        {
            tab.OnConnectionChanged(connected: false);
        }
    }

    protected override void OnStreamsStarted(CancellationToken streams)
    {
        // Does nothing when no contract is loaded or a subscription is already running.
        StartQuotes(streams);
    }

    protected override void OnStreamsStopped()
    {
        StopQuotes();
    }

    public override void Dispose()
    {
        // Unsubscribes, so the managers no longer call into this instance.
        _settingsManager.AppSettingsChanged -= OnAppSettingsChanged;
        _xAccountManager.Changed -= OnXChanged;

        _flushTimer.Stop();

        Link.Dispose();

        StopQuotes();

        // Cancels any details fetch and any tab work still bound to the current contract's load
        // token.
        _load.Cancel();

        foreach (OverviewTabViewModel tab in Tabs)
        {
            tab.Dispose();
        }

        base.Dispose();
    }

    // Loads a contract into the widget and offers it to its link group.
    private void Show(ContractDto contract)
    {
        // The same instrument causes no reset, so picking the shown contract again keeps its
        // details, quote and tabs; it is still published so the link group receives it.
        if (!ContractHelpers.HasSameInstrumentId(contract, _contract))
        {
            SetContract(contract);
        }

        Link.Publish(contract);
    }

    private void OnContractReceived(ContractDto contract)
    {
        // A contract that came from the link group is not published back to it.
        if (!ContractHelpers.HasSameInstrumentId(contract, _contract))
        {
            SetContract(contract);
        }
    }

    // The whole Overview of one contract, with the details fetched for it and the quote streamed with them.
    private void SetContract(ContractDto? contract)
    {
        // A load in progress belongs to the contract being replaced and must not show or cancel the one loaded after it.
        _load.Cancel();
        _load = new CancellationTokenSource();

        // Stopped before _contract changes; with _quotes null, ShowQuote drops any late quote of
        // the old contract.
        StopQuotes();

        _contract = contract;
        _details = null;
        _detailsLoaded = false;

        ErrorMessage = null;

        // ClearQuote reads _contract to decide on "Not connected", so it must follow the
        // assignment above.
        ClearQuote();

        HasContract = contract is not null;

        Title = contract is null ? "Overview" : ContractHelpers.GetDisplayName(contract);
        InfoText = contract is null ? "Pick a contract in a widget of the same link group, type a ticker in the title or drop one here." : null;

        ShowHeading();
        ShowTabs();

        // Fire and forget; the fetch catches its own failures and checks the load token before
        // writing anything.
        _ = LoadDetailsAsync();

        if (!IsStreaming)
        {
            // Without running streams, OnStreamsStarted starts the quote later.
            return;
        }

        // A contract that arrives, or a change of contract, takes a quote too.
        StartQuotes(StreamsToken);
    }

    // The contract IB has details for, with the two lines above the tabs.
    private async Task LoadDetailsAsync()
    {
        // Contract and token are captured before any await, so a result is checked against this
        // call's load token and never written to the next contract.
        ContractDto? contract = _contract;
        CancellationToken load = _load.Token;

        // Reset at the start, so the status of an earlier call does not linger.
        DetailsStatus = null;
        IsLoadingDetails = false;

        if (contract is null || _detailsLoaded)
        {
            return;
        }

        if (!ContractHelpers.IsResolved(contract))
        {
            DetailsStatus = $"{Title} isn't a resolved contract: no details to load.";
            return;
        }

        if (!IsConnected)
        {
            DetailsStatus = "Not connected to IB: the details and the quote load once connected.";
            return;
        }

        using CancellationTokenSource linked = CancellationTokenSource.CreateLinkedTokenSource(load, _session);

        try
        {
            IsLoadingDetails = true;
            DetailsStatus = "Loading details…";

            // The linked token cancels when the contract is replaced or disposed, or when the
            // session ends.
            ContractDetailsDto? details = await _contractManager.GetDetailsAsync(contract, linked.Token);

            // The contract changed during the await: the result is discarded without touching any
            // state.
            if (load.IsCancellationRequested)
            {
                return;
            }

            // Marked loaded even when details are null, so a contract IB does not know is not
            // requested again on every reconnect.
            _detailsLoaded = true;
            _details = details;
            DetailsStatus = details is null ? $"IB has no details for {Title} (contract ID {contract.ConId})." : null;

            ShowHeading();
            ShowTabs();
        }
        catch (OperationCanceledException ex)
        {
            // Only logged; _detailsLoaded stays false, so connection events retry the fetch.
            Logger.LogCancelled(ex);
        }
        catch (Exception ex)
        {
            Logger.LogCaught(ex, LogLevel.Warning);

            if (load.IsCancellationRequested)
            {
                return;
            }

            // Lost when the connection drops: retried on reconnecting.
            DetailsStatus = null;
            ErrorMessage = ex.ToUserMessage();
        }
        finally
        {
            // When the load was cancelled a newer call owns IsLoadingDetails, so it is left alone;
            // a session cancel alone still clears it here.
            if (!load.IsCancellationRequested)
            {
                IsLoadingDetails = false;
            }
        }
    }

    private void ShowHeading()
    {
        ContractDto? contract = _contract;
        if (contract is null)
        {
            NameText = ListingText = null;
            return;
        }

        string? longName = _details?.LongName;
        // Falls back to the symbol when details are not loaded or carry no long name.
        NameText = !string.IsNullOrEmpty(longName) ? longName : contract.Symbol;

        // Blank parts are dropped: with parts "NASDAQ", "" and "Stock" the line reads "NASDAQ ·
        // Stock".
        ListingText = string.Join(" · ", new[]
        {
            ContractHelpers.GetListingExchange(contract),
            contract.Currency,
            OverviewHelpers.GetSecurityTypeName(contract.SecurityType)
        }.Where(x => !string.IsNullOrWhiteSpace(x)));
    }

    // A new contract resets every tab, so one left behind does not keep the old contract's data.
    private void ShowTabs()
    {
        foreach (OverviewTabViewModel tab in Tabs)
        {
            // Tabs get the load token, so their work is cancelled by the next SetContract or by
            // Dispose.
            tab.Show(_contract, _details, _load.Token);
        }
    }

    // One streaming request for the quote, while this is the active tab and a contract is loaded.
    private void StartQuotes(CancellationToken streams)
    {
        ContractDto? contract = _contract;
        // One subscription at a time; SetContract stops the old one before asking for a new one.
        if (contract is null || _quotes is not null)
        {
            return;
        }

        // Linked to the streams token, so both stopping the streams and StopQuotes end the
        // enumeration.
        _quotes = CancellationTokenSource.CreateLinkedTokenSource(streams);
        CancellationToken token = _quotes.Token;

        // This contract's own buffer, so a snapshot from the old one cannot overwrite a fresh widget's quote.
        LatestValue<QuoteDto> pending = _pendingQuote = new LatestValue<QuoteDto>();

        // After a restart for the same contract the last price stays on screen, so "Waiting for a
        // quote…" appears only when no price is shown.
        if (!HasPrice())
        {
            QuoteStatus = "Waiting for a quote…";
        }

        // A task, not a bare async callback: any throw here would be unobserved.
        _ = Task.Run(async () =>
        {
            try
            {
                // ConfigureAwait(false) keeps the enumeration on pool threads; it touches nothing
                // but the captured buffer there.
                await foreach (QuoteDto quote in _marketDataManager.SubscribeQuotesAsync(contract, token, QuoteExtras.AverageVolume, "Overview").ConfigureAwait(false))
                {
                    pending.Set(quote);
                }
            }
            catch (OperationCanceledException ex)
            {
                Logger.LogCancelled(ex);
            }
            catch (Exception ex)
            {
                Logger.LogCaught(ex, LogLevel.Warning);

                string message = ex.ToUserMessage();

                // Posted to the UI thread and checked against the token, so a stream stopped in
                // the meantime does not overwrite the status.
                Dispatcher.UIThread.Post(() =>
                {
                    if (!token.IsCancellationRequested)
                    {
                        QuoteStatus = $"No quote: {message}";
                    }
                });
            }
        }, token);
    }

    private void StopQuotes()
    {
        _quotes?.Cancel();
        _quotes?.Dispose();
        // Set to null so StartQuotes can start again and ShowQuote drops stray flushes.
        _quotes = null;
    }

    private bool HasPrice()
    {
        // Compares against the placeholder ClearQuote writes.
        return PriceText != "—";
    }

    private void ShowQuote(QuoteDto quote)
    {
        // A flush that comes after the stream was stopped is dropped.
        if (_quotes is null)
        {
            return;
        }

        double? price = TickTypeHelpers.GetDisplayPrice(quote);

        PriceText = FormatHelpers.Price(price);

        double? change = TickTypeHelpers.GetChange(quote);
        ChangeText = change is double delta ? $"{FormatHelpers.SignedMoney(delta)} ({FormatHelpers.SignedPercent(TickTypeHelpers.GetChangePercent(quote))})" : null;
        // With a null change both comparisons are false, so neither up nor down is shown.
        IsUp = change > 0;
        IsDown = change < 0;

        // Halted wins over delayed, which wins over a missing price: a quote that is both halted
        // and delayed shows "Halted".
        QuoteStatus = quote.IsHalted ? "Halted" : quote.IsDelayed ? "Delayed" : TickTypeHelpers.HasPrice(quote) ? null : "Waiting for a quote…";

        _bid.Value = FormatSide(quote.Bid, quote.BidSize);
        _ask.Value = FormatSide(quote.Ask, quote.AskSize);

        _open.Value = FormatHelpers.Price(quote.Open);
        _previousClose.Value = FormatHelpers.Price(quote.Close);
        _dayRange.Value = FormatRange(quote.Low, quote.High);
        _yearRange.Value = FormatRange(quote.Week52Low, quote.Week52High);

        _volume.Value = FormatSize(quote.Volume);
        _averageVolume.Value = FormatHelpers.Volume(quote.AverageVolume);

        foreach (OverviewTabViewModel tab in Tabs)
        {
            tab.OnQuote(quote);
        }
    }

    private void ClearQuote()
    {
        PriceText = "—";
        ChangeText = null;
        IsUp = IsDown = false;
        QuoteStatus = _contract is not null && !IsConnected ? "Not connected" : null;

        foreach (OverviewField field in QuoteStats)
        {
            field.Value = "—";
        }

        foreach (OverviewTabViewModel tab in Tabs)
        {
            tab.OnQuote(null);
        }
    }

    // A side with no size shows the price without the size.
    private static string FormatSide(double? price, decimal? size)
    {
        if (price is not double p)
        {
            return "—";
        }

        // A size of 0 or none shows only the price; a size of 200 shows the price, "×" and the
        // formatted size.
        return size is decimal s && s > 0 ? $"{FormatHelpers.Price(p)} × {FormatSize(s)}" : FormatHelpers.Price(p);
    }

    private static string FormatSize(decimal? size)
    {
        // Sizes of 100000 and up use the volume format and smaller ones the quantity format:
        // 250000 uses Volume, 99999 uses Quantity, and a null size fails the comparison and goes
        // to Quantity.
        return size >= 100000 ? FormatHelpers.Volume(size) : FormatHelpers.Quantity(size);
    }

    private static string FormatRange(double? low, double? high)
    {
        // Only when both ends are missing does the range read "—"; with one end missing, that end
        // is formatted from null.
        return low is null && high is null ? "—" : $"{FormatHelpers.Price(low)} – {FormatHelpers.Price(high)}";
    }

    partial void OnSelectedTabChanged(OverviewTabViewModel? oldValue, OverviewTabViewModel? newValue)
    {
        // The old tab is told it lost the selection before the new one is told it has it.
        oldValue?.OnSelected(false);
        newValue?.OnSelected(true);
    }
}
