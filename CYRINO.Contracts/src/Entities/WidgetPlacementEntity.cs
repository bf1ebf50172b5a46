/*
 * Persists one workspace widget: its tool, its dock, link group, floating geometry with window
 * state and screen, side and bottom sizes, pin flag, and per-tool view state for charts, news,
 * options, performance, watchlists, notes, calendar, overview and browser. Most tool fields are
 * nullable, and null means not set. Id, Tool, Dock, LinkGroup, IsPinned, ChartLinked and
 * ChartFollowTemplate are never null; LinkGroup, IsPinned and ChartLinked have initializers, so
 * JSON that lacks them keeps Red, true and true.
 */
using CYRINO.Contracts.Enums;

namespace CYRINO.Contracts.Entities;

public class WidgetPlacementEntity
{
    public string Id { get; set; } = string.Empty;
    public WorkspaceTool Tool { get; set; }
    public WidgetDock Dock { get; set; }
    public LinkGroup LinkGroup { get; set; } = LinkGroup.Red;
    /// <summary>
    /// Floating geometry; each value is null until a floating position or size is stored.
    /// </summary>
    public double? FloatX { get; set; }
    public double? FloatY { get; set; }
    public double? FloatWidth { get; set; }
    public double? FloatHeight { get; set; }

    public WindowPlacementState? FloatState { get; set; }

    public WindowScreenEntity? FloatScreen { get; set; }
    public double? SideWidth { get; set; }
    public double? BottomHeight { get; set; }
    public bool IsPinned { get; set; } = true;

    public ChartTimeframe? ChartTimeframe { get; set; }
    public ChartPeriod? ChartPeriod { get; set; }
    public bool? ChartOutsideRegularHours { get; set; }
    public ContractEntity? ChartContract { get; set; }
    public bool ChartLinked { get; set; } = true;
    public double? ChartRightMargin { get; set; }
    public List<IndicatorInstanceEntity>? ChartIndicators { get; set; }
    public bool? ChartVolumeMigrated { get; set; }
    public string?	ChartTemplateId { get; set; }
    public bool ChartFollowTemplate { get; set; }
    public bool? ChartShowToolbox { get; set; }
    public bool? ChartShowEconomicEvents { get; set; }
    public bool? ChartShowPreviousClose { get; set; }
    public bool? ChartFilterBadPrints { get; set; }
    public ChartBarStyle? ChartBarStyle { get; set; }
    /// <summary>
    /// Sizing parameters for the alternative bar styles, each null when unset.
    /// </summary>
    public ChartBoxSizeMode? ChartBoxSizeMode { get; set; }
    public int? ChartBoxAtrLength { get; set; }
    public double? ChartBoxSize { get; set; }
    public double? ChartBoxPercent { get; set; }
    public int? ChartPointFigureReversal { get; set; }
    public int? ChartLineBreakCount { get; set; }
    public bool? ChartDrawingMode { get; set; }
    public bool? ChartDrawingsLocked { get; set; }
    public bool? ChartDrawingsHidden { get; set; }
    public bool? ChartDrawingMagnet { get; set; }
    public bool? ChartKeepDrawingTool { get; set; }
    public bool? ChartQuickTrade { get; set; }
    /// <summary>
    /// A decimal keeps fractional quantities such as 0.1 exact, which a double would not.
    /// </summary>
    public decimal? ChartQuickTradeQuantity { get; set; }

    public List<string>? Sources { get; set; }

    public NewsMode? NewsMode { get; set; }
    public List<string>? NewsProviders { get; set; }
    public bool? NewsOnlyMatches { get; set; }
    public int? NewsFontSize { get; set; }
    public bool? NewsReaderHidden { get; set; }

    public int? OptionQuickOrderQuantity { get; set; }
    public int? OptionStrikesAroundAtm { get; set; }
    public List<OptionQuoteColumn>? OptionHiddenColumns { get; set; }
    public bool? PerformanceShowCashMovements { get; set; }
    public string? WatchlistId { get; set; }
    /// <summary>
    /// Built-in columns are stored as enum values and custom columns as id strings, so both lists
    /// are needed to restore which columns are hidden.
    /// </summary>
    public List<WatchlistSortColumn>? WatchlistHiddenColumns { get; set; }
    public List<string>? WatchlistHiddenCustomColumns { get; set; }
    public List<string>? WatchlistColumnOrder { get; set; }
    /// <summary>
    /// A built-in sort column goes in WatchlistSortBy and a custom one goes in
    /// WatchlistSortCustomColumnId.
    /// </summary>
    public WatchlistSortColumn? WatchlistSortBy { get; set; }
    public string? WatchlistSortCustomColumnId { get; set; }
    public bool? WatchlistSortDescending { get; set; }
    public string? NoteId { get; set; }
    public CalendarRange? CalendarRange { get; set; }
    public CalendarEventFilter? CalendarFilter { get; set; }
    public ContractEntity? OverviewContract { get; set; }
    public OverviewTab? OverviewTab { get; set; }

    /// <summary>
    /// Browser state: URL, profile number and focus selector and URL, each null when unset.
    /// </summary>
    public string? BrowserUrl { get; set; }
    public int? BrowserProfile { get; set; }
    public string? BrowserFocusSelector { get; set; }
    public string? BrowserFocusUrl { get; set; }
}
