/*
 * Runs a news widget that turns the current mode (a linked contract, all providers, or an archive
 * search) and the chip selection into one feed session: it fetches a page of history, then streams
 * live headlines, and shows the chosen headline's article in a reading pane. Every accepted
 * headline is kept in _all, with _keys and _stories used for deduplication. Rows is the filtered,
 * time-ordered view built from _all, and RebuildRows recreates it whenever a filter changes. Each
 * feed runs under its own CancellationTokenSource in _feed, linked to _lifetime. StartFeed cancels
 * the previous session and clears the headlines, and every async step checks its own token before
 * writing state, so results from a superseded session are dropped. Providers must be loaded before
 * a feed can start: StartFeed calls LoadProvidersAsync and returns, and a successful
 * LoadProvidersAsync calls StartFeed again.
 */
using System.Collections.Concurrent;
using System.Collections.ObjectModel;
using System.ComponentModel;
using Avalonia.Threading;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using CYRINO.App.Helpers;
using CYRINO.App.Stores;
using CYRINO.App.ViewModels;
using CYRINO.App.Workspace;
using CYRINO.Contracts.Constants;
using CYRINO.Contracts.Dtos.Contracts;
using CYRINO.Contracts.Dtos.News;
using CYRINO.Contracts.Dtos.Settings;
using CYRINO.Contracts.Dtos.Widgets;
using CYRINO.Contracts.Dtos.X;
using CYRINO.Contracts.Enums;
using CYRINO.Contracts.Helpers;
using CYRINO.Contracts.Interfaces.IManagers;
using CYRINO.Contracts.Requests.News;
using Microsoft.Extensions.Logging;

namespace CYRINO.App.Widgets.News;

public partial class NewsViewModel : ConnectedViewModelBase, ILinkable, IWidgetState, ITickerTitled, IWidgetSources
{
    /// <summary>
    /// The sources the user can switch on and off. SetSourceSelected rebuilds _sourcesOn in this
    /// order, and IsSourceOn treats any source id outside this list as always on.
    /// </summary>
    private static readonly IReadOnlyList<string> SourceIds = ["ibkr", "lt", "x"];

    public ObservableCollection<NewsProviderChip> Providers { get; } = new();
    public ObservableCollection<NewsRowViewModel> Rows { get; } = new();

    public ContractLink Link { get; }
    public TickerTitleEditor TickerEditor { get; }

    /// <summary>
    /// Cancelled only in Dispose. Feed and article sessions are linked to it, and provider loads
    /// and ticker resolves use its token, so disposing stops all of them.
    /// </summary>
    private readonly CancellationTokenSource _lifetime = new();
    /// <summary>
    /// Every accepted headline, whatever the filters. The code treats the last entry as the oldest:
    /// LoadOlderAsync uses its Time as the Before cursor, and trimming removes it first.
    /// </summary>
    private readonly List<NewsHeadlineDto> _all = new();
    /// <summary>
    /// Keys of the headlines in _all, so AddHeadline can reject a headline that arrives twice from
    /// history, live or an older page.
    /// </summary>
    private readonly HashSet<string> _keys = [];
    /// <summary>
    /// Story entries grouped by a string key, each holding a time and a headline key.
    /// NewsHelpers.IsRepeatedStory checks them and ForgetStory removes them; they are cleared
    /// together with _all and _keys.
    /// </summary>
    private readonly Dictionary<string, List<(DateTimeOffset Time, string Key)>> _stories = new();
    /// <summary>
    /// Filled on a worker thread by StartLive and drained on the UI thread by FlushIncoming. Each
    /// item carries the token of the feed that produced it, so headlines from a cancelled feed can
    /// be dropped.
    /// </summary>
    private readonly ConcurrentQueue<(CancellationToken Feed, NewsHeadlineDto Headline)> _incoming = new();
    private readonly INewsManager _newsManager;
    private readonly IContractManager _contractManager;
    private readonly INewsTickerManager _tickerManager;
    private readonly INewsAlertManager _alertManager;
    private readonly ISettingsManager _settingsManager;
    private readonly IXAccountManager _xAccountManager;
    private readonly SettingsNavigator _settingsNavigator;
    private readonly DisplayTimeStore _displayTime;
    private readonly TimeProvider _timeProvider;
    private readonly ZonedText _articleMeta;
    private ContractDto? _contract;
    /// <summary>
    /// The running feed session, or null when stopped. LoadOlderAsync captures it so it can tell
    /// whether its page still belongs to the current feed.
    /// </summary>
    private CancellationTokenSource? _feed;
    /// <summary>
    /// The pending debounce of RestartSoon. Each new request cancels the previous one, so a burst
    /// of changes leads to a single restart.
    /// </summary>
    private CancellationTokenSource? _restart;
    /// <summary>
    /// The session of the article being loaded. CancelArticle ends it whenever another row is
    /// chosen or the selection is cleared.
    /// </summary>
    private CancellationTokenSource? _article;
    /// <summary>
    /// One one-shot timer for the earliest moment a row stops being recent. _recentDue holds that
    /// moment so StartRecentTimer can keep the earliest.
    /// </summary>
    private ITimer? _recentTimer;
    private DateTimeOffset? _recentDue;
    /// <summary>
    /// A binary article kept so that SaveDocument can write it out. It is reset whenever another
    /// article starts loading.
    /// </summary>
    private NewsArticleDto? _document;
    /// <summary>
    /// Key of the row whose article is shown or loading. Selection and reader-pane handlers compare
    /// against it so the same article is not fetched twice.
    /// </summary>
    private string? _articleKey;
    /// <summary>
    /// The persisted provider selection, read by LoadState and written by SaveState. OnChipChanged
    /// merges chip clicks into it, and ApplySavedSelection applies it to freshly loaded chips.
    /// </summary>
    private List<string>? _savedProviders;
    private List<string> _sourcesOn = SourceIds.ToList();
    private bool _newsFeeds;
    /// <summary>
    /// Snapshot from GetXProvidersKey. OnXChanged reloads providers only when a new snapshot
    /// differs from this one.
    /// </summary>
    private string _xProvidersKey;
    /// <summary>
    /// Providers of the running feed. LoadOlderAsync reuses them so older pages come from the same
    /// set as the first page, for example only the broad-tape subset in All mode.
    /// </summary>
    private List<NewsProviderDto> _feedProviders = new();
    private bool _hasMore;
    /// <summary>
    /// Set while ApplySavedSelection changes chips, so OnChipChanged does not treat those changes
    /// as user clicks.
    /// </summary>
    private bool _applyingSelection;
    private bool _loadingProviders;
    private bool _providersLoaded;
    /// <summary>
    /// Incremented by each LoadProvidersAsync call. A call whose version is no longer current when
    /// its await returns discards its result, so only the latest load fills the chips.
    /// </summary>
    private int _providersVersion;
    /// <summary>
    /// Is 1 while a FlushIncoming call is posted but has not yet run. It is swapped with
    /// Interlocked because the worker thread and the UI thread both touch it.
    /// </summary>
    private int _flushQueued;

    public NewsViewModel(INewsManager newsManager, IContractManager contractManager, INewsTickerManager tickerManager, IConnectionManager connectionManager, INewsAlertManager alertManager, ISettingsManager settingsManager, IXAccountManager xAccountManager, LinkGroupStore linkGroupStore, DisplayTimeStore displayTime, TimeProvider timeProvider, SettingsNavigator settingsNavigator, ILogger<NewsViewModel> logger)
        : base(connectionManager, logger)
    {
        _newsManager = newsManager;
        _contractManager = contractManager;
        _tickerManager = tickerManager;
        _alertManager = alertManager;
        _settingsManager = settingsManager;
        _xAccountManager = xAccountManager;
        _settingsNavigator = settingsNavigator;
        _displayTime = displayTime;
        _timeProvider = timeProvider;
        // ZonedText keeps the formatting function given to Set. OnZoneChanged calls Rebuild, which
        // re-runs that function so the article time follows the display zone.
        _articleMeta = new ZonedText(x => ArticleMeta = x ?? string.Empty);
        displayTime.ZoneChanged += OnZoneChanged;
        alertManager.RulesChanged += OnAlertRulesChanged;
        settingsManager.AppSettingsChanged += OnSettingsChanged;
        _newsFeeds = settingsManager.GetAppSettings().NewsFeeds;
        _xProvidersKey = GetXProvidersKey();
        xAccountManager.Changed += OnXChanged;
        Link = new ContractLink(linkGroupStore, () => _contract);
        Link.ContractReceived += OnContractReceived;
        TickerEditor = new TickerTitleEditor(contractManager, () => IsConnected, OpenTickerAsync, OpenContract);
        // The first contract comes from the link group's current value, so a new widget opens on
        // whatever its group already shows.
        _contract = linkGroupStore.Get(Link.Group);
        UpdateTitle();
        // Loading is posted rather than started here, so LoadState can run first. If LoadState
        // already started a load through StartFeed, the flags stop a second one.
        Dispatcher.UIThread.Post(() =>
        {
            if (!_loadingProviders && !_providersLoaded)
            {
                LoadProvidersAsync();
            }
        });
    }

    /// <summary>
    /// Changing Mode runs OnModeChanged, which restarts the feed; assigning the value it already
    /// has does nothing.
    /// </summary>
    [ObservableProperty, NotifyPropertyChangedFor(nameof(IsLinkedMode), nameof(IsAllMode), nameof(IsSearchMode), nameof(FilterPlaceholder))]
    public partial NewsMode Mode { get; set; }

    /// <summary>
    /// These behave like radio buttons. Unchecking one does not change Mode, so the three
    /// notifications push the UI back to the current mode.
    /// </summary>
    public bool IsLinkedMode { get => Mode == NewsMode.Linked; set => SetMode(value, NewsMode.Linked); }
    public bool IsAllMode { get => Mode == NewsMode.All; set => SetMode(value, NewsMode.All); }
    public bool IsSearchMode { get => Mode == NewsMode.Search; set => SetMode(value, NewsMode.Search); }

    /// <summary>
    /// In Search mode FilterText is the archive query (see OnFilterTextChanged). In the other modes
    /// it filters the loaded headlines locally.
    /// </summary>
    public string FilterPlaceholder => Mode == NewsMode.Search ? "Search the news archive" : "Filter headlines";

    [ObservableProperty]
    public partial string Title { get; set; } = "News";

    [ObservableProperty, NotifyPropertyChangedFor(nameof(ReaderToggleTip))]
    public partial bool IsReaderOpen { get; set; } = true;

    public string ReaderToggleTip => IsReaderOpen
        ? "Hide the reading pane: the headlines take the whole width"
        : "Show the reading pane (or double-click a headline)";

    [ObservableProperty]
    public partial string? FilterText { get; set; }

    [ObservableProperty]
    public partial bool OnlyMatches { get; set; }

    /// <summary>
    /// Defaults to 13, and SaveState stores null for 13. The two commands disable at 10 and 20, and
    /// ClampFontSize is applied to every step.
    /// </summary>
    [ObservableProperty, NotifyPropertyChangedFor(nameof(TimeFontSize), nameof(ArticleTitleFontSize), nameof(ArticleLineHeight), nameof(DecreaseFontSizeTip), nameof(IncreaseFontSizeTip)), NotifyCanExecuteChangedFor(nameof(DecreaseFontSizeCommand), nameof(IncreaseFontSizeCommand))]
    public partial int FontSize { get; set; } = 13;

    public int TimeFontSize => FontSize - 1;
    public int ArticleTitleFontSize => FontSize + 1;
    /// <summary>
    /// Line height scales by 19/13. For example 13 gives 19, 16 gives round(23.38) = 23, and 10
    /// gives round(14.62) = 15.
    /// </summary>
    public double ArticleLineHeight => Math.Round(FontSize * 19d / 13d);
    public string DecreaseFontSizeTip => $"Smaller text (now {FontSize})";
    public string IncreaseFontSizeTip => $"Larger text (now {FontSize})";

    [CommunityToolkit.Mvvm.ComponentModel.ObservableProperty, CommunityToolkit.Mvvm.ComponentModel.NotifyPropertyChangedFor(nameof(HasArticle))]
    public partial NewsRowViewModel? SelectedRow { get; set; }

    [ObservableProperty]
    public partial string? InfoText { get; set; }

    [ObservableProperty]
    public partial bool IsLoading { get; set; }

    [ObservableProperty]
    public partial bool IsLive { get; set; }

    [ObservableProperty, NotifyCanExecuteChangedFor(nameof(LoadOlderCommand))]
    public partial bool CanLoadOlder { get; set; }

    [ObservableProperty]
    public partial bool IsLoadingOlder { get; set; }

    public bool HasArticle => SelectedRow is not null;

    [ObservableProperty]
    public partial string ArticleTitle { get; set; } = string.Empty;

    [CommunityToolkit.Mvvm.ComponentModel.ObservableProperty]
    public partial string ArticleMeta { get; set; } = string.Empty;

    [CommunityToolkit.Mvvm.ComponentModel.ObservableProperty]
    public partial string ArticleText { get; set; } = string.Empty;

    [CommunityToolkit.Mvvm.ComponentModel.ObservableProperty]
    public partial NewsTickerStrip? ArticleTickers { get; set; }

    [CommunityToolkit.Mvvm.ComponentModel.ObservableProperty]
    public partial bool IsArticleLoading { get; set; }

    [CommunityToolkit.Mvvm.ComponentModel.ObservableProperty]
    public partial bool IsArticleDocument { get; set; }

    [CommunityToolkit.Mvvm.ComponentModel.ObservableProperty]
    public partial string? ArticleError { get; set; }

    [CommunityToolkit.Mvvm.ComponentModel.ObservableProperty, NotifyPropertyChangedFor(nameof(HasArticleUrl))]
    public partial string? ArticleUrl { get; set; }

    public bool HasArticleUrl => !string.IsNullOrEmpty(ArticleUrl);

    [CommunityToolkit.Mvvm.ComponentModel.ObservableProperty, CommunityToolkit.Mvvm.ComponentModel.NotifyPropertyChangedFor(nameof(HasXStatus))]
    public partial string? XStatusText { get; set; }

    public bool HasXStatus => !string.IsNullOrEmpty(XStatusText);

    [ObservableProperty]
    public partial bool IsXStatusProblem { get; set; }

    [CommunityToolkit.Mvvm.ComponentModel.ObservableProperty]
    public partial string XSettingsText { get; set; } = "Connect X…";

    /// <summary>
    /// Built again on each read, so after SourcesChanged it reflects the current connection, feed
    /// setting and X status. The broker entry counts as available only when connected and the
    /// broker supports news.
    /// </summary>
    public IReadOnlyList<WidgetSourceDto> Sources => new[]
    {
        WidgetSourceHelpers.CreateBroker(ActiveBroker, IsConnected && Supports(BrokerCapabilities.News), false, BrokerCapabilityHelpers.GetUnavailableText(ActiveBroker, Capabilities, BrokerCapabilities.News)),
        WidgetSourceHelpers.CreateFeeds(_newsFeeds),
        WidgetSourceHelpers.CreateX(_xAccountManager.GetStatus().IsConnected)
    };

    public IReadOnlyCollection<string> SelectedSources => _sourcesOn;

    public event Action? SourcesChanged;

    /// <summary>
    /// Ignores unknown ids and requests that change nothing. The list is rebuilt in SourceIds
    /// order: with ["ibkr", "x"] on, selecting "lt" gives ["ibkr", "lt", "x"]. The chips are
    /// updated at once, but the feed restarts only after ProviderChangeDelay.
    /// </summary>
    public void SetSourceSelected(string id, bool selected)
    {
        if (!SourceIds.Contains(id) || _sourcesOn.Contains(id) == selected)
        {
            return;
        }

        _sourcesOn = SourceIds.Where(x => x == id ? selected : _sourcesOn.Contains(x)).ToList();
        ApplySources();
        RestartSoon(NewsConstants.ProviderChangeDelay);
    }

    /// <summary>
    /// The saved provider selection is applied now if chips already exist. Otherwise
    /// LoadProvidersAsync applies it once the providers arrive.
    /// </summary>
    public void LoadState(WidgetPlacementDto placement)
    {
        _savedProviders = placement.NewsProviders?.ToList();
        _sourcesOn = WidgetSourceHelpers.LoadSelection(Sources, placement.Sources, WidgetSourceMode.Multiple, SourceIds);
        ApplySources();
        if (Providers.Count > 0)
        {
            ApplySavedSelection();
        }

        OnlyMatches = placement.NewsOnlyMatches ?? false;
        FontSize = NewsHelpers.ClampFontSize(placement.NewsFontSize);
        IsReaderOpen = !(placement.NewsReaderHidden ?? false);
        // An unknown stored enum value falls back to Linked. Either branch starts exactly one
        // feed: changing Mode starts it through OnModeChanged, and the else starts it directly.
        var mode = placement.NewsMode ?? NewsMode.Linked;
        var next = Enum.IsDefined(mode) ? mode : NewsMode.Linked;
        if (next != Mode)
        {
            Mode = next;
        }
        else
        {
            StartFeed();
        }
    }

    /// <summary>
    /// Values equal to their defaults (not only matches, font size 13, reader open) are stored as
    /// null, so only departures from the defaults are saved.
    /// </summary>
    public void SaveState(WidgetPlacementDto placement)
    {
        placement.NewsMode = Mode;
        placement.Sources = WidgetSourceHelpers.SaveSelection(_sourcesOn, SourceIds.ToArray());
        placement.NewsProviders = _savedProviders?.ToList();
        placement.NewsOnlyMatches = OnlyMatches ? true : null;
        placement.NewsFontSize = FontSize == 13 ? null : FontSize;
        placement.NewsReaderHidden = IsReaderOpen ? null : true;
    }

    [RelayCommand]
    private void ToggleReader() => IsReaderOpen = !IsReaderOpen;

    /// <summary>
    /// Selection comes first. If the reader is closed, OnSelectedRowChanged does not load, and
    /// opening the reader then loads the article. If the reader is already open, the selection
    /// loads it and the second assignment changes nothing.
    /// </summary>
    public void OpenRow(NewsRowViewModel row)
    {
        SelectedRow = row;
        IsReaderOpen = true;
    }

    [RelayCommand(CanExecute = nameof(CanDecreaseFontSize))]
    private void DecreaseFontSize() => FontSize = NewsHelpers.ClampFontSize(FontSize - 1);

    private bool CanDecreaseFontSize() => FontSize > 10;

    [RelayCommand(CanExecute = nameof(CanIncreaseFontSize))]
    private void IncreaseFontSize() => FontSize = NewsHelpers.ClampFontSize(FontSize + 1);

    private bool CanIncreaseFontSize() => FontSize < 20;

    /// <summary>
    /// Decodes the kept binary article and writes it to the temp directory under a name built from
    /// the headline and bytes, returning the path. Returns null when no document is kept or writing
    /// fails; a failure is shown in ArticleError. The file is not removed here.
    /// </summary>
    public string? SaveDocument()
    {
        var document = _document;
        var row = SelectedRow;
        if (document is null || row is null)
        {
            return null;
        }

        try
        {
            var bytes = NewsHelpers.DecodeBinary(document);
            var path = Path.Combine(Path.GetTempPath(), NewsHelpers.GetDocumentFileName(row.Headline, bytes));
            File.WriteAllBytes(path, bytes);
            return path;
        }
        catch (Exception ex) when (ex is FormatException or IOException or UnauthorizedAccessException)
        {
            LogHelpers.LogCaught(Logger, ex, LogLevel.Warning, nameof(SaveDocument));
            ArticleError = ex.Message;
            return null;
        }
    }

    public void ShowDocumentError(string message, Exception? error = null)
    {
        if (error is not null)
        {
            LogHelpers.LogCaught(Logger, error, LogLevel.Warning, nameof(ShowDocumentError));
        }

        ArticleError = message;
    }

    /// <summary>
    /// When offline, the ticker becomes a local stock contract in USD that is not published to the
    /// link group. When connected, it is resolved and published, and a resolve failure ends up in
    /// ErrorMessage.
    /// </summary>
    public async Task OpenTickerAsync(string ticker)
    {
        ErrorMessage = null;
        if (!IsConnected)
        {
            ShowContract(new ContractDto { Symbol = ticker, SecurityType = "STK", Currency = "USD" }, publish: false);
            return;
        }

        try
        {
            var contract = await _contractManager.ResolveTickerAsync(ticker);
            ShowContract(contract, publish: true);
        }
        catch (Exception ex)
        {
            LogHelpers.LogCaught(Logger, ex, LogLevel.Warning, nameof(OpenTickerAsync));
            ErrorMessage = ErrorMessageHelpers.ToUserMessage(ex);
        }
    }

    /// <summary>
    /// In Linked mode the widget switches to the ticker's news. In All or Search mode the ticker is
    /// only remembered and sent to the link group, and the running feed keeps going.
    /// </summary>
    public void ShowTicker(ContractDto contract)
    {
        if (Mode == NewsMode.Linked)
        {
            ShowContract(contract);
            return;
        }

        _contract = contract;
        Link.Publish(contract);
    }

    public void OpenContract(ContractDto contract)
    {
        _contractManager.AddRecentContract(contract);
        ShowContract(contract, publish: true);
    }

    /// <summary>
    /// Events are unsubscribed first so no handler posts new work. Then every session and the timer
    /// are stopped, and cancelling _lifetime ends any provider load or ticker resolve still
    /// running.
    /// </summary>
    public override void Dispose()
    {
        _displayTime.ZoneChanged -= OnZoneChanged;
        _alertManager.RulesChanged -= OnAlertRulesChanged;
        _settingsManager.AppSettingsChanged -= OnSettingsChanged;
        _xAccountManager.Changed -= OnXChanged;
        Link.Dispose();
        StopFeed();
        CancelArticle();
        StopRecentTimer();
        _restart?.Cancel();
        _lifetime.Cancel();
        base.Dispose();
    }

    private void SetMode(bool on, NewsMode mode)
    {
        if (on)
        {
            Mode = mode;
        }
        else
        {
            OnPropertyChanged(nameof(IsLinkedMode));
            OnPropertyChanged(nameof(IsAllMode));
            OnPropertyChanged(nameof(IsSearchMode));
        }
    }

    /// <summary>
    /// Chips receive the new mode, and the title, feed and X status are refreshed, because each of
    /// them depends on the mode.
    /// </summary>
    partial void OnModeChanged(NewsMode value)
    {
        foreach (var chip in Providers)
        {
            chip.Mode = value;
        }

        UpdateTitle();
        StartFeed();
        UpdateXStatus();
    }

    partial void OnFilterTextChanged(string? value)
    {
        // Each keystroke in Search mode would query the archive, so the restart is debounced by
        // SearchDelay. Other modes filter the loaded rows locally at once.
        if (Mode == NewsMode.Search)
        {
            RestartSoon(NewsConstants.SearchDelay);
        }
        else
        {
            RebuildRows();
        }
    }

    partial void OnOnlyMatchesChanged(bool value) => RebuildRows();

    /// <summary>
    /// Opening the pane loads the selected article unless it is the one already shown. Closing the
    /// pane does not cancel a load that is running.
    /// </summary>
    partial void OnIsReaderOpenChanged(bool value)
    {
        if (value && SelectedRow?.Key != _articleKey)
        {
            if (SelectedRow is { } row)
            {
                LoadArticleAsync(row);
            }
        }
    }

    /// <summary>
    /// A cleared selection cancels any load and drops the tickers, document and URL. Title and text
    /// stay as they are, while HasArticle turns false.
    /// </summary>
    partial void OnSelectedRowChanged(NewsRowViewModel? value)
    {
        if (value is null)
        {
            CancelArticle();
            ArticleTickers = null;
            _articleKey = null;
            _document = null;
            ArticleUrl = null;
        }
        else if (IsReaderOpen && value.Key != _articleKey)
        {
            LoadArticleAsync(value);
        }
    }

    /// <summary>
    /// The broker's providers depend on the connection, so both connecting and disconnecting reload
    /// the chips and announce changed sources.
    /// </summary>
    protected override void OnConnected(CancellationToken session)
    {
        SourcesChanged?.Invoke();
        LoadProvidersAsync();
    }

    protected override void OnDisconnected()
    {
        SourcesChanged?.Invoke();
        LoadProvidersAsync();
    }

    [RelayCommand]
    private void OpenXSettings() => _settingsNavigator.Open("X accounts");

    /// <summary>
    /// Pages backwards from the last headline in _all, using the same providers or query as the
    /// running feed. Linked mode without a contract gets an empty page.
    /// </summary>
    [RelayCommand(CanExecute = nameof(CanLoadOlder))]
    private async Task LoadOlderAsync()
    {
        // The session is captured before awaiting. If StartFeed replaces it meanwhile, the token
        // is cancelled, the page is dropped, and the flags are left to the new feed.
        var session = _feed;
        if (session is null || _all.Count == 0)
        {
            return;
        }

        var token = session.Token;
        // Example: if the last loaded headline is at 09:12, the request asks for headlines before
        // 09:12. Duplicates at the boundary are rejected by AddHeadline's key check.
        var before = _all[^1].Time;
        CanLoadOlder = false;
        IsLoadingOlder = true;
        try
        {
            NewsHeadlinesPageDto page;
            switch (Mode)
            {
                case NewsMode.All:
                    page = await _newsManager.GetHeadlinesAsync(new GetNewsHeadlinesRequest { Providers = _feedProviders, Before = before }, token);
                    break;
                case NewsMode.Search:
                    page = await _newsManager.SearchArchiveAsync(new SearchNewsRequest { Query = FilterText ?? string.Empty, Before = before }, token);
                    break;
                default:
                    page = _contract is not null
                        ? await _newsManager.GetHeadlinesAsync(new GetNewsHeadlinesRequest { Contract = _contract, Providers = _feedProviders, Before = before }, token)
                        : new NewsHeadlinesPageDto();
                    break;
            }

            if (token.IsCancellationRequested)
            {
                return;
            }

            foreach (var headline in page.Headlines)
            {
                AddHeadline(headline, trim: false);
            }

            _hasMore = page.HasMore;
        }
        catch (OperationCanceledException operation)
        {
            LogHelpers.LogCancelled(Logger, operation, nameof(LoadOlderAsync));
        }
        catch (Exception ex)
        {
            LogHelpers.LogCaught(Logger, ex, LogLevel.Warning, nameof(LoadOlderAsync));
            ErrorMessage = ErrorMessageHelpers.ToUserMessage(ex);
        }
        finally
        {
            // When the request was cancelled, a newer feed has already reset these flags, so they
            // are left alone.
            if (!token.IsCancellationRequested)
            {
                IsLoadingOlder = false;
                CanLoadOlder = _hasMore && _all.Count > 0;
            }
        }
    }

    /// <summary>
    /// The contract counts as changed when its instrument id or symbol differs. Switching Mode to
    /// Linked already restarts the feed through OnModeChanged, so StartFeed is called directly only
    /// when the widget was already Linked and the contract changed.
    /// </summary>
    private void ShowContract(ContractDto contract, bool publish = true)
    {
        var changed = !ContractHelpers.HasSameInstrumentId(contract, _contract) || contract.Symbol != _contract?.Symbol;
        _contract = contract;
        UpdateTitle();
        if (publish)
        {
            Link.Publish(contract);
        }

        if (Mode != NewsMode.Linked)
        {
            Mode = NewsMode.Linked;
        }
        else if (changed)
        {
            StartFeed();
        }
    }

    /// <summary>
    /// Link-group messages for the contract already shown are ignored. In All or Search mode the
    /// contract is only remembered for a later switch to Linked.
    /// </summary>
    private void OnContractReceived(ContractDto contract)
    {
        if (ContractHelpers.HasSameInstrumentId(contract, _contract) && contract.Symbol == _contract?.Symbol)
        {
            return;
        }

        _contract = contract;
        UpdateTitle();
        if (Mode == NewsMode.Linked)
        {
            StartFeed();
        }
    }

    private void UpdateTitle()
    {
        Title = Mode switch
        {
            NewsMode.All => "News · All",
            NewsMode.Search => "News · Search",
            _ => _contract is { } c ? $"News · {ContractHelpers.GetDisplayName(c)}" : "News",
        };
    }

    /// <summary>
    /// Stops the feed before awaiting, so no headlines arrive while the chips are being replaced.
    /// On success it ends by calling StartFeed, which is how every deferred start resumes.
    /// </summary>
    private async Task LoadProvidersAsync()
    {
        var version = ++_providersVersion;
        _loadingProviders = true;
        StopFeed();
        IsLoading = true;
        InfoText = null;
        ErrorMessage = null;
        try
        {
            var providers = await _newsManager.GetProvidersAsync(_lifetime.Token);
            if (version != _providersVersion)
            {
                return;
            }

            // Old chips are unsubscribed before they are cleared, so they cannot fire
            // OnChipChanged again.
            foreach (var chip in Providers)
            {
                chip.PropertyChanged -= OnChipChanged;
            }

            Providers.Clear();
            // Order: "lt" chips first, then "x", then all other sources. Within the last group,
            // "ibkr" providers share tiebreak 0 and so sort by code, while other providers keep
            // their returned position. For example "ibkr" codes BZ and AB come out as AB, BZ.
            foreach (var provider in providers.Select((x, i) => (x, i)).OrderBy(x => x.x.SourceId switch { "lt" => 0, "x" => 1, _ => 2 }).ThenBy(x => x.x.SourceId == "ibkr" ? 0 : x.i).ThenBy(x => x.x.Code, StringComparer.Ordinal).Select(x => x.x))
            {
                var chip = new NewsProviderChip(provider) { Mode = Mode, IsSourceOn = IsSourceOn(provider.SourceId) };
                chip.PropertyChanged += OnChipChanged;
                Providers.Add(chip);
            }

            // Chips are grouped first, and the saved selection is applied before StartFeed, so the
            // first feed already uses the restored choice. IsLoading is then reset by StopFeed
            // inside StartFeed.
            UpdateChipGroups();
            ApplySavedSelection();
            _loadingProviders = false;
            _providersLoaded = true;
            StartFeed();
            UpdateXStatus();
        }
        catch (OperationCanceledException operation)
        {
            LogHelpers.LogCancelled(Logger, operation, nameof(LoadProvidersAsync));
        }
        catch (Exception ex)
        {
            LogHelpers.LogCaught(Logger, ex, LogLevel.Warning, nameof(LoadProvidersAsync));
            // An older call that failed after a newer one started leaves the flags and error to
            // the newer call.
            if (version != _providersVersion)
            {
                return;
            }

            _loadingProviders = false;
            IsLoading = false;
            ErrorMessage = ErrorMessageHelpers.ToUserMessage(ex);
        }
    }

    private bool IsSourceOn(string sourceId) => !SourceIds.Contains(sourceId) || _sourcesOn.Contains(sourceId);

    private void ApplySources()
    {
        foreach (var chip in Providers)
        {
            chip.IsSourceOn = IsSourceOn(chip.Provider.SourceId);
        }

        UpdateChipGroups();
        UpdateXStatus();
        SourcesChanged?.Invoke();
    }

    /// <summary>
    /// Marks each visible chip whose source differs from the previous visible chip, for a
    /// separator. Hidden chips neither start a group nor reset the comparison. For lt, lt, x (off),
    /// ibkr, only the ibkr chip starts a group.
    /// </summary>
    private void UpdateChipGroups()
    {
        string? previous = null;
        foreach (var chip in Providers)
        {
            chip.StartsGroup = chip.IsSourceOn && previous is not null && previous != chip.Provider.SourceId;
            if (chip.IsSourceOn)
            {
                previous = chip.Provider.SourceId;
            }
        }
    }

    /// <summary>
    /// Each chip assignment raises PropertyChanged. Without the flag, every chip would merge the
    /// selection again and schedule a restart.
    /// </summary>
    private void ApplySavedSelection()
    {
        var saved = _savedProviders?.ToHashSet();
        _applyingSelection = true;
        try
        {
            foreach (var chip in Providers)
            {
                chip.IsSelected = NewsHelpers.IsProviderSelected(saved, chip.Provider);
            }
        }
        finally
        {
            _applyingSelection = false;
        }
    }

    /// <summary>
    /// Only IsSelected changes made by the user count. The current state of all chips is merged
    /// with the saved list, and the restart is delayed so several quick clicks lead to one feed
    /// restart.
    /// </summary>
    private void OnChipChanged(object? sender, PropertyChangedEventArgs e)
    {
        if (e.PropertyName != nameof(NewsProviderChip.IsSelected) || _applyingSelection)
        {
            return;
        }

        var selections = new List<(NewsProviderDto Provider, bool IsSelected)>();
        selections.AddRange(Providers.Select(x => (x.Provider, x.IsSelected)));
        _savedProviders = NewsHelpers.MergeProviderSelection(selections, _savedProviders);
        RestartSoon(NewsConstants.ProviderChangeDelay);
        UpdateXStatus();
    }

    /// <summary>
    /// The continuation runs only if the delay completed without cancellation. The token is checked
    /// again on the UI thread, because a newer request can cancel it after the delay ends but
    /// before the posted callback runs.
    /// </summary>
    private void RestartSoon(TimeSpan delay)
    {
        _restart?.Cancel();
        var session = new CancellationTokenSource();
        _restart = session;
        var token = session.Token;
        Task.Delay(delay, token).ContinueWith(_ =>
        {
            Dispatcher.UIThread.Post(() =>
            {
                if (!token.IsCancellationRequested)
                {
                    StartFeed();
                }
            });
        }, token, TaskContinuationOptions.OnlyOnRanToCompletion, TaskScheduler.Default);
    }

    /// <summary>
    /// The event may arrive off the UI thread, so the handling is posted. Only a change to
    /// NewsFeeds matters here, because it adds or removes providers and so needs a reload.
    /// </summary>
    private void OnSettingsChanged(AppSettingsDto settings) => Dispatcher.UIThread.Post(() =>
    {
        if (settings.NewsFeeds == _newsFeeds)
        {
            return;
        }

        _newsFeeds = settings.NewsFeeds;
        SourcesChanged?.Invoke();
        LoadProvidersAsync();
    });

    private void OnAlertRulesChanged() => Dispatcher.UIThread.Post(RebuildRows);

    /// <summary>
    /// Providers are reloaded only when the connection state or the account list changed. The
    /// status and source list are refreshed on every change, because account states can change
    /// without the key changing.
    /// </summary>
    private void OnXChanged() => Dispatcher.UIThread.Post(() =>
    {
        var key = GetXProvidersKey();
        if (key != _xProvidersKey)
        {
            _xProvidersKey = key;
            LoadProvidersAsync();
        }

        UpdateXStatus();
        SourcesChanged?.Invoke();
    });

    private string GetXProvidersKey()
    {
        var status = _xAccountManager.GetStatus();
        var accounts = _xAccountManager.GetAccounts();
        // For example, connected with screen names s1 and s2 gives "True|s1,s2". The names follow
        // GetAccounts order, so a reordering also counts as a change.
        return status.IsConnected + "|" + string.Join(",", accounts.Select(x => x.ScreenName));
    }

    /// <summary>
    /// First writes each x chip's per-account problem text, then the header status. It is empty
    /// when the x source is off. When X is disconnected, it counts as a problem only if accounts
    /// exist. When connected, problems among the examined accounts win; otherwise it reports
    /// accounts still in the New state.
    /// </summary>
    private void UpdateXStatus()
    {
        var status = _xAccountManager.GetStatus();
        var accounts = _xAccountManager.GetAccounts();
        foreach (var chip in Providers.Where(x => x.Provider.SourceId == "x"))
        {
            var account = accounts.FirstOrDefault(x => x.ProviderCode == chip.Provider.Code);
            chip.Problem = account is null ? null : XHelpers.DescribeAccount(account, FormatTime);
        }

        if (!IsSourceOn("x"))
        {
            XStatusText = null;
            IsXStatusProblem = false;
            return;
        }

        if (!status.IsConnected)
        {
            XStatusText = "X isn't connected: posts of the X accounts you follow can show here.";
            XSettingsText = "Connect X…";
            IsXStatusProblem = accounts.Count > 0;
            return;
        }

        XSettingsText = "X settings…";
        // Search mode reads the whole archive, so every account is examined. Other modes look only
        // at accounts whose chip is selected.
        var examined = Mode == NewsMode.Search
            ? accounts
            : [.. accounts.Where(x => Providers.Any(c => c.IsSelected && c.Provider.Code == x.ProviderCode))];
        var problems = XHelpers.GetProblems(status, examined, FormatTime);
        if (problems.Count > 0)
        {
            XStatusText = string.Join(" · ", problems);
            IsXStatusProblem = true;
            return;
        }

        // For example, a cold count of 1 gives "account" and a count of 2 gives "accounts". A
        // count of 0 clears the text.
        var cold = Mode == NewsMode.Search ? 0 : examined.Count(x => x.State == XAccountState.New);
        XStatusText = cold > 0
            ? $"X: reading {cold} account{(cold == 1 ? "" : "s")} for the first time…"
            : null;
        IsXStatusProblem = false;
    }

    private string FormatTime(DateTimeOffset time) => _displayTime.Format(time, "HH:mm");

    /// <summary>
    /// A chip must be both selected and belong to a source that is on, so switching a source off
    /// removes its providers without touching the saved selection.
    /// </summary>
    private List<NewsProviderDto> GetSelectedProviders() => [.. Providers.Where(x => x.IsSelected && x.IsSourceOn).Select(x => x.Provider)];

    /// <summary>
    /// Clears headlines and messages before any early return, so rows from a previous mode or
    /// contract never stay on screen. The checks run in order: providers loading, providers not yet
    /// loaded, search, no providers, every source off, nothing selected, then All or Linked.
    /// </summary>
    private void StartFeed()
    {
        StopFeed();
        ClearHeadlines();
        ErrorMessage = null;
        InfoText = null;
        _hasMore = false;
        CanLoadOlder = false;
        if (_loadingProviders)
        {
            return;
        }

        if (!_providersLoaded)
        {
            LoadProvidersAsync();
            return;
        }

        // Linked to _lifetime, so Dispose also ends the feed. The next StartFeed or StopFeed
        // cancels it.
        var session = CancellationTokenSource.CreateLinkedTokenSource(_lifetime.Token);
        _feed = session;
        // Search needs no chips: the archive covers all sources, so it runs before the provider
        // checks.
        if (Mode == NewsMode.Search)
        {
            var query = (FilterText ?? string.Empty).Trim();
            RunSearchAsync(query, session.Token);
            return;
        }

        if (Providers.Count == 0)
        {
            InfoText = IsConnected
                ? "No news providers on this account."
                : "No news sources: turn on the Beacon Desk feeds in Settings › Widgets › News, or connect to IB.";
            return;
        }

        if (!Providers.Any(x => x.IsSourceOn))
        {
            InfoText = "Every news source is off: turn one on with the source button in the header.";
            return;
        }

        var providers = GetSelectedProviders();
        if (providers.Count == 0)
        {
            InfoText = "Pick at least one provider.";
            return;
        }

        if (Mode == NewsMode.All)
        {
            RunAllAsync(providers, session.Token);
            return;
        }

        if (_contract is { } contract)
        {
            // Linked mode can use only providers flagged BySymbol. Other selected providers are
            // left out of this feed without any message.
            var linked = providers.Where(x => x.Capabilities.HasFlag(NewsSourceCapabilities.BySymbol)).ToList();
            if (linked.Count == 0)
            {
                InfoText = "None of the selected providers has news per symbol; pick SEC, PRN, YF … or use All news.";
                return;
            }

            RunLinkedAsync(contract, linked, session.Token);
        }
        else
        {
            InfoText = "Pick a symbol in a widget of the same link group, or type one in the title.";
        }
    }

    /// <summary>
    /// Live streaming starts after history unless the history load was cancelled. LoadHistoryAsync
    /// also returns true after a non-cancellation error, so live still starts in that case.
    /// </summary>
    private async Task RunLinkedAsync(ContractDto contract, List<NewsProviderDto> providers, CancellationToken feed)
    {
        _feedProviders = providers;
        var request = new GetNewsHeadlinesRequest { Contract = contract, Providers = providers };
        if (await LoadHistoryAsync(request, "No recent news for " + ContractHelpers.GetDisplayName(contract) + ".", feed))
        {
            StartLive(new SubscribeNewsRequest { Contract = contract, Providers = providers }, feed);
        }
    }

    /// <summary>
    /// Asks which providers of the sources that are on have a broad feed, marks every chip with the
    /// answer, and narrows the selection to those. Example: with A and B selected and only A broad,
    /// the feed uses A and the info reads "No broad feed: B.".
    /// </summary>
    private async Task RunAllAsync(List<NewsProviderDto> providers, CancellationToken feed)
    {
        IsLoading = true;
        try
        {
            var tapes = await _newsManager.GetBroadTapeProvidersAsync(Providers.Where(x => x.IsSourceOn).Select(x => x.Provider).ToList(), feed);
            var withTape = tapes.Select(NewsHelpers.GetProviderKey).ToHashSet();
            if (feed.IsCancellationRequested)
            {
                return;
            }

            foreach (var chip in Providers)
            {
                chip.HasBroadTape = withTape.Contains(chip.Key);
            }

            var selectedWithTape = providers.Where(x => withTape.Contains(NewsHelpers.GetProviderKey(x))).ToList();
            var without = providers.Where(x => !selectedWithTape.Contains(x)).Select(x => x.Code).ToList();
            var with = Providers.Where(x => x.IsSourceOn && x.HasBroadTape == true).Select(x => x.Label).ToList();
            if (selectedWithTape.Count == 0)
            {
                InfoText = with.Count == 0
                    ? "No provider has a broad feed; use Linked mode."
                    : "No broad feed for the selected providers. Pick one of: " + string.Join(", ", with) + ".";
                return;
            }

            _feedProviders = selectedWithTape;
            var info = without.Count > 0 ? "No broad feed: " + string.Join(", ", without) + "." : null;
            if (await LoadHistoryAsync(new GetNewsHeadlinesRequest { Providers = selectedWithTape }, null, feed))
            {
                // Fills InfoText only if nothing has set it since StartFeed cleared it.
                InfoText ??= info;
                StartLive(new SubscribeNewsRequest { Providers = selectedWithTape }, feed);
            }
        }
        catch (OperationCanceledException operation)
        {
            LogHelpers.LogCancelled(Logger, operation, nameof(RunAllAsync));
        }
        catch (Exception ex)
        {
            LogHelpers.LogCaught(Logger, ex, LogLevel.Warning, nameof(RunAllAsync));
            ErrorMessage = ErrorMessageHelpers.ToUserMessage(ex);
        }
        finally
        {
            if (!feed.IsCancellationRequested)
            {
                IsLoading = false;
            }
        }
    }

    /// <summary>
    /// Returns whether the feed is still current, and the callers start live streaming on that
    /// result. A null emptyText leaves an empty result without a message.
    /// </summary>
    private async Task<bool> LoadHistoryAsync(GetNewsHeadlinesRequest request, string? emptyText, CancellationToken feed)
    {
        IsLoading = true;
        try
        {
            var page = await _newsManager.GetHeadlinesAsync(request, feed);
            if (feed.IsCancellationRequested)
            {
                return false;
            }

            foreach (var headline in page.Headlines)
            {
                AddHeadline(headline, trim: false);
            }

            _hasMore = page.HasMore;
            CanLoadOlder = _hasMore && _all.Count > 0;
            if (_all.Count == 0 && emptyText is not null)
            {
                InfoText = emptyText;
            }
        }
        catch (OperationCanceledException operation)
        {
            LogHelpers.LogCancelled(Logger, operation, nameof(LoadHistoryAsync));
            return false;
        }
        catch (Exception ex)
        {
            LogHelpers.LogCaught(Logger, ex, LogLevel.Warning, nameof(LoadHistoryAsync));
            ErrorMessage = ErrorMessageHelpers.ToUserMessage(ex);
        }
        finally
        {
            if (!feed.IsCancellationRequested)
            {
                IsLoading = false;
            }
        }

        return !feed.IsCancellationRequested;
    }

    /// <summary>
    /// Queries shorter than 2 characters after trimming show a hint instead of searching. Search
    /// has no live phase; further pages come only from LoadOlderAsync.
    /// </summary>
    private async Task RunSearchAsync(string query, CancellationToken feed)
    {
        if (query.Length < 2)
        {
            InfoText = "Type in the box to search every headline kept in the news archive (all sources).";
            return;
        }

        IsLoading = true;
        try
        {
            var page = await _newsManager.SearchArchiveAsync(new SearchNewsRequest { Query = query }, feed);
            if (feed.IsCancellationRequested)
            {
                return;
            }

            foreach (var headline in page.Headlines)
            {
                AddHeadline(headline, trim: false);
            }

            _hasMore = page.HasMore;
            CanLoadOlder = _hasMore && _all.Count > 0;
            if (_all.Count == 0)
            {
                InfoText = "Nothing in the news archive for \"" + query + "\".";
            }
        }
        catch (OperationCanceledException operation)
        {
            LogHelpers.LogCancelled(Logger, operation, nameof(RunSearchAsync));
        }
        catch (Exception ex)
        {
            LogHelpers.LogCaught(Logger, ex, LogLevel.Warning, nameof(RunSearchAsync));
            ErrorMessage = ErrorMessageHelpers.ToUserMessage(ex);
        }
        finally
        {
            if (!feed.IsCancellationRequested)
            {
                IsLoading = false;
            }
        }
    }

    /// <summary>
    /// Enumerates on the thread pool. Interlocked.Exchange returns the previous value, so only the
    /// first headline after a flush posts FlushIncoming, and later headlines are picked up by that
    /// same flush.
    /// </summary>
    private void StartLive(SubscribeNewsRequest request, CancellationToken feed)
    {
        IsLive = true;
        Task.Run(async () =>
        {
            string? error = null;
            try
            {
                await foreach (var headline in _newsManager.SubscribeHeadlinesAsync(request, feed).ConfigureAwait(false))
                {
                    _incoming.Enqueue((feed, headline));
                    if (Interlocked.Exchange(ref _flushQueued, 1) == 0)
                    {
                        Dispatcher.UIThread.Post(FlushIncoming);
                    }
                }
            }
            catch (OperationCanceledException operation)
            {
                LogHelpers.LogCancelled(Logger, operation, nameof(StartLive));
            }
            catch (Exception ex)
            {
                LogHelpers.LogCaught(Logger, ex, LogLevel.Warning, nameof(StartLive));
                error = ErrorMessageHelpers.ToUserMessage(ex);
            }

            // When the stream ends or fails on a feed that is still current, IsLive is cleared and
            // any error is shown. A cancelled feed leaves IsLive to whichever feed replaced it.
            Dispatcher.UIThread.Post(() =>
            {
                if (feed.IsCancellationRequested)
                {
                    return;
                }

                IsLive = false;
                if (error is not null)
                {
                    ErrorMessage = error;
                }
            });
        }, feed);
    }

    private void FlushIncoming()
    {
        // The flag is reset before draining. A headline enqueued during the drain then posts a new
        // flush instead of staying in the queue.
        Interlocked.Exchange(ref _flushQueued, 0);
        var added = false;
        while (_incoming.TryDequeue(out var item))
        {
            if (!item.Feed.IsCancellationRequested)
            {
                added |= AddHeadline(item.Headline, trim: true);
            }
        }

        // A live headline replaces a linked-mode "No recent news" message.
        if (added && Mode == NewsMode.Linked && _all.Count > 0)
        {
            InfoText = null;
        }

        // Trimming or a finished page may have left more headlines on the server. This re-enables
        // paging once headlines exist, unless a load is already running.
        if (added && _hasMore && !CanLoadOlder && !IsLoadingOlder && _all.Count > 0)
        {
            CanLoadOlder = true;
        }
    }

    /// <summary>
    /// A row is shown when its source is on, it matches the local text filter (skipped in Search
    /// mode, where the query already filtered the results), and it is an alert match when
    /// OnlyMatches is set.
    /// </summary>
    private bool PassesFilter(NewsRowViewModel row)
    {
        if (!IsSourceOn(row.Headline.SourceId))
        {
            return false;
        }

        if (Mode != NewsMode.Search && !NewsHelpers.Matches(row.Headline, FilterText))
        {
            return false;
        }

        return !OnlyMatches || row.IsMatch;
    }

    /// <summary>
    /// Returns false for a duplicate key or a repeated story within StoryWindow. An accepted
    /// headline always goes into _all, even when filtered out, so RebuildRows can show it later.
    /// </summary>
    private bool AddHeadline(NewsHeadlineDto headline, bool trim)
    {
        if (_keys.Contains(NewsHelpers.GetKey(headline)) || NewsHelpers.IsRepeatedStory(_stories, headline, NewsConstants.StoryWindow))
        {
            return false;
        }

        NewsHelpers.Insert(_all, _keys, headline);
        var row = CreateRow(headline);
        if (PassesFilter(row))
        {
            Rows.Insert(NewsHelpers.GetInsertIndex(Rows, x => x.Time, headline.Time), row);
        }

        // Only live headlines are trimmed; history and older pages are not. Example: with 500
        // kept, a live headline makes 501 and the last entry is dropped. Its row is removed only
        // if it is the last visible row, since a filtered-out headline has no row.
        if (trim)
        {
            while (_all.Count > 500)
            {
                var oldest = _all[^1];
                _all.RemoveAt(_all.Count - 1);
                _keys.Remove(NewsHelpers.GetKey(oldest));
                NewsHelpers.ForgetStory(_stories, oldest);
                if (Rows.Count > 0 && ReferenceEquals(Rows[^1].Headline, oldest))
                {
                    Rows.RemoveAt(Rows.Count - 1);
                }

                // Dropped headlines may still exist on the server, so paging back is offered again
                // unless it is already running.
                _hasMore = true;
                CanLoadOlder = !IsLoadingOlder;
            }
        }

        return true;
    }

    /// <summary>
    /// In Linked mode the linked symbol is passed to the ticker helper; elsewhere null is passed. A
    /// recent row schedules a refresh for the moment it stops being recent.
    /// </summary>
    private NewsRowViewModel CreateRow(NewsHeadlineDto headline)
    {
        var tickers = CreateTickers(NewsHelpers.GetHeadlineTickers(headline, Mode == NewsMode.Linked ? _contract?.Symbol : null), 3);
        var row = new NewsRowViewModel(headline, _displayTime, _alertManager.Matches(headline), tickers);
        var now = _timeProvider.GetUtcNow();
        row.IsRecent = NewsHelpers.IsRecent(headline.Time, now, NewsConstants.RecentWindow);
        if (row.IsRecent)
        {
            StartRecentTimer(headline.Time + NewsConstants.RecentWindow, now);
        }

        return row;
    }

    /// <summary>
    /// Fires once. It re-checks every recent row against the current time and schedules the next
    /// end, if any row is still recent.
    /// </summary>
    private void OnRecentEnd()
    {
        StopRecentTimer();
        if (_lifetime.IsCancellationRequested)
        {
            return;
        }

        var now = _timeProvider.GetUtcNow();
        foreach (var row in Rows.Where(x => x.IsRecent))
        {
            row.IsRecent = NewsHelpers.IsRecent(row.Time, now, NewsConstants.RecentWindow);
        }

        if (NewsHelpers.GetNextRecentEnd(Rows.Where(x => x.IsRecent).Select(x => x.Time), now, NewsConstants.RecentWindow) is { } end)
        {
            StartRecentTimer(end, now);
        }
    }

    /// <summary>
    /// Keeps the earliest due time. A later end is ignored, because OnRecentEnd reschedules after
    /// firing. Example: due in 5 minutes, a new end in 7 minutes is ignored, while one in 3 minutes
    /// replaces it. A past end gives a wait of zero.
    /// </summary>
    private void StartRecentTimer(DateTimeOffset end, DateTimeOffset now)
    {
        if (_recentDue is { } due && due <= end)
        {
            return;
        }

        StopRecentTimer();
        _recentDue = end;
        var wait = end - now;
        _recentTimer = _timeProvider.CreateTimer(_ => Dispatcher.UIThread.Post(OnRecentEnd), null, wait < TimeSpan.Zero ? TimeSpan.Zero : wait, Timeout.InfiniteTimeSpan);
    }

    private void StopRecentTimer()
    {
        _recentTimer?.Dispose();
        _recentTimer = null;
        _recentDue = null;
    }

    /// <summary>
    /// No tickers gives no strip. Resolving is tied to _lifetime, and clicking a ticker goes
    /// through ShowTicker.
    /// </summary>
    private NewsTickerStrip? CreateTickers(IReadOnlyList<string> tickers, int max)
    {
        return tickers.Count == 0 ? null : new NewsTickerStrip(tickers, max, x => _tickerManager.ResolveAsync(x, _lifetime.Token), ShowTicker);
    }

    /// <summary>
    /// Row times, the article meta line and X problem texts are all formatted in the display zone,
    /// so each is rebuilt.
    /// </summary>
    private void OnZoneChanged()
    {
        foreach (var row in Rows)
        {
            row.RefreshTime();
        }

        _articleMeta.Rebuild();
        UpdateXStatus();
    }

    /// <summary>
    /// Recreates every row, so alert matches, ticker strips and recent flags are refreshed. The
    /// selection is restored by key. The new row has the same key as _articleKey, so the article is
    /// not reloaded; if the row is now filtered out, the selection becomes null and the article is
    /// cleared.
    /// </summary>
    private void RebuildRows()
    {
        var selected = SelectedRow?.Key;
        Rows.Clear();
        foreach (var headline in _all)
        {
            var row = CreateRow(headline);
            if (PassesFilter(row))
            {
                Rows.Add(row);
            }
        }

        SelectedRow = Rows.FirstOrDefault(x => x.Key == selected);
    }

    private void ClearHeadlines()
    {
        _all.Clear();
        _keys.Clear();
        _stories.Clear();
        Rows.Clear();
        // Clearing the selection runs OnSelectedRowChanged, which cancels any article load.
        SelectedRow = null;
    }

    private void StopFeed()
    {
        _feed?.Cancel();
        _feed?.Dispose();
        _feed = null;
        IsLive = false;
        IsLoadingOlder = false;
        // IsLoading stays true while providers are loading, so a feed stop during a provider load
        // does not hide the spinner.
        IsLoading = _loadingProviders;
    }

    /// <summary>
    /// Shows the headline-derived fields at once while the body loads. The provider label is the
    /// matching chip's Tip, falling back to the row's provider code.
    /// </summary>
    private void LoadArticleAsync(NewsRowViewModel row)
    {
        CancelArticle();
        var session = CancellationTokenSource.CreateLinkedTokenSource(_lifetime.Token);
        _article = session;
        var token = session.Token;
        _articleKey = row.Key;
        _document = null;
        ArticleTitle = row.Text;
        ArticleUrl = row.Headline.Url;
        var provider = Providers.FirstOrDefault(x => x.Provider.SourceId == row.Headline.SourceId && x.Provider.Code == row.Provider)?.Tip ?? row.Provider;
        // Joins time, provider and symbols with " · " and drops empty parts. When Symbols is
        // empty, the single Symbol is used instead, and if that is also empty the symbol part
        // disappears.
        _articleMeta.Set(() => string.Join(" · ", new[] { _displayTime.Format(row.Headline.Time, "yyyy-MM-dd HH:mm"), provider, string.Join(", ", row.Headline.Symbols.DefaultIfEmpty(row.Headline.Symbol)) }.Where(x => !string.IsNullOrEmpty(x))));
        ArticleText = string.Empty;
        ArticleError = null;
        IsArticleDocument = false;
        ArticleTickers = CreateTickers(NewsHelpers.GetArticleTickers(row.Headline, null, 8), 8);
        IsArticleLoading = true;
        LoadArticleAsync(row, session, token);
    }

    /// <summary>
    /// Any result or error is dropped once the token is cancelled, so only the latest selected row
    /// writes to the pane.
    /// </summary>
    private async Task LoadArticleAsync(NewsRowViewModel row, CancellationTokenSource session, CancellationToken token)
    {
        try
        {
            var article = await _newsManager.GetArticleAsync(row.Headline, token);
            if (token.IsCancellationRequested)
            {
                return;
            }

            ArticleUrl = article.Url ?? row.Headline.Url;
            // A binary article is kept for SaveDocument and not turned into text.
            if (article.Kind == NewsArticleKind.Binary)
            {
                _document = article;
                IsArticleDocument = true;
                ArticleText = "This article is a document; open it to read it.";
                return;
            }

            ArticleText = NewsHelpers.ToPlainText(article);
            var stated = NewsHelpers.GetArticleTickers(row.Headline, ArticleText, 8);
            // Tickers found in the text replace the headline's strip only when they are more
            // numerous, at most 8.
            if (stated.Count > (ArticleTickers?.Count ?? 0))
            {
                ArticleTickers = CreateTickers(stated, 8);
            }

            if (ArticleText.Length == 0 && HasArticleUrl)
            {
                ArticleText = "The feed gives only the headline; open it in the browser to read it.";
            }
        }
        catch (OperationCanceledException operation)
        {
            LogHelpers.LogCancelled(Logger, operation, nameof(LoadArticleAsync));
        }
        catch (Exception ex)
        {
            LogHelpers.LogCaught(Logger, ex, LogLevel.Warning, nameof(LoadArticleAsync));
            // A failed "ibkr" article while offline gets a connect hint instead of the raw error.
            ArticleError = row.Headline.SourceId == "ibkr" && !IsConnected
                ? "Connect to IB to read the article."
                : ErrorMessageHelpers.ToUserMessage(ex);
        }
        finally
        {
            if (!token.IsCancellationRequested)
            {
                IsArticleLoading = false;
            }
        }
    }

    /// <summary>
    /// Clears the loading flag at once. The superseded load then skips its own finally update,
    /// because its token is cancelled.
    /// </summary>
    private void CancelArticle()
    {
        _article?.Cancel();
        _article?.Dispose();
        _article = null;
        IsArticleLoading = false;
    }
}
