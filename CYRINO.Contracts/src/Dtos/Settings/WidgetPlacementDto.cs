using CYRINO.Contracts.Enums;
using CYRINO.Contracts.Dtos.Contracts;
using CYRINO.Contracts.Dtos.Indicators;

namespace CYRINO.Contracts.Dtos.Settings;

/// <summary>
/// Per-widget placement. Stores the full per-panel state (floating + size + chart
/// settings + orderings), so the whole arrangement round-trips on load/save.
/// <see cref="Dock"/> is the single rendering switch.
/// </summary>
public class WidgetPlacementDto
{
    /// <summary>
    /// The instance's unique id.
    /// </summary>
    public string Id { get; set; } = string.Empty;
    /// <summary>
    /// Which tool this instance hosts; one tool may appear in several placements with different
    /// Ids.
    /// </summary>
    public WorkspaceTool Tool { get; set; }
    /// <summary>
    /// Single rendering switch that decides where the widget is shown.
    /// </summary>
    public WidgetDock Dock { get; set; }

    /// <summary>Whether this instance is pinned against "Clear Panels".</summary>
    public bool IsPinned { get; set; } = true;

    /// <summary>Whether this pane is linked to its link group.</summary>
    public bool ChartLinked { get; set; } = true;

    /// <summary>This window's sync channel (chart / quotes / …).</summary>
    public LinkGroup LinkGroup { get; set; } = LinkGroup.Red;

    /// <summary>Per-panel docked width or height. Null keeps the tool default.</summary>
    public double? SideWidth { get; set; }
    /// <summary>
    /// Only the dimension for the current dock side is used; null keeps the tool default.
    /// </summary>
    public double? BottomHeight { get; set; }

    /// <summary>
    /// Floating window size. Null keeps the tool default.
    /// </summary>
    public double? FloatWidth { get; set; }
    /// <summary>
    /// Width and height are nullable independently; each falls back to the tool default when null.
    /// </summary>
    public double? FloatHeight { get; set; }

    /// <summary>Floating desktop window state; null while the widget is docked.</summary>
    public WindowPlacementState? FloatState { get; set; }

    /// <summary>
    /// The monitor a floating window belonged to.
    /// </summary>
    public WindowScreenDto? FloatScreen { get; set; }

    /// <summary>
    /// Floating window position.
    /// </summary>
    public double? FloatX { get; set; }
    /// <summary>
    /// FloatX and FloatY are null while docked or before the window is first placed.
    /// </summary>
    public double? FloatY { get; set; }

    // —— Per-instance chart state (only meaningful for chart panes) ——
    public ChartTimeframe? ChartTimeframe { get; set; }
    /// <summary>
    /// Nullable per pane; null keeps whatever the chart would use otherwise.
    /// </summary>
    public ChartPeriod? ChartPeriod { get; set; }

    /// <summary>Instance override for outside-RTH rendering. Null follows the global setting.</summary>
    public bool? ChartOutsideRegularHours { get; set; }

    // —— Independent per-pane contract ——
    public ContractDto? ChartContract { get; set; }

    /// <summary>Blank-space-after-last-bar fraction of the visible range. Null = default.</summary>
    public double? ChartRightMargin { get; set; }

    /// <summary>
    /// The chart's attached indicators. Null on pre-indicators layouts.
    /// </summary>
    public List<IndicatorInstanceDto>? ChartIndicators { get; set; }

    /// <summary>
    /// True once the legacy Volume (and MA) settings were migrated into the indicator list.
    /// Null means not yet migrated.
    /// </summary>
    public bool? ChartVolumeMigrated { get; set; }

    /// <summary>
    /// Saved chart template this instance resolves to at restore. Null means a custom setup.
    /// </summary>
    public string? ChartTemplateId { get; set; }

    /// <summary>
    /// True while the instance still tracks its resolved template.
    /// </summary>
    public bool ChartFollowTemplate { get; set; }

    /// <summary>Per-window chart toolbox visibility. Null on pre-toolbox layouts.</summary>
    public bool? ChartShowToolbox { get; set; }

    /// <summary>Per-window economic-event ticks on the chart X-axis.</summary>
    public bool? ChartShowEconomicEvents { get; set; }

    /// <summary>Per-window last-close line under live candles.</summary>
    public bool? ChartShowPreviousClose { get; set; }

    /// <summary>Per-window exchange trade-print filter.</summary>
    public bool? ChartFilterBadPrints { get; set; }

    /// <summary>Per-window bar style.</summary>
    public ChartBarStyle? ChartBarStyle { get; set; }

    /// <summary>Per-window box-size method. Null on pre-control layouts uses the app default.</summary>
    public ChartBoxSizeMode? ChartBoxSizeMode { get; set; }

    /// <summary>Per-window ATR length in bars. Null on pre-control layouts uses the app default.</summary>
    public int? ChartBoxAtrLength { get; set; }

    /// <summary>Per-window fixed box size. Null on pre-control layouts uses the app default.</summary>
    public double? ChartBoxSize { get; set; }

    /// <summary>Per-window percentage box size. Null on pre-control layouts uses the app default.</summary>
    public double? ChartBoxPercent { get; set; }

    /// <summary>Per-window Point and Figure reversal. Null on pre-control layouts uses the app default.</summary>
    public int? ChartPointFigureReversal { get; set; }

    /// <summary>Per-window Line Break count. Null on pre-control layouts uses the app default.</summary>
    public int? ChartLineBreakCount { get; set; }

    /// <summary>Per-window drawing mode toggle. Null inherits the global setting.</summary>
    public bool? ChartDrawingMode { get; set; }

    /// <summary>Per-window drawing lock making every drawing immovable. Null inherits the global setting.</summary>
    public bool? ChartDrawingsLocked { get; set; }

    /// <summary>Per-window "hide drawings" toggle. Null inherits the global setting.</summary>
    public bool? ChartDrawingsHidden { get; set; }

    /// <summary>Per-window "snap drawing endpoints to OHLC" toggle. Null inherits the global setting.</summary>
    public bool? ChartDrawingMagnet { get; set; }

    /// <summary>Per-window "keep the drawing tool for multiple drawings" toggle. Null inherits the global setting.</summary>
    public bool? ChartKeepDrawingTool { get; set; }

    /// <summary>Per-window "click the chart to place an order" toggle. Null inherits the global setting.</summary>
    public bool? ChartQuickTrade { get; set; }

    /// <summary>Per-window Quick Trade quantity. Null inherits the global setting.</summary>
    public decimal? ChartQuickTradeQuantity { get; set; }

    /// <summary>News sources the reader shows on this instance; null shows all.</summary>
    public List<string>? Sources { get; set; }

    /// <summary>News reader display mode. Null inherits the global setting.</summary>
    public NewsMode? NewsMode { get; set; }

    /// <summary>News providers the stream requests on this instance; null requests all.</summary>
    public List<string>? NewsProviders { get; set; }

    /// <summary>Per-window news filter: drop articles with no matches. Null uses the default.</summary>
    public bool? NewsOnlyMatches { get; set; }

    /// <summary>Per-window news reader font size; null uses the default.</summary>
    public int? NewsFontSize { get; set; }

    /// <summary>Per-window reader visibility in the News split; null uses the default.</summary>
    public bool? NewsReaderHidden { get; set; }

    /// <summary>Quick-order quantity; null keeps the built-in default.</summary>
    public int? OptionQuickOrderQuantity { get; set; }

    /// <summary>Per-instance strike scope around ATM; null falls back to the global setting.</summary>
    public int? OptionStrikesAroundAtm { get; set; }

    /// <summary>Columns this option-quotes instance hides (null = show all).</summary>
    public List<OptionQuoteColumn>? OptionHiddenColumns { get; set; }

    /// <summary>Per-window cash-movement visibility on Performance.</summary>
    public bool? PerformanceShowCashMovements { get; set; }

    // —— Per-instance watchlist state (only meaningful for watchlist panes) ——

    /// <summary>
    /// The named list this instance binds to by id — two panes may show the same list
    /// or different ones. Null means "not yet resolved".
    /// </summary>
    public string? WatchlistId { get; set; }

    /// <summary>Columns this instance hides (null = show all).</summary>
    public List<WatchlistSortColumn>? WatchlistHiddenColumns { get; set; }

    /// <summary>Custom columns this instance hides; null or empty = show all.</summary>
    public List<string>? WatchlistHiddenCustomColumns { get; set; }

    /// <summary>This instance's column order, built-ins and custom columns together (null = defaults).</summary>
    public List<string>? WatchlistColumnOrder { get; set; }

    /// <summary>This instance's sort column; null = no instance sort.</summary>
    public WatchlistSortColumn? WatchlistSortBy { get; set; }

    /// <summary>The custom column this instance sorts by.</summary>
    public string? WatchlistSortCustomColumnId { get; set; }

    /// <summary>This instance's sort direction.</summary>
    public bool? WatchlistSortDescending { get; set; }

    /// <summary>Saved note this notepad instance shows.</summary>
    public string? NoteId { get; set; }

    /// <summary>Calendar range this instance shows.</summary>
    public CalendarRange? CalendarRange { get; set; }

    /// <summary>Calendar event filter; null = show all.</summary>
    public CalendarEventFilter? CalendarFilter { get; set; }

    /// <summary>Overview panel: the contract it loads.</summary>
    public ContractDto? OverviewContract { get; set; }

    /// <summary>Overview panel: the active tab.</summary>
    public OverviewTab? OverviewTab { get; set; }

    /// <summary>Per-window GEX auto-refresh interval. Null inherits the global default.</summary>
    public GammaExposureRefreshInterval? GammaExposureRefreshInterval { get; set; }

    /// <summary>Browser pane: last address bar URL; null = blank.</summary>
    public string? BrowserUrl { get; set; }

    /// <summary>Browser profile: persistent cookie directory number; null = first profile.</summary>
    public int? BrowserProfile { get; set; }

    /// <summary>Browser pane: focus selector applied on load; null = none.</summary>
    public string? BrowserFocusSelector { get; set; }

    /// <summary>Browser pane: the URL the focus selector applies to; null = BrowserUrl.</summary>
    public string? BrowserFocusUrl { get; set; }
}
