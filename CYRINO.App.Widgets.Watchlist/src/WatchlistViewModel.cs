/*
 * Backs a watchlist widget: it keeps one row per contract of the shown watchlist, orders the rows
 * by pin position and then by the chosen sort, and manages which built-in and custom columns are
 * shown and in what order. Quotes come from a live stream for rows on or near the screen, and from
 * periodic snapshots for the rest, within a budget of broker market data lines. Three dispatcher
 * timers drive this work: one flushes buffered quotes into rows, one reapplies a quote-dependent
 * sort, and one refreshes off-screen rows and releases hidden streams. Background tasks post their
 * results to the UI thread and compare the row's subscription or the captured session token, so
 * results from a replaced stream or an old connection are dropped. Edits go to the watchlist
 * manager through Run, which raises _changing so that the manager's Changed event is skipped while
 * this widget's own edit runs.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;

using DrabeTia.Validation.Contracts;

using CYRINO.App.Controls;
using CYRINO.App.Helpers;
using CYRINO.App.Stores;
using CYRINO.App.ViewModels;
using CYRINO.App.Workspace;
using CYRINO.Contracts;
using CYRINO.Contracts.Constants;
using CYRINO.Contracts.Dtos.Charts;
using CYRINO.Contracts.Dtos.Contracts;
using CYRINO.Contracts.Dtos.MarketData;
using CYRINO.Contracts.Dtos.Settings;
using CYRINO.Contracts.Dtos.Watchlists;
using CYRINO.Contracts.Enums;
using CYRINO.Contracts.Helpers;
using CYRINO.Contracts.Interfaces.IManagers;
using CYRINO.Contracts.Requests.Watchlists;
using CYRINO.Contracts.Telemetry;
using Microsoft.Extensions.Logging;
using System.Collections.ObjectModel;
using System.ComponentModel;

namespace CYRINO.App.Widgets.Watchlist;

public partial class WatchlistViewModel : ConnectedViewModelBase, ILinkable, ITickerDragSource, IWidgetState
{
    private readonly IWatchlistManager _watchlistManager;
    private readonly ISettingsManager _settingsManager;
    private readonly Avalonia.Threading.DispatcherTimer _flushTimer;
    private readonly Avalonia.Threading.DispatcherTimer _resortTimer;
    private readonly Avalonia.Threading.DispatcherTimer _snapshotTimer;
    private readonly TimeProvider _time;
    private readonly IContractManager _contractManager;
    private readonly IMarketDataManager _marketDataManager;
    private readonly IMessageLogManager _messageLogManager;
    private readonly ISharesOutstandingManager _sharesOutstandingManager;
    private readonly IChartManager _chartManager;
    /// <summary>
    /// Id of the watchlist this widget shows. It can differ from the manager's active watchlist
    /// once LoadState or ResolveShownId picks another one.
    /// </summary>
    private string _watchlistId;
    /// <summary>
    /// True while this widget calls the manager. OnWatchlistsChanged returns early while it is set,
    /// so this widget's own edits don't reload the rows.
    /// </summary>
    private bool _changing;
    /// <summary>
    /// Set when flushed quotes or loaded share counts may have changed the order under the current
    /// sort. The resort timer acts on it, and ApplyOrder clears it.
    /// </summary>
    private bool _resortPending;
    /// <summary>
    /// True only while ApplyOrder moves rows. OnSelectedRowChanged checks it so that restoring the
    /// selection doesn't publish the contract to the link group again.
    /// </summary>
    private bool _reordering;
    /// <summary>
    /// Starts as an already cancelled token. Any task or session check that uses it before
    /// OnConnected stores the real session token sees it as cancelled.
    /// </summary>
    private CancellationToken _session = new(true);
    /// <summary>
    /// Column order from the placement or from the user, before it is merged with the defaults.
    /// Null means the default order.
    /// </summary>
    private List<string>? _savedColumnOrder;
    /// <summary>
    /// Rows in the manager's item order. ApplyOrder sorts from this list, while Rows holds the
    /// order on screen.
    /// </summary>
    private readonly List<WatchlistRowViewModel> _savedOrder = [];
    /// <summary>
    /// Rows the view reports as on screen. It stays null until the first SetShownRows call, and
    /// until then UpdateLiveRows treats the first 30 rows as shown.
    /// </summary>
    private HashSet<WatchlistRowViewModel>? _shown;
    /// <summary>
    /// Limits the "no free line" message to one per connection. OnConnected resets it.
    /// </summary>
    private bool _noFreeLineLogged;
    /// <summary>
    /// Set by UpdateLiveRows when a row in the live range has no stream because no line was free.
    /// In stream-every-row mode, RefreshOffScreen releases hidden streams only while this is true.
    /// </summary>
    private bool _shownRowsStarved;
    /// <summary>
    /// Line count used during one UpdateLiveRows pass. It starts at the manager's ActiveLines and
    /// grows by one for each start, so TryStartLive counts this pass's starts even if ActiveLines
    /// hasn't grown yet.
    /// </summary>
    private int _passLines;
    private HashSet<WatchlistSortColumn> _hiddenColumns = [];
    private HashSet<string> _hiddenCustomColumns = [];
    /// <summary>
    /// Column keys in display order, covering built-in and custom columns.
    /// </summary>
    private List<string> _columnOrder = WatchlistColumnHelpers.GetDefaultOrder([]);
    /// <summary>
    /// Rows marked unavailable since the last summary. ReportUnavailable logs them as one message
    /// and clears the list.
    /// </summary>
    private readonly List<WatchlistRowViewModel> _unavailableUnreported = [];
    /// <summary>
    /// Extra quote fields requested by new subscriptions. When the value changes, UpdateQuoteExtras
    /// restarts every stream so it asks for the new fields.
    /// </summary>
    private QuoteExtras _quoteExtras = WatchlistColumnHelpers.GetQuoteExtras(new HashSet<WatchlistSortColumn>(), WatchlistSortColumn.None);

    public ObservableCollection<WatchlistRowViewModel> Rows { get; } = [];
    public ObservableCollection<WatchlistItemViewModel> Watchlists { get; } = [];

    public WatchlistViewModel(
        IWatchlistManager watchlistManager,
        IContractManager contractManager,
        IMarketDataManager marketDataManager,
        IConnectionManager connectionManager,
        IMessageLogManager messageLogManager,
        ISettingsManager settingsManager,
        ISharesOutstandingManager sharesOutstandingManager,
        IChartManager chartManager,
        LinkGroupStore linkGroupStore,
        TimeProvider timeProvider,
        ILogger<WatchlistViewModel> logger)
        : base(connectionManager, logger)
    {
        _time = timeProvider;
        _watchlistManager = watchlistManager;
        _contractManager = contractManager;
        _marketDataManager = marketDataManager;
        _messageLogManager = messageLogManager;
        _sharesOutstandingManager = sharesOutstandingManager;
        _chartManager = chartManager;
        _settingsManager = settingsManager;
        // Created before LoadRows, because LoadRows sets SelectedRow and OnSelectedRowChanged
        // publishes through Link.
        Link = new ContractLink(linkGroupStore, () => SelectedRow?.Contract);
        // Starts on the manager's active watchlist; LoadState may switch to the placement's
        // watchlist later.
        _watchlistId = watchlistManager.GetActive().Id;

        LoadWatchlists();
        LoadRows();
        _settingsManager.AppSettingsChanged += OnAppSettingsChanged;
        _watchlistManager.Changed += OnWatchlistsChanged;

        // Flush tick: moves buffered quotes into the rows' visible values at Background priority.
        _flushTimer = new Avalonia.Threading.DispatcherTimer(
            MarketDataConstants.UiFlushInterval,
            Avalonia.Threading.DispatcherPriority.Background,
            (_, _) =>
            {
                using TelemetryScope _ = UiTelemetry.Measure("ui.watchlist.flush");
                FlushQuotes();
            });
        _flushTimer.Start();

        // Resort tick: reorders only when FlushQuotes or a share count load has flagged the order
        // as stale, so rows don't move on every quote.
        _resortTimer = new Avalonia.Threading.DispatcherTimer(
            MarketDataConstants.WatchlistResortInterval,
            Avalonia.Threading.DispatcherPriority.Background,
            (_, _) => ResortIfStale());
        _resortTimer.Start();

        // Snapshot tick: reports unavailable rows, loads sparklines, releases hidden streams and
        // starts due snapshots.
        _snapshotTimer = new Avalonia.Threading.DispatcherTimer(
            MarketDataConstants.WatchlistSnapshotCheckInterval,
            Avalonia.Threading.DispatcherPriority.Background,
            (_, _) => RefreshOffScreen());
        _snapshotTimer.Start();
    }

    /// <summary>
    /// Row.Flush returns true when the row had a buffered quote. LastQuoteAt is then stamped, so
    /// snapshot scheduling treats the row as fresh.
    /// </summary>
    public void FlushQuotes()
    {
        var changed = false;
        var now = _time.GetUtcNow();
        var showSparkline = IsColumnShown(WatchlistSortColumn.Sparkline, null);

        foreach (var row in Rows)
            if (row.Flush())
            {
                changed = true;
                row.LastQuoteAt = now;
                // The running price is merged into the sparkline only while the Day column is
                // shown.
                if (showSparkline)
                    row.MergeSparklinePrice(now);
            }

        // The resort itself waits for the resort timer; this only flags it, and only when the sort
        // column depends on quotes.
        if (changed && WatchlistSortHelpers.DependsOnQuotes(SortColumn))
            _resortPending = true;
    }

    public void ResortIfStale()
    {
        if (_resortPending)
            ApplyOrder();
    }

    /// <summary>
    /// Restores the widget from a saved placement. A null list of hidden columns counts as empty.
    /// </summary>
    public void LoadState(WidgetPlacementDto placement)
    {
        var hidden = new HashSet<WatchlistSortColumn>();
        foreach (var column in placement.WatchlistHiddenColumns ?? [])
            hidden.Add(column);
        _hiddenColumns = hidden;

        var hiddenCustom = new HashSet<string>();
        foreach (var columnId in placement.WatchlistHiddenCustomColumns ?? [])
            hiddenCustom.Add(columnId);
        _hiddenCustomColumns = hiddenCustom;

        _savedColumnOrder = placement.WatchlistColumnOrder?.ToList();

        (SortColumn, SortCustomColumnId, SortDirection) = WatchlistSortHelpers.ResolveSort(
            placement.WatchlistSortBy, placement.WatchlistSortCustomColumnId, placement.WatchlistSortDescending);

        // If the resolved id differs from the current one, the rows are reloaded, and LoadRows
        // also loads the columns; otherwise only the columns are refreshed.
        var id = WatchlistHelpers.ResolveShownId(
            placement.WatchlistId,
            _watchlistManager.GetActive().Id,
            _watchlistManager.GetWatchlists());
        if (id != _watchlistId)
        {
            _watchlistId = id;
            LoadWatchlists();
            LoadRows();
        }
        else
            LoadColumns();

        // Runs after the columns are loaded, so the saved order can be merged with the default
        // order that includes this watchlist's custom columns.
        ResolveColumnOrder();
        ApplyHiddenColumns();
        ApplyOrder();
    }

    /// <summary>
    /// Writes null for every default value: no hidden columns, the default column order, no sort,
    /// and ascending order.
    /// </summary>
    public void SaveState(WidgetPlacementDto placement)
    {
        placement.WatchlistId = _watchlistId;
        // Written in BuiltInColumns order, and the custom ids are sorted, so the same set always
        // saves the same way.
        placement.WatchlistHiddenColumns = _hiddenColumns.Count > 0
            ? WatchlistColumnHelpers.BuiltInColumns.Where(_hiddenColumns.Contains).ToList()
            : null;
        placement.WatchlistHiddenCustomColumns = _hiddenCustomColumns.Count > 0
            ? _hiddenCustomColumns.Order().ToList()
            : null;
        placement.WatchlistColumnOrder = _columnOrder.SequenceEqual(GetDefaultColumnOrder())
            ? null
            : _columnOrder.ToList();
        placement.WatchlistSortBy = SortColumn == WatchlistSortColumn.None ? null : SortColumn;
        placement.WatchlistSortCustomColumnId = SortCustomColumnId;
        // Only true is ever stored. Ascending or no sort saves null, and ResolveSort receives that
        // null on load.
        placement.WatchlistSortDescending = SortColumn == WatchlistSortColumn.None || SortDirection != ListSortDirection.Descending
            ? null
            : true;
    }

    /// <summary>
    /// Posts to the UI thread instead of calling RestartSession directly from the event.
    /// </summary>
    private void OnAppSettingsChanged(AppSettingsDto settings)
        => Avalonia.Threading.Dispatcher.UIThread.Post(RestartSession);

    /// <summary>
    /// Handles changes to the watchlists made elsewhere.
    /// </summary>
    private void OnWatchlistsChanged()
    {
        if (_changing)
            return;

        var id = WatchlistHelpers.ResolveShownId(
            _watchlistId,
            _watchlistManager.GetActive().Id,
            _watchlistManager.GetWatchlists());
        // The contents count as changed if another watchlist is now shown, or if the manager's
        // items no longer match the rows' contracts.
        var contentsChanged = id != _watchlistId ||
                              !WatchlistHelpers.IsSameItems(
                                  _watchlistManager.GetItems(id),
                                  _savedOrder.Select(x => x.Contract));

        _watchlistId = id;
        LoadWatchlists();

        // A full reload stops every stream. Otherwise the row objects and their subscriptions are
        // kept, and only the columns, cells and pins are refreshed.
        if (contentsChanged)
            LoadRows();
        else
        {
            LoadColumns();
            LoadPins();
        }
    }

    [ObservableProperty]
    public partial WatchlistSortColumn SortColumn { get; private set; }

    [ObservableProperty]
    public partial ListSortDirection SortDirection { get; private set; }

    [ObservableProperty]
    public partial string? SortCustomColumnId { get; private set; }

    partial void OnSortColumnChanged(WatchlistSortColumn value)
        => UpdateColumnOptions();

    partial void OnSortDirectionChanged(ListSortDirection value)
        => UpdateColumnOptions();

    partial void OnSortCustomColumnIdChanged(string? value)
        => UpdateColumnOptions();

    /// <summary>
    /// Clicking a column again goes through NextSort, which picks the next column and direction
    /// from the current state.
    /// </summary>
    public void SortBy(WatchlistSortColumn column)
        => Sort(column, null);

    [RelayCommand]
    private void SortByColumn(WatchlistColumnOptionViewModel option)
        => Sort(option.Column, option.CustomColumnId);

    /// <summary>
    /// Sets the sort directly. None clears it, a column that can't be sorted (other than Custom) is
    /// ignored, and the custom id is kept only for Custom.
    /// </summary>
    public void SortBy(WatchlistSortColumn column, string? customColumnId, ListSortDirection direction)
    {
        if (column == WatchlistSortColumn.None)
        {
            ClearSort();
            return;
        }

        if (!column.IsSortable() && column != WatchlistSortColumn.Custom)
            return;

        SortColumn = column;
        SortCustomColumnId = column == WatchlistSortColumn.Custom ? customColumnId : null;
        SortDirection = direction;
        ApplyOrder();
    }

    [RelayCommand]
    private void ClearSort()
    {
        SortColumn = WatchlistSortColumn.None;
        SortCustomColumnId = null;
        SortDirection = ListSortDirection.Ascending;
        ApplyOrder();
    }

    public bool HasSort => SortColumn != WatchlistSortColumn.None;

    /// <summary>
    /// True when the rows are sorted by a column that is hidden or not available for the broker.
    /// </summary>
    public bool IsSortHidden => SortColumn != WatchlistSortColumn.None && !IsColumnShown(SortColumn, SortCustomColumnId);

    /// <summary>
    /// Example: sorted descending by a hidden volume column gives "Sorted by Vol (hidden) ↓".
    /// </summary>
    public string? HiddenSortText => IsSortHidden
        ? $"Sorted by {GetColumnName(SortColumn, SortCustomColumnId)} (hidden) {(SortDirection == ListSortDirection.Descending ? "↓" : "↑")}"
        : null;

    /// <summary>
    /// Header label of a built-in column. Any other value falls back to the enum name.
    /// </summary>
    public static string GetBuiltInName(WatchlistSortColumn column) => column switch
    {
        WatchlistSortColumn.Symbol => "Symbol",
        WatchlistSortColumn.Last => "Last",
        WatchlistSortColumn.ChangePercent => "Chg %",
        WatchlistSortColumn.BidAsk => "Bid / Ask",
        WatchlistSortColumn.Volume => "Vol",
        WatchlistSortColumn.AverageVolume => "Avg Vol",
        WatchlistSortColumn.VolumeRate => "Vol/Min",
        WatchlistSortColumn.AverageVolumeRate => "Avg Vol/Min",
        WatchlistSortColumn.MarketCap => "Mkt Cap",
        WatchlistSortColumn.Sparkline => "Day",
        _ => column.ToString()
    };

    private string GetColumnName(WatchlistSortColumn column, string? customColumnId)
    {
        if (column != WatchlistSortColumn.Custom)
            return GetBuiltInName(column);

        // An id that matches no custom column gives an empty name.
        return CustomColumns.FirstOrDefault(x => x.Id == customColumnId)?.Name ?? string.Empty;
    }

    [ObservableProperty]
    public partial IReadOnlyList<WatchlistColumnOptionViewModel> Columns { get; private set; } = [];

    public event Action? ColumnVisibilityChanged;

    /// <summary>
    /// A Custom request with no id counts as shown. A built-in column must be both not hidden and
    /// available for the current broker capabilities.
    /// </summary>
    public bool IsColumnShown(WatchlistSortColumn column, string? customColumnId)
        => column == WatchlistSortColumn.Custom
            ? customColumnId is null || !_hiddenCustomColumns.Contains(customColumnId)
            : !_hiddenColumns.Contains(column) && IsColumnAvailable(column);

    public bool IsColumnAvailable(WatchlistSortColumn column)
        => WatchlistColumnHelpers.IsAvailable(column, Capabilities);

    /// <summary>
    /// Unavailable built-in columns can never be toggled. For the rest, CanToggle decides from the
    /// current state and the number of shown columns.
    /// </summary>
    public bool CanToggleColumn(WatchlistSortColumn column, string? customColumnId)
        => (column == WatchlistSortColumn.Custom || IsColumnAvailable(column)) &&
           WatchlistColumnHelpers.CanToggle(IsColumnShown(column, customColumnId), ShownColumnCount);

    public void SetColumnShown(WatchlistColumnOptionViewModel option, bool shown)
        => SetColumnShown(option.Column, option.CustomColumnId, shown);

    /// <summary>
    /// Returns early for None, for Custom without an id, and when the state already matches.
    /// </summary>
    public void SetColumnShown(WatchlistSortColumn column, string? customColumnId, bool shown)
    {
        if (column == WatchlistSortColumn.None ||
            column == WatchlistSortColumn.Custom && customColumnId is null ||
            IsColumnShown(column, customColumnId) == shown)
            return;

        // Showing an unavailable column is refused. The options are still refreshed so the view's
        // check mark goes back to the real state.
        if (column != WatchlistSortColumn.Custom && !IsColumnAvailable(column))
        {
            UpdateColumnOptions();
            return;
        }

        // Showing is always allowed; hiding needs CanToggle. UpdateColumnOptions runs either way,
        // so a refused hide also refreshes the view.
        if (shown || CanToggleColumn(column, customColumnId))
        {
            if (column == WatchlistSortColumn.Custom)
            {
                if (shown)
                    _hiddenCustomColumns.Remove(customColumnId!);
                else
                    _hiddenCustomColumns.Add(customColumnId!);
            }
            else if (shown)
                _hiddenColumns.Remove(column);
            else
                _hiddenColumns.Add(column);
            ColumnVisibilityChanged?.Invoke();
            // A newly shown Day column starts loading sparklines for the rows on screen right
            // away, without waiting for the next timer tick.
            if (column == WatchlistSortColumn.Sparkline && shown)
                RefreshSparklines();
        }
        UpdateColumnOptions();
    }

    private void ApplyHiddenColumns()
    {
        // ResolveHidden receives the number of shown custom columns together with the hidden
        // built-in set.
        _hiddenColumns = WatchlistColumnHelpers.ResolveHidden(_hiddenColumns, CustomColumns.Count(x => !_hiddenCustomColumns.Contains(x.Id)));
        ColumnVisibilityChanged?.Invoke();
        UpdateColumnOptions();
    }

    /// <summary>
    /// Counts shown built-in columns (so unavailable ones don't count) plus custom columns that
    /// aren't hidden.
    /// </summary>
    private int ShownColumnCount
        => WatchlistColumnHelpers.BuiltInColumns.Count(x => IsColumnShown(x, null)) +
           CustomColumns.Count(x => !_hiddenCustomColumns.Contains(x.Id));

    /// <summary>
    /// Builds one option per built-in column and one per custom column. Built-in columns the broker
    /// can't supply keep their option, with a label that says so.
    /// </summary>
    private void RebuildColumnOptions()
    {
        List<WatchlistColumnOptionViewModel> options =
        [
            ..WatchlistColumnHelpers.BuiltInColumns.Select(x => new WatchlistColumnOptionViewModel(
                this,
                x,
                IsColumnAvailable(x) ? GetBuiltInName(x) : $"{GetBuiltInName(x)} (not with this broker)")),
            ..CustomColumns.Select(x => new WatchlistColumnOptionViewModel(
                this,
                WatchlistSortColumn.Custom,
                x.Name,
                x))
        ];

        // Keys missing from _columnOrder sort last. OrderBy is stable, so those keep their
        // built-in-then-custom order.
        Columns = new List<WatchlistColumnOptionViewModel>(options.OrderBy(x => IndexOfColumn(x.Key)));

        // Tells each option whether it has a neighbour above and below. For example, with 3
        // options the first has no upward place and the last has no downward place.
        for (var i = 0; i < Columns.Count; i++)
            Columns[i].SetPlace(i > 0, i < Columns.Count - 1);
        UpdateColumnOptions();
    }

    /// <summary>
    /// Returns int.MaxValue for an unknown key, so RebuildColumnOptions puts it at the end.
    /// </summary>
    private int IndexOfColumn(string key)
    {
        var index = _columnOrder.IndexOf(key);
        return index >= 0 ? index : int.MaxValue;
    }

    public IReadOnlyList<string> ColumnOrder => _columnOrder;

    public event Action? ColumnOrderChanged;

    private List<string> GetDefaultColumnOrder()
        => WatchlistColumnHelpers.GetDefaultOrder(CustomColumns.Select(x => x.Id));

    /// <summary>
    /// Skips the rebuild when the merged order is unchanged and the options already exist. On first
    /// use Columns is empty, so the rebuild happens.
    /// </summary>
    private void ResolveColumnOrder()
    {
        var order = WatchlistColumnHelpers.ResolveOrder(_savedColumnOrder, GetDefaultColumnOrder());
        if (order.SequenceEqual(_columnOrder) && Columns.Count > 0)
            return;
        _columnOrder = order;
        RebuildColumnOptions();
        ColumnOrderChanged?.Invoke();
    }

    /// <summary>
    /// Stores the resolved order as the saved order, so it is merged again when custom columns are
    /// loaded later.
    /// </summary>
    public void SetColumnOrder(IReadOnlyList<string> order)
    {
        var resolved = WatchlistColumnHelpers.ResolveOrder(order, GetDefaultColumnOrder());
        if (resolved.SequenceEqual(_columnOrder))
            return;

        _savedColumnOrder = resolved;
        ResolveColumnOrder();
    }

    /// <summary>
    /// When shownOnly is true, Move receives the key-based IsColumnShown as a filter; otherwise it
    /// receives null.
    /// </summary>
    public void MoveColumn(WatchlistSortColumn column, string? customColumnId, int offset, bool shownOnly)
    {
        var key = WatchlistColumnHelpers.GetKey(column, customColumnId);
        SetColumnOrder(WatchlistColumnHelpers.Move(_columnOrder, key, offset, shownOnly ? IsColumnShown : null));
    }

    /// <summary>
    /// True when a move with the shown-columns filter would change the current order.
    /// </summary>
    public bool CanMoveColumn(WatchlistSortColumn column, string? customColumnId, int offset)
    {
        var key = WatchlistColumnHelpers.GetKey(column, customColumnId);
        return !WatchlistColumnHelpers.Move(_columnOrder, key, offset, IsColumnShown).SequenceEqual(_columnOrder);
    }

    /// <summary>
    /// A key with no option counts as not shown.
    /// </summary>
    private bool IsColumnShown(string key)
    {
        var option = Columns.FirstOrDefault(x => x.Key == key);
        return option is not null && IsColumnShown(option.Column, option.CustomColumnId);
    }

    [RelayCommand]
    private void MoveColumnUp(WatchlistColumnOptionViewModel option)
        => MoveColumn(option.Column, option.CustomColumnId, -1, false);

    [RelayCommand]
    private void MoveColumnDown(WatchlistColumnOptionViewModel option)
        => MoveColumn(option.Column, option.CustomColumnId, 1, false);

    /// <summary>
    /// Refreshes every option's shown, toggle, sort and descending state. It also recomputes the
    /// quote extras first, because they depend on hidden columns and on the sort.
    /// </summary>
    private void UpdateColumnOptions()
    {
        UpdateQuoteExtras();

        var shown = ShownColumnCount;
        foreach (var option in Columns)
        {
            var isShown = IsColumnShown(option.Column, option.CustomColumnId);
            option.Update(isShown,
                (option.IsCustom || IsColumnAvailable(option.Column)) && WatchlistColumnHelpers.CanToggle(isShown, shown),
                option.Column == SortColumn && option.CustomColumnId == SortCustomColumnId,
                SortDirection == ListSortDirection.Descending);
        }
        OnPropertyChanged(nameof(HasSort));
        OnPropertyChanged(nameof(IsSortHidden));
        OnPropertyChanged(nameof(HiddenSortText));
    }

    public void SortByCustom(string columnId)
        => Sort(WatchlistSortColumn.Custom, columnId);

    /// <summary>
    /// Ignores columns that can't be sorted, apart from Custom. NextSort returns the full new
    /// state, which is assigned as one tuple.
    /// </summary>
    private void Sort(WatchlistSortColumn column, string? customColumnId)
    {
        if (!column.IsSortable() && column != WatchlistSortColumn.Custom)
            return;
        (SortColumn, SortCustomColumnId, SortDirection) = WatchlistSortHelpers.NextSort(SortColumn, SortCustomColumnId, SortDirection, column, customColumnId);
        ApplyOrder();
    }
    public bool CanPin => SelectedRow is { IsPinned: false };
    public bool CanUnpin => SelectedRow is { IsPinned: true };

    /// <summary>
    /// Without an argument, pins the selected row. The pins are reloaded only if the manager call
    /// succeeded.
    /// </summary>
    [RelayCommand]
    private void Pin(WatchlistRowViewModel? row)
    {
        row ??= SelectedRow;
        if (row is not null && Run(() => _watchlistManager.Pin(_watchlistId, row.Contract)))
            LoadPins();
    }

    [RelayCommand]
    private void Unpin(WatchlistRowViewModel? row)
    {
        row ??= SelectedRow;
        if (row is not null && Run(() => _watchlistManager.Unpin(_watchlistId, row.Contract)))
            LoadPins();
    }

    /// <summary>
    /// Sets each row's PinIndex to its position in the manager's pinned list, matched by listing.
    /// For example, with pinned [A, B], the row for B gets 1 and an unpinned row gets null.
    /// </summary>
    private void LoadPins()
    {
        var pinned = _watchlistManager.GetPinned(_watchlistId);
        foreach (var row in _savedOrder)
        {
            var hit = pinned.Select((contract, i) => (contract, i))
                            .FirstOrDefault(x => ContractHelpers.IsSameListing(x.contract, row.Contract));
            row.PinIndex = hit.contract is null ? null : hit.i;
        }

        OnPropertyChanged(nameof(CanPin));
        OnPropertyChanged(nameof(CanUnpin));
        ApplyOrder();
    }

    /// <summary>
    /// Builds the display order from _savedOrder: pin index first, then the sort key. A custom
    /// column's key comes from the row's cell text.
    /// </summary>
    private void ApplyOrder()
    {
        _resortPending = false;

        var ordered = WatchlistSortHelpers.Order(_savedOrder, row => row.PinIndex, SortColumn, SortDirection,
            (row, column) => column == WatchlistSortColumn.Custom
                ? WatchlistSortHelpers.GetCustomSortKey(row.GetCustomValue(SortCustomColumnId))
                : row.GetSortKey(column));

        // The selection is saved before the rows move. It is reassigned only when the helper
        // reports moves, and _reordering keeps that reassignment from publishing again.
        var selected = SelectedRow;
        _reordering = true;
        try
        {
            if (CollectionHelpers.ApplyOrder(Rows, ordered) > 0)
                SelectedRow = selected;
        }
        finally
        {
            _reordering = false;
        }
    }

    [ObservableProperty]
    public partial WatchlistItemViewModel? ActiveWatchlist { get; set; }

    public bool CanDelete => Watchlists.Count > 1;

    /// <summary>
    /// Ignores the watchlist already shown. Otherwise it makes the chosen one active in the manager
    /// before showing it, and does nothing if that fails.
    /// </summary>
    [RelayCommand]
    private void SelectWatchlist(WatchlistItemViewModel item)
    {
        if (item.IsActive)
            return;
        if (!Run(() => _watchlistManager.SetActive(item.Id)))
            return;

        _watchlistId = item.Id;
        LoadWatchlists();
        LoadRows();
    }

    /// <summary>
    /// Run assigns _watchlistId only after SaveName returns, so a failed save leaves the current
    /// watchlist shown. The new watchlist then opens straight into rename mode.
    /// </summary>
    [RelayCommand]
    private void NewWatchlist()
    {
        if (!Run(() => _watchlistId = _watchlistManager.SaveName(new SaveWatchlistNameRequest { Name = _watchlistManager.GetNewName() }).Id))
            return;

        LoadWatchlists();
        LoadRows();

        if (ActiveWatchlist is not null)
            BeginRename(ActiveWatchlist);
    }

    /// <summary>
    /// Closes rename and delete prompts on every watchlist first, so only one editor is open at a
    /// time.
    /// </summary>
    [RelayCommand]
    private void BeginRename(WatchlistItemViewModel item)
    {
        foreach (var other in Watchlists)
            other.IsConfirmingDelete = other.IsRenaming = false;

        item.RenameText = item.Name;
        item.IsRenaming = true;
    }

    /// <summary>
    /// Ignored unless the item is being renamed. On failure the editor reopens, and Run has already
    /// set the error text.
    /// </summary>
    [RelayCommand]
    private void CommitRename(WatchlistItemViewModel item)
    {
        if (!item.IsRenaming)
            return;

        item.IsRenaming = false;
        if (Run(() => _watchlistManager.SaveName(new SaveWatchlistNameRequest { Id = item.Id, Name = item.RenameText })))
            LoadWatchlists();
        else
            item.IsRenaming = true;
    }

    [RelayCommand]
    private void CancelRename(WatchlistItemViewModel item)
    {
        item.IsRenaming = false;
        ErrorMessage = null;
    }

    /// <summary>
    /// Closes every other prompt first, like BeginRename.
    /// </summary>
    [RelayCommand]
    private void AskDelete(WatchlistItemViewModel item)
    {
        foreach (var other in Watchlists)
            other.IsConfirmingDelete = other.IsRenaming = false;

        item.IsConfirmingDelete = true;
    }

    /// <summary>
    /// The delete result is ignored. The shown id is always resolved again, because the shown
    /// watchlist may be the one just deleted, and rows reload only if the id changed.
    /// </summary>
    [RelayCommand]
    private void ConfirmDelete(WatchlistItemViewModel item)
    {
        Run(() => _watchlistManager.Delete(item.Id));

        var id = WatchlistHelpers.ResolveShownId(
            _watchlistId,
            _watchlistManager.GetActive().Id,
            _watchlistManager.GetWatchlists());
        var changed = id != _watchlistId;

        _watchlistId = id;
        LoadWatchlists();

        if (changed)
            LoadRows();
    }

    [RelayCommand]
    private void CancelDelete(WatchlistItemViewModel item)
        => item.IsConfirmingDelete = false;

    /// <summary>
    /// Runs one manager edit with _changing set. On success it clears the error and returns true;
    /// on failure it logs, shows a user message and returns false.
    /// </summary>
    private bool Run(Action change)
    {
        _changing = true;
        try
        {
            change();
            ErrorMessage = null;
            return true;
        }
        catch (Exception ex)
        {
            LogHelpers.LogCaught(Logger, ex, LogLevel.Warning);
            ErrorMessage = ErrorMessageHelpers.ToUserMessage(ex);
            return false;
        }
        finally
        {
            _changing = false;
        }
    }

    /// <summary>
    /// Recreates every item. IsActive marks the shown watchlist, which may not be the manager's
    /// active one.
    /// </summary>
    private void LoadWatchlists()
    {
        Watchlists.Clear();
        foreach (var w in _watchlistManager.GetWatchlists())
            Watchlists.Add(new WatchlistItemViewModel(this, w, w.Id == _watchlistId));

        ActiveWatchlist = Watchlists.FirstOrDefault(x => x.IsActive);
        OnPropertyChanged(nameof(CanDelete));
    }

    /// <summary>
    /// Stops all streams before the rows are dropped, so no subscription outlives its row.
    /// </summary>
    private void LoadRows()
    {
        foreach (var row in Rows)
            Stop(row);

        Rows.Clear();
        _savedOrder.Clear();
        // If the view has already reported rows, the set is emptied instead of set back to null,
        // so the old rows are dropped and the first-30-rows default doesn't come back.
        if (_shown is not null)
            _shown = [];

        foreach (var contract in _watchlistManager.GetItems(_watchlistId))
        {
            var row = new WatchlistRowViewModel(contract);
            _savedOrder.Add(row);
            Rows.Add(row);
        }

        // LoadPins runs ApplyOrder, so the first row selected below is the first row on screen.
        LoadColumns();
        LoadPins();
        SelectedRow = Rows.FirstOrDefault();

        if (!IsConnected)
            return;

        // Share counts are loaded only while connected. OnConnected loads them later for rows
        // added while disconnected.
        foreach (var row in Rows)
            LoadSharesOutstanding(row, _session);

        RefreshOffScreen();
    }

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(CanAddColumn))]
    public partial IReadOnlyList<WatchlistColumnItemViewModel> CustomColumns { get; private set; } = [];

    /// <summary>
    /// At most 10 custom columns per watchlist.
    /// </summary>
    public bool CanAddColumn
        => CustomColumns.Count < 10;

    [ObservableProperty]
    public partial bool IsImporting { get; private set; }

    [ObservableProperty]
    public partial string? StatusMessage { get; private set; }

    /// <summary>
    /// The new column's id is captured from inside Run. The new column then opens in rename mode.
    /// </summary>
    [RelayCommand]
    private void AddColumn()
    {
        string? id = null;
        if (!Run(() => id = _watchlistManager.SaveColumn(new SaveWatchlistColumnRequest
        {
            WatchlistId = _watchlistId,
            Name = _watchlistManager.GetNewColumnName(_watchlistId)
        }).Id))
            return;

        LoadColumns();
        var column = CustomColumns.FirstOrDefault(x => x.Id == id);
        if (column is not null)
            BeginRenameColumn(column);
    }

    [RelayCommand]
    private void BeginRenameColumn(WatchlistColumnItemViewModel item)
    {
        foreach (var other in CustomColumns)
            other.IsConfirmingDelete = other.IsRenaming = false;

        item.RenameText = item.Name;
        item.IsRenaming = true;
    }

    /// <summary>
    /// No manager call is made when the trimmed text equals the current name. The untrimmed text is
    /// sent otherwise.
    /// </summary>
    [RelayCommand]
    private void CommitRenameColumn(WatchlistColumnItemViewModel item)
    {
        if (!item.IsRenaming)
            return;

        item.IsRenaming = false;
        if (item.RenameText.Trim() == item.Name)
            return;
        if (Run(() => _watchlistManager.SaveColumn(new SaveWatchlistColumnRequest
        {
            WatchlistId = _watchlistId,
            ColumnId = item.Id,
            Name = item.RenameText
        })))
            LoadColumns();
        else
            item.IsRenaming = true;
    }

    [RelayCommand]
    private void CancelRenameColumn(WatchlistColumnItemViewModel item)
    {
        item.IsRenaming = false;
        ErrorMessage = null;
    }

    [RelayCommand]
    private void AskDeleteColumn(WatchlistColumnItemViewModel item)
    {
        foreach (var other in CustomColumns)
            other.IsConfirmingDelete = other.IsRenaming = false;

        item.IsConfirmingDelete = true;
    }

    [RelayCommand]
    private void ConfirmDeleteColumn(WatchlistColumnItemViewModel item)
    {
        // Reloading the columns after a delete also clears a sort on the deleted column.
        if (Run(() => _watchlistManager.DeleteColumn(_watchlistId, item.Id)))
            LoadColumns();
    }

    [RelayCommand]
    private void CancelDeleteColumn(WatchlistColumnItemViewModel item)
        => item.IsConfirmingDelete = false;

    /// <summary>
    /// Ignores unknown columns and unchanged text. Null text counts as empty, and the text is
    /// trimmed before it is compared.
    /// </summary>
    public void SetCell(WatchlistRowViewModel row, string columnId, string? text)
    {
        var cell = row.Cells.FirstOrDefault(x => x.ColumnId == columnId);

        if (cell is null)
            return;

        var trimmed = text?.Trim() ?? string.Empty;

        if (trimmed == cell.Text)
            return;

        if (!Run(() => _watchlistManager.SetCell(new SetWatchlistCellRequest
        {
            WatchlistId = _watchlistId,
            ColumnId = columnId,
            Contract = row.Contract,
            Value = trimmed
        })))
        {
            // On failure the edit box goes back to the stored text.
            cell.EditText = cell.Text;
            return;
        }

        cell.Text = cell.EditText = trimmed;

        // The rows are reordered only when they are sorted by this custom column.
        if (SortColumn == WatchlistSortColumn.Custom && SortCustomColumnId == columnId)
            ApplyOrder();
    }

    /// <summary>
    /// Reloads the custom columns from the manager and brings every row's cells into line with
    /// them.
    /// </summary>
    private void LoadColumns()
    {
        var columns = _watchlistManager.GetColumns(_watchlistId);
        var current = columns;
        var existing = new List<(string, string)>();
        existing.AddRange(CustomColumns.Select(x => (x.Id, x.Name)));
        // Compares the columns as ordered pairs of id and name, so a rename also counts as a
        // change.
        var changed = !WatchlistHelpers.IsSameColumns(current, new List<(string, string)>(existing));

        if (changed || Columns.Count == 0)
        {
            var rebuilt = new List<WatchlistColumnItemViewModel>();
            rebuilt.AddRange(columns.Select(x => new WatchlistColumnItemViewModel(this, x)));
            CustomColumns = new List<WatchlistColumnItemViewModel>(rebuilt);
            // Sets the order and rebuilds the options directly instead of calling
            // ResolveColumnOrder. That call would skip the rebuild when the key order is
            // unchanged, and renamed columns would keep their old labels.
            _columnOrder = WatchlistColumnHelpers.ResolveOrder(_savedColumnOrder, GetDefaultColumnOrder());
            RebuildColumnOptions();
            ColumnOrderChanged?.Invoke();
            ApplyHiddenColumns();
        }

        foreach (var row in _savedOrder)
        {
            var cells = columns.Select(x => (x.Id, Value: WatchlistHelpers.GetCellValue(x, row.Contract))).ToList();
            // When the cell ids match the columns in order, the existing cell objects are kept and
            // only changed texts are replaced; otherwise the cells are rebuilt.
            if (row.Cells.Select(x => x.ColumnId).SequenceEqual(columns.Select(x => x.Id)))
            {
                foreach (var (cell, value) in row.Cells.Zip(cells))
                    if (cell.Text != value.Value)
                        cell.Text = cell.EditText = value.Value;
            }
            else
            {
                var rebuilt = new List<WatchlistCellViewModel>();
                rebuilt.AddRange(cells.Select(x => new WatchlistCellViewModel(x.Id, x.Value)));
                row.Cells = new List<WatchlistCellViewModel>(rebuilt);
            }
        }

        if (SortColumn != WatchlistSortColumn.Custom)
            return;

        // A sort on a custom column that no longer exists goes back to no sort.
        if (columns.All(x => x.Id != SortCustomColumnId))
        {
            SortColumn = WatchlistSortColumn.None;
            SortCustomColumnId = null;
            SortDirection = ListSortDirection.Ascending;
        }

        ApplyOrder();
    }

    public string ExportWatchlist()
        => _watchlistManager.Export(_watchlistId);

    /// <summary>
    /// The file name comes from the shown watchlist's name, or from an empty string when none is
    /// active.
    /// </summary>
    public string GetExportFileName()
        => WatchlistFileHelpers.GetFileName(ActiveWatchlist?.Name ?? string.Empty);

    /// <summary>
    /// Called after the view writes the export file. An error clears the status and shows a user
    /// message instead.
    /// </summary>
    public void OnExported(string fileName, Exception? error)
    {
        if (error is not null)
        {
            LogHelpers.LogCaught(Logger, error, LogLevel.Warning);
            StatusMessage = null;
            ErrorMessage = ErrorMessageHelpers.ToUserMessage(error);
            return;
        }

        ErrorMessage = null;
        StatusMessage = $"Exported {ActiveWatchlist?.Name} to {fileName}";
    }

    public void ShowFileError(string message, Exception? error = null)
    {
        if (error is not null)
            LogHelpers.LogCaught(Logger, error, LogLevel.Warning);
        StatusMessage = null;
        ErrorMessage = message;
    }

    /// <summary>
    /// Returns at once while an import is running.
    /// </summary>
    public async Task ImportAsync(string content, string fileName)
    {
        if (IsImporting)
            return;

        StatusMessage = null;
        ErrorMessage = null;

        // A connection is needed only when the content needs a lookup. Only then does the import
        // get the session token and show a progress status.
        var lookup = WatchlistFileHelpers.NeedsLookup(content);
        if (lookup && !IsConnected)
        {
            ErrorMessage = ValidationCodes.WatchlistValidationCodes.WatchlistNotConnected.GetValidationMessage();
            return;
        }

        IsImporting = true;

        if (lookup)
            StatusMessage = $"Importing {fileName}…";

        try
        {
            var result = await _watchlistManager.ImportAsync(content, fileName, lookup ? _session : CancellationToken.None);

            _watchlistId = result.Watchlist.Id;
            LoadWatchlists();
            LoadRows();
            // Example: a 3-symbol import reads "Imported Name (3 symbols)". Missing symbols are
            // joined by JoinSymbols, which receives a limit of 10.
            StatusMessage = $"Imported {result.Watchlist.Name} ({(result.Watchlist.Count == 1 ? "1 symbol" : $"{result.Watchlist.Count} symbols")})" +
                (result.NotFound.Count > 0 ? $"; not found: {WatchlistFileHelpers.JoinSymbols(result.NotFound, 10)}" : string.Empty);
        }
        catch (OperationCanceledException ex)
        {
            LogHelpers.LogCancelled(Logger, ex);
            StatusMessage = null;
        }
        catch (Exception ex)
        {
            LogHelpers.LogCaught(Logger, ex, LogLevel.Warning);
            StatusMessage = null;
            ErrorMessage = ErrorMessageHelpers.ToUserMessage(ex);
        }
        finally
        {
            IsImporting = false;
        }
    }

    public ContractLink Link { get; }

    [ObservableProperty]
    public partial WatchlistRowViewModel? SelectedRow { get; set; }

    /// <summary>
    /// Publishes only user selections, not reselections made while reordering.
    /// </summary>
    partial void OnSelectedRowChanged(WatchlistRowViewModel? value)
    {
        OnPropertyChanged(nameof(CanPin));
        OnPropertyChanged(nameof(CanUnpin));
        if (value is not null && !_reordering)
            Link.Publish(value.Contract);
    }

    /// <summary>
    /// Only rows whose contract is resolved can be dragged; others give null.
    /// </summary>
    public ContractDto? GetDragContract(object? item)
        => item is WatchlistRowViewModel { Contract: var contract } && ContractHelpers.IsResolved(contract)
            ? contract
            : null;

    /// <summary>
    /// Stores the new session and resets all per-connection state. The old streams and snapshot
    /// flags belong to the previous session.
    /// </summary>
    protected override void OnConnected(CancellationToken session)
    {
        _session = session;
        _noFreeLineLogged = false;
        _unavailableUnreported.Clear();
        foreach (var row in Rows)
        {
            Stop(row);
            // Rows marked unavailable get another chance on the new connection.
            if (row.IsUnavailable)
            {
                row.IsUnavailable = false;
                row.Error = row.LoggedError = null;
            }
            row.IsSnapshotRunning = false;
            row.LiveRetryAt = row.SnapshotRetryAt = null;
            row.IsLineLimited = false;
            row.IsSparklineLoading = false;
            row.SparklineRetryAt = null;
            LoadSharesOutstanding(row, session);
        }
        // Starts the new streams, snapshots and sparklines for the new session.
        RefreshOffScreen();
    }

    protected override void OnDisconnected()
    {
        foreach (var row in Rows)
            Stop(row);
    }

    /// <summary>
    /// Column availability and StreamsEveryRow depend on capabilities. Rebuilding the options also
    /// recomputes the quote extras, which can restart streams.
    /// </summary>
    protected override void OnCapabilitiesChanged()
    {
        RebuildColumnOptions();
        ColumnVisibilityChanged?.Invoke();
        UpdateLiveRows();
    }

    /// <summary>
    /// Without snapshot support, a row shows quotes only while it streams, so every row competes
    /// for a line.
    /// </summary>
    private bool StreamsEveryRow => !Supports(BrokerCapabilities.Snapshots);

    /// <summary>
    /// Stops the timers and unsubscribes from both events before stopping the streams, so no tick
    /// or event starts new work during disposal.
    /// </summary>
    public override void Dispose()
    {
        _flushTimer.Stop();
        _resortTimer.Stop();
        _snapshotTimer.Stop();
        _settingsManager.AppSettingsChanged -= OnAppSettingsChanged;
        _watchlistManager.Changed -= OnWatchlistsChanged;
        foreach (var row in Rows)
            Stop(row);
        Link.Dispose();
        base.Dispose();
    }

    /// <summary>
    /// Gives no suggestions for blank text or while disconnected.
    /// </summary>
    public Task<IEnumerable<object>> GetSuggestionsAsync(string text, CancellationToken cancellationToken)
        => !string.IsNullOrWhiteSpace(text) && IsConnected
            ? ContractSuggestionItem.SearchAsync(_contractManager, text, cancellationToken)
            : Task.FromResult(Enumerable.Empty<object>());

    /// <summary>
    /// Resolves the ticker with the session token. Cancellation is only logged.
    /// </summary>
    public async Task AddTickerAsync(string ticker)
    {
        ErrorMessage = null;
        try
        {
            AddContract(await _contractManager.ResolveTickerAsync(ticker, _session));
        }
        catch (OperationCanceledException ex)
        {
            LogHelpers.LogCancelled(Logger, ex);
        }
        catch (Exception ex)
        {
            LogHelpers.LogCaught(Logger, ex, LogLevel.Warning);
            ErrorMessage = ErrorMessageHelpers.ToUserMessage(ex);
        }
    }

    /// <summary>
    /// Adds the contract to the manager and to the rows, while _changing stops the manager's
    /// Changed event from reloading every row.
    /// </summary>
    public void AddContract(ContractDto contract)
    {
        try
        {
            _changing = true;
            _watchlistManager.Add(_watchlistId, contract);

            // Each custom column gets an empty cell, so the new row's cells match the columns.
            var row = new WatchlistRowViewModel(contract)
            {
                Cells = [.. CustomColumns.Select(x => new WatchlistCellViewModel(x.Id, string.Empty))]
            };
            _savedOrder.Add(row);
            Rows.Add(row);
            ApplyOrder();
            SelectedRow = row;

            // If connected, the new row may start streaming at once if it falls in the live range.
            if (IsConnected)
            {
                LoadSharesOutstanding(row, _session);
                UpdateLiveRows();
            }

            ErrorMessage = null;
            LoadWatchlists();
        }
        catch (Exception ex)
        {
            LogHelpers.LogCaught(Logger, ex, LogLevel.Warning);
            ErrorMessage = ErrorMessageHelpers.ToUserMessage(ex);
        }
        finally
        {
            _changing = false;
        }
    }

    [RelayCommand]
    private void Remove(WatchlistRowViewModel? row)
    {
        row ??= SelectedRow;
        if (row is null)
            return;

        // Stops the row before removing it, so its stream releases its line even if the manager
        // call throws. If the manager throws, the row stays listed and may stream again, and the
        // widget shows the error.
        Stop(row);
        if (!Run(() => _watchlistManager.Remove(_watchlistId, row.Contract)))
        {
            UpdateLiveRows();
            return;
        }

        // Removing a row keeps the others in place. LoadPins reorders only when a pinned row goes,
        // so the remaining pins get new indices.
        _savedOrder.Remove(row);
        Rows.Remove(row);
        LoadWatchlists();

        if (row.IsPinned)
            LoadPins();
    }

    /// <summary>
    /// Called by the view with the rows on screen. An identical set changes nothing; otherwise the
    /// rows are copied into a new set.
    /// </summary>
    public void SetShownRows(IReadOnlyCollection<WatchlistRowViewModel> rows)
    {
        if (_shown is not null && _shown.SetEquals(rows))
            return;

        _shown = [];
        foreach (var row in rows)
            _shown.Add(row);

        UpdateLiveRows();
        RefreshSparklines();
    }

    /// <summary>
    /// Runs on the snapshot timer and after loads or new connections. It does nothing while
    /// disconnected.
    /// </summary>
    public void RefreshOffScreen()
    {
        if (!IsConnected)
            return;

        ReportUnavailable();
        RefreshSparklines();

        var now = _time.GetUtcNow();

        // Releases streams hidden for at least the release delay. With snapshots this always
        // happens; in stream-every-row mode it happens only while shown rows wait for a line.
        foreach (var row in Rows)
            if (row.Subscription is not null && row.HiddenSince is { } hiddenSince &&
                now - hiddenSince >= MarketDataConstants.WatchlistLiveReleaseDelay &&
                (!StreamsEveryRow || _shownRowsStarved))
                Stop(row);

        // Runs before snapshots are picked, so rows that just got a stream are skipped below.
        UpdateLiveRows();

        // At most 10 concurrent snapshots, or fewer if the manager allows fewer. Example: a limit
        // of 5 with 2 running leaves 3 slots.
        var slots = Math.Min(10, _marketDataManager.MaxConcurrentSnapshots) -
                    Rows.Count(x => x.IsSnapshotRunning);
        if (slots <= 0)
            return;

        // Picks rows with no stream, no running snapshot and no unavailable mark whose snapshot is
        // due. Rows never quoted come first, then the oldest quotes.
        foreach (var row in Rows
                            .Where(x => x.Subscription is null &&
                                        !x.IsSnapshotRunning &&
                                        !x.IsUnavailable &&
                                        WatchlistStreamingHelpers.IsSnapshotDue(
                                            x.LastQuoteAt,
                                            x.SnapshotRetryAt,
                                            now,
                                            MarketDataConstants.WatchlistSnapshotRefreshInterval))
                            .OrderBy(x => x.LastQuoteAt ?? DateTimeOffset.MinValue)
                            .Take(slots)
                            .ToList())
            Snapshot(row);
    }

    /// <summary>
    /// Decides which rows should stream. The range is half-open: for example, 50 rows before any
    /// shown set gives (0, 30), which covers rows 0 to 29.
    /// </summary>
    private void UpdateLiveRows()
    {
        if (!IsConnected)
            return;

        var now = _time.GetUtcNow();
        // An empty watchlist gives a null range. Once the view reports rows, GetLiveRange computes
        // the range from the shown indices with a value of 5.
        var range = _shown is null
            ? Rows.Count > 0 ? (0, Math.Min(Rows.Count, 30)) : ((int, int)?)null
            : WatchlistStreamingHelpers.GetLiveRange(Rows.Count, _shown.Select(Rows.IndexOf), 5);

        var everyRow = StreamsEveryRow;
        var indices = Enumerable.Range(0, Rows.Count);
        // In stream-every-row mode, rows in range come first so they take free lines before hidden
        // rows.
        if (everyRow)
            indices = indices.OrderBy(i => range is not { } r || i < r.Item1 || i >= r.Item2 ? 1 : 0);

        var starved = false;

        _passLines = _marketDataManager.ActiveLines;

        foreach (var i in indices.ToList())
        {
            var row = Rows[i];
            if (row.IsUnavailable)
                continue;

            var show = range is { } visible && i >= visible.Item1 && i < visible.Item2;
            if (show)
            {
                row.HiddenSince = null;
                // A row in range starts streaming if it has none and either has no retry time or
                // its retry time has passed.
                if (row.Subscription is null && (row.LiveRetryAt is not { } retryAt || retryAt <= now))
                    TryStartLive(row, now);
                starved |= row.Subscription is null && row.IsLineLimited;
            }
            else if (row.Subscription is not null)
            {
                row.IsLineLimited = false;
                row.HiddenSince ??= now;
            }
            else if (everyRow && (row.LiveRetryAt is not { } nextRetryAt || nextRetryAt <= now))
                TryStartLive(row, now);
            else if (!everyRow)
                row.IsLineLimited = false;
        }

        _shownRowsStarved = starved;
    }

    /// <summary>
    /// The extras depend on the hidden columns, the sort and the capabilities. When they change
    /// while connected, every stream restarts through UpdateLiveRows with the new extras.
    /// </summary>
    private void UpdateQuoteExtras()
    {
        var extras = WatchlistColumnHelpers.GetQuoteExtras(_hiddenColumns, SortColumn, Capabilities);
        if (extras == _quoteExtras)
            return;
        _quoteExtras = extras;
        if (!IsConnected)
            return;

        var stopped = false;
        foreach (var row in Rows.Where(x => x.Subscription is not null))
        {
            Stop(row);
            stopped = true;
        }
        if (stopped)
            UpdateLiveRows();
    }

    /// <summary>
    /// Keeps 10 lines in reserve. For example, with 100 lines a stream starts only while the larger
    /// of ActiveLines and _passLines is below 90.
    /// </summary>
    private void TryStartLive(WatchlistRowViewModel row, DateTimeOffset now)
    {
        if (Math.Max(_marketDataManager.ActiveLines, _passLines) >= _marketDataManager.MaxLines - 10)
        {
            OnNoFreeLine(row, now);
            return;
        }

        _passLines++;
        Start(row);
    }

    /// <summary>
    /// Marks the row as short of a line and retries after the snapshot refresh interval. Only the
    /// first case per connection is logged, in wording that matches the streaming mode.
    /// </summary>
    private void OnNoFreeLine(WatchlistRowViewModel row, DateTimeOffset now)
    {
        row.IsLineLimited = true;
        row.LiveRetryAt = now + MarketDataConstants.WatchlistSnapshotRefreshInterval;

        if (_noFreeLineLogged)
            return;

        _noFreeLineLogged = true;
        _messageLogManager.Add(
            MessageSeverity.Warning,
            "Market data",
            StreamsEveryRow
                ? $"Watchlist {ActiveWatchlist?.Name}: no free market data line, some rows show no quote until one is free"
                : $"Watchlist {ActiveWatchlist?.Name}: no free market data line, some rows on screen show snapshots");
    }

    /// <summary>
    /// Starts a stream for the row, stopping any earlier one first so a row never holds two. The
    /// token is linked to the session, so ending the session also ends the stream.
    /// </summary>
    private void Start(WatchlistRowViewModel row)
    {
        Stop(row);

        var cts = CancellationTokenSource.CreateLinkedTokenSource(_session);
        row.Subscription = cts;
        var token = cts.Token;
        // The extras and the owner label are captured now, so later changes affect only new
        // streams.
        var extras = _quoteExtras;
        var owner = ActiveWatchlist is { } w ? $"Watchlist · {w.Name}" : "Watchlist";

        _ = Task.Run(async () =>
        {
            var first = true;
            try
            {
                await foreach (var quote in _marketDataManager.SubscribeQuotesAsync(row.Contract, token, extras, owner).ConfigureAwait(false))
                {
                    // Quotes are only buffered here, off the UI thread. FlushQuotes copies them to
                    // the row on the flush timer.
                    row.Pending.Set(quote);

                    // The first quote proves a line was granted, so the line-limit flags are
                    // cleared on the UI thread.
                    if (first)
                    {
                        first = false;
                        Avalonia.Threading.Dispatcher.UIThread.Post(() =>
                        {
                            row.IsLineLimited = false;
                            row.LiveRetryAt = null;
                        });
                    }
                }
            }
            catch (OperationCanceledException ex)
            {
                LogHelpers.LogCancelled(Logger, ex);
            }
            catch (Exception ex) when (MarketDataErrorHelpers.IsNoFreeLine(ex, _marketDataManager.MaxLines))
            {
                LogHelpers.LogCaught(Logger, ex, LogLevel.Debug);
                Avalonia.Threading.Dispatcher.UIThread.Post(() =>
                {
                    // Acts only if this stream is still the row's current one; a newer Start or
                    // Stop has already replaced it otherwise.
                    if (row.Subscription != cts)
                        return;
                    Stop(row);
                    OnNoFreeLine(row, _time.GetUtcNow());
                });
            }
            catch (Exception ex) when (BrokerErrorHelpers.IsUnknownInstrument(ex))
            {
                // Logged from the background thread; the row is then marked on the UI thread.
                LogUnavailable(row, ex);
                Avalonia.Threading.Dispatcher.UIThread.Post(() =>
                {
                    if (row.Subscription != cts)
                        return;
                    Stop(row);
                    OnUnavailable(row);
                });
            }
            catch (Exception ex)
            {
                LogHelpers.LogCaught(Logger, ex, LogLevel.Warning);
                var message = ErrorMessageHelpers.ToUserMessage(ex);
                Avalonia.Threading.Dispatcher.UIThread.Post(() =>
                {
                    // Stops the stream and sets the error retry time only if it is still current.
                    // The error text is shown either way.
                    if (row.Subscription == cts)
                    {
                        Stop(row);
                        row.LiveRetryAt = _time.GetUtcNow() + MarketDataConstants.WatchlistSnapshotErrorRetry;
                    }
                    ShowError(row, message);
                });
            }
        }, token);
    }

    /// <summary>
    /// Fetches one quote in the background. IsSnapshotRunning counts the request against the
    /// snapshot slots until the result is posted back.
    /// </summary>
    private void Snapshot(WatchlistRowViewModel row)
    {
        row.IsSnapshotRunning = true;
        var session = _session;

        _ = Task.Run(async () =>
        {
            try
            {
                var quote = await _marketDataManager.GetQuoteSnapshotAsync(row.Contract, session).ConfigureAwait(false);

                Avalonia.Threading.Dispatcher.UIThread.Post(() =>
                {
                    row.IsSnapshotRunning = false;

                    // Drops the result if the session has ended or the row has started streaming,
                    // since a stream's quotes take priority.
                    if (session.IsCancellationRequested || row.Subscription is not null)
                        return;

                    row.SnapshotRetryAt = null;
                    // LastQuoteAt is set even when the quote has no price, so the row isn't picked
                    // again until the refresh interval passes.
                    row.LastQuoteAt = _time.GetUtcNow();

                    if (TickTypeHelpers.HasPrice(quote))
                        row.Pending.Set(quote);
                });
            }
            catch (Exception ex) when (ex is OperationCanceledException || MarketDataErrorHelpers.IsSnapshotLimit(ex, _marketDataManager.MaxConcurrentSnapshots))
            {
                LogHelpers.LogCaught(Logger, ex, LogLevel.Debug);
                Avalonia.Threading.Dispatcher.UIThread.Post(() => row.IsSnapshotRunning = false);
            }
            catch (Exception ex) when (BrokerErrorHelpers.IsUnknownInstrument(ex))
            {
                LogUnavailable(row, ex);
                Avalonia.Threading.Dispatcher.UIThread.Post(() =>
                {
                    row.IsSnapshotRunning = false;
                    // Marks the row unavailable only if the snapshot belongs to the current
                    // session.
                    if (session == _session)
                        OnUnavailable(row);
                });
            }
            catch (Exception ex)
            {
                LogHelpers.LogCaught(Logger, ex, LogLevel.Warning);
                var message = ErrorMessageHelpers.ToUserMessage(ex);

                Avalonia.Threading.Dispatcher.UIThread.Post(() =>
                {
                    row.IsSnapshotRunning = false;
                    row.SnapshotRetryAt = _time.GetUtcNow() + MarketDataConstants.WatchlistSnapshotErrorRetry;
                    ShowError(row, message);
                });
            }
        }, CancellationToken.None);
    }

    /// <summary>
    /// Loads sparklines only for rows on screen, while connected and with the Day column shown.
    /// </summary>
    public void RefreshSparklines()
    {
        if (!IsConnected || _shown is null || _shown.Count == 0 ||
            !IsColumnShown(WatchlistSortColumn.Sparkline, null))
            return;

        // At most 2 loads at once. For example, with one load running, one more starts.
        var budget = 2 - Rows.Count(x => x.IsSparklineLoading);
        if (budget <= 0)
            return;

        var now = _time.GetUtcNow();

        foreach (var row in Rows
                            .Where(x => _shown.Contains(x) &&
                                        ContractHelpers.IsResolved(x.Contract) &&
                                        !x.IsSparklineLoading &&
                                        WatchlistStreamingHelpers.IsSnapshotDue(
                                            x.SparklineLoadedAt,
                                            x.SparklineRetryAt,
                                            now,
                                            WatchlistConstants.SparklineRefreshInterval))
                            .Take(budget)
                            .ToList())
            LoadSparkline(row);
    }

    /// <summary>
    /// Loads one row's sparkline in the background. Failures are posted with a null line and the
    /// failed flag set.
    /// </summary>
    private void LoadSparkline(WatchlistRowViewModel row)
    {
        row.IsSparklineLoading = true;
        var session = _session;

        _ = Task.Run(async () =>
        {
            try
            {
                var line = await _chartManager.GetSparklineAsync(row.Contract, session).ConfigureAwait(false);
                Avalonia.Threading.Dispatcher.UIThread.Post(() => OnSparklineLoaded(row, session, line, false));
            }
            catch (Exception ex)
            {
                LogHelpers.LogCaught(Logger, ex, LogLevel.Debug);
                Avalonia.Threading.Dispatcher.UIThread.Post(() => OnSparklineLoaded(row, session, null, true));
            }
        }, CancellationToken.None);
    }

    private void OnSparklineLoaded(
        WatchlistRowViewModel row,
        CancellationToken session,
        SparklineDto? line,
        bool failed)
    {
        // Results from an old session are dropped. OnConnected has already cleared that row's
        // loading flag.
        if (session != _session)
            return;

        row.IsSparklineLoading = false;
        var now = _time.GetUtcNow();
        // The load time is set even on failure. A failure also gets a retry time, which
        // IsSnapshotDue checks.
        row.SparklineLoadedAt = now;
        row.SparklineRetryAt = failed ? now + WatchlistConstants.SparklineErrorRetry : null;

        if (line is not null)
        {
            row.Sparkline = line;
            row.MergeSparklinePrice(now);
        }

        // Starts the next due row, so the two load slots stay busy until every shown row is
        // loaded.
        RefreshSparklines();
    }

    /// <summary>
    /// Called from background tasks and only writes to the logger.
    /// </summary>
    private void LogUnavailable(WatchlistRowViewModel row, Exception ex)
        => Logger.LogInformation(
            "Watchlist row {Symbol} isn't on the broker's account: {Error}",
            row.Symbol,
            ex.Message);

    /// <summary>
    /// Runs once per row and connection. It clears the line-limit and retry state, and it queues
    /// the row for one summary message instead of one message per row.
    /// </summary>
    private void OnUnavailable(WatchlistRowViewModel row)
    {
        if (row.IsUnavailable)
            return;

        row.IsUnavailable = true;
        row.IsLineLimited = false;
        row.LiveRetryAt = null;
        row.Error = row.LoggedError = BrokerErrorHelpers.GetNotOnAccountText(ActiveBroker);
        _unavailableUnreported.Add(row);
    }

    /// <summary>
    /// Logs one summary for all queued rows, listed by their position on screen, and then clears
    /// the queue.
    /// </summary>
    private void ReportUnavailable()
    {
        if (_unavailableUnreported.Count == 0)
            return;

        _messageLogManager.Add(
            MessageSeverity.Warning,
            "Market data",
            WatchlistStreamingHelpers.GetUnavailableSummary(
                ActiveWatchlist?.Name,
                ActiveBroker,
                _unavailableUnreported.OrderBy(x => Rows.IndexOf(x)).Select(x => x.Symbol).ToList()));

        _unavailableUnreported.Clear();
    }

    /// <summary>
    /// Always updates the row's text, but adds a log entry only when the message differs from the
    /// last one logged for that row.
    /// </summary>
    private void ShowError(WatchlistRowViewModel row, string message)
    {
        row.Error = message;

        if (row.LoggedError == message)
            return;

        row.LoggedError = message;
        _messageLogManager.Add(MessageSeverity.Error, "Market data", $"{row.Symbol}: {message}");
    }

    /// <summary>
    /// Fetches the share count for eligible contracts in the background. A resort is flagged when
    /// the rows are sorted by market cap.
    /// </summary>
    private void LoadSharesOutstanding(WatchlistRowViewModel row, CancellationToken token)
    {
        if (!MarketCapHelpers.IsEligible(row.Contract))
            return;

        _ = Task.Run(async () =>
        {
            try
            {
                var shares = await _sharesOutstandingManager.GetSharesOutstandingAsync(row.Contract, token).ConfigureAwait(false);
                Avalonia.Threading.Dispatcher.UIThread.Post(() =>
                {
                    row.SetSharesOutstanding(shares);
                    if (SortColumn == WatchlistSortColumn.MarketCap)
                        _resortPending = true;
                });
            }
            catch (OperationCanceledException ex)
            {
                LogHelpers.LogCancelled(Logger, ex);
            }
        }, token);
    }

    /// <summary>
    /// Cancels the linked token, which ends the stream loop in Start, then disposes it. It also
    /// clears HiddenSince, because a stopped row no longer has a stream to release.
    /// </summary>
    private static void Stop(WatchlistRowViewModel row)
    {
        row.Subscription?.Cancel();
        row.Subscription?.Dispose();
        row.Subscription = null;
        row.HiddenSince = null;
    }
}
