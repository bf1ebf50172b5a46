/*
 * Keeps one instance of each widget definition and answers questions by tool. Title, icon,
 * category, required capabilities and focus key all come from the definition that Get finds by a
 * linear scan. FromFocusKey looks up the other way. GetShortcut builds a key-combination label
 * from either the focus key or the tool's enum number.
 */
using CYRINO.App.Widgets.Account;
using CYRINO.App.Widgets.AccountPerformance;
using CYRINO.App.Widgets.Browser;
using CYRINO.App.Widgets.Calendar;
using CYRINO.App.Widgets.Chart;
using CYRINO.App.Widgets.Community;
using CYRINO.App.Widgets.DayTradePerformance;
using CYRINO.App.Widgets.Depth;
using CYRINO.App.Widgets.Executions;
using CYRINO.App.Widgets.FearGreed;
using CYRINO.App.Widgets.GammaExposure;
using CYRINO.App.Widgets.Heatmap;
using CYRINO.App.Widgets.Messages;
using CYRINO.App.Widgets.News;
using CYRINO.App.Widgets.Notes;
using CYRINO.App.Widgets.OptionChain;
using CYRINO.App.Widgets.OrderTicket;
using CYRINO.App.Widgets.Orders;
using CYRINO.App.Widgets.Overview;
using CYRINO.App.Widgets.Positions;
using CYRINO.App.Widgets.PropRules;
using CYRINO.App.Widgets.Watchlist;
using CYRINO.Contracts.Dtos.Settings;
using CYRINO.Contracts.Enums;

namespace CYRINO.App.Workspace;

public static class WidgetCatalog
{
    /// <summary>
    /// List order decides lookups: Get and FromFocusKey take the first match, so a duplicated tool
    /// or focus key resolves to the earlier entry.
    /// </summary>
    public static IReadOnlyList<IWidgetDefinition> Definitions { get; } =
    [
        new WatchlistWidget(),
        new PositionsWidget(),
        new OrdersWidget(),
        new ExecutionsWidget(),
        new AccountWidget(),
        new MessagesWidget(),
        new ChartWidget(),
        new OptionChainWidget(),
        new OrderTicketWidget(),
        new NewsWidget(),
        new AccountPerformanceWidget(),
        new DayTradePerformanceWidget(),
        new DepthWidget(),
        new NotesWidget(),
        new CalendarWidget(),
        new OverviewWidget(),
        new GammaExposureWidget(),
        new HeatmapWidget(),
        new FearGreedWidget(),
        new PropRulesWidget(),
        new BrowserWidget(),
        new CommunityWidget()
    ];

    /// <summary>
    /// A tool with no definition throws ArgumentOutOfRangeException, and so do the Get helpers
    /// below, which all route through here.
    /// </summary>
    public static IWidgetDefinition Get(WorkspaceTool tool)
    {
        return Definitions.FirstOrDefault(x => x.Tool == tool) ??
               throw new ArgumentOutOfRangeException(nameof(tool), tool, null);
    }

    public static string GetTitle(WorkspaceTool tool) => Get(tool).Title;
    public static string GetIcon(WorkspaceTool tool) => Get(tool).Icon;
    public static WidgetCategory GetCategory(WorkspaceTool tool) => Get(tool).Category;
    public static BrokerCapabilities GetRequiredCapabilities(WorkspaceTool tool) => Get(tool).RequiredCapabilities;
    public static Avalonia.Input.Key? GetFocusKey(WorkspaceTool tool) => Get(tool).FocusKey;

    /// <summary>
    /// Returns null when no definition has this key, and definitions whose FocusKey is null never
    /// match.
    /// </summary>
    public static WorkspaceTool? FromFocusKey(Avalonia.Input.Key key) =>
        Definitions.FirstOrDefault(x => x.FocusKey == key)?.Tool;

    public static string? GetShortcut(WorkspaceTool tool)
    {
        // A focus key takes precedence, and its enum name forms the label; for example, Key.N
        // gives "Ctrl+Alt+N".
        if (GetFocusKey(tool) is { } key)
            return $"Ctrl+Alt+{key}";
        // Otherwise the tool's underlying number picks a digit: value 0 gives "Ctrl+1", value 8
        // gives "Ctrl+9", and 9 or above gives no shortcut.
        var index = (int)tool;
        return index < 9 ? $"Ctrl+{index + 1}" : null;
    }
}
