using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using CYRINO.Contracts.Dtos.Settings;
using CYRINO.Contracts.Enums;
using CYRINO.Contracts.Helpers;
using CYRINO.Contracts.Interfaces.IManagers;
using Microsoft.Extensions.Logging;
using CYRINO.App.Shell;
using CYRINO.App.Stores;

namespace CYRINO.App.Workspace;

/// <summary>
/// Every window's workspace and open tool windows, built from the saved layout. Hosts that
/// span windows (moving a tool between them, macros) work through this.
/// </summary>
public class WorkspaceWindows : IWorkspaceHost
{
    private readonly WidgetViewModelFactory _widgetViewModelFactory;
    private readonly AppearanceStore _appearance;
    private readonly BrokerStore _broker;
    private readonly ILogger<WorkspaceViewModel> _workspaceLogger;
    private readonly ILogger<WorkspaceWindows> _logger;
    private readonly LinkGroupStore? _linkGroups;
    private readonly IStartupTimingManager? _startup;

    public WorkspaceWindows(
        WidgetViewModelFactory widgetViewModelFactory,
        ISettingsManager settingsManager,
        AppearanceStore appearance,
        BrokerStore broker,
        ILogger<WorkspaceWindows> logger,
        ILogger<WorkspaceViewModel> workspaceLogger,
        LinkGroupStore? linkGroups = null,
        IStartupTimingManager? startup = null)
    {
        _widgetViewModelFactory = widgetViewModelFactory;
        _appearance = appearance;
        _broker = broker;
        _logger = logger;
        _workspaceLogger = workspaceLogger;
        _linkGroups = linkGroups;
        _startup = startup;

        var layout = settingsManager.GetLayout();
        WorkspaceWindowHelpers.Normalize(layout);

        logger.LogInformation(
            "Layout loaded: main window and {Windows} extra windows", layout.Windows.Count);
        startup?.Mark("layout loaded");

        using (linkGroups?.BeginRestore())
        {
            Main = Create(layout);
            startup?.Mark("main window's workspace built");

            foreach (var window in layout.Windows)
            {
                Windows.Add(new WorkspaceWindowViewModel(this, window, Create(window)));
                startup?.Mark("an extra window's workspace built");
            }
        }
    }

    /// <summary>The tool windows, separate from the main window.</summary>
    public ObservableCollection<WorkspaceWindowViewModel> Windows { get; } = new();

    /// <summary>The main application window's workspace and sidebar.</summary>
    public WorkspaceViewModel Main { get; private set; }

    /// <summary>Raised when the main window's layout is replaced.</summary>
    public event Action? MainChanged;

    /// <summary>Every workspace, the main window's first.</summary>
    public IEnumerable<WorkspaceViewModel> Workspaces =>
        Windows.Select(x => x.Workspace).Prepend(Main);

    /// <summary>
    /// Set when application shutdown begins, so closing the last tool window doesn't end it.
    /// </summary>
    public bool IsExiting { get; set; }

    /// <summary>
    /// Opens an empty tool window named apart from the existing ones, and adds it to the list so it
    /// takes part in moves, saving and Workspaces.
    /// </summary>
    public WorkspaceWindowViewModel Open()
    {
        var layout = WorkspaceWindowHelpers.CreateEmpty(Windows.Select(x => x.Name));
        var window = new WorkspaceWindowViewModel(this, layout, Create(layout));
        Windows.Add(window);

        _logger.LogInformation("Workspace window opened: {Name}", window.Name);
        return window;
    }

    /// <summary>
    /// Only a window still in the list has its widgets disposed, so discarding the same window
    /// twice disposes them once.
    /// </summary>
    public void Discard(WorkspaceWindowViewModel window)
    {
        if (Windows.Remove(window))
        {
            window.Workspace.DisposeWidgets();
        }
    }

    /// <summary>
    /// Makes the first tool window the main window's workspace, replacing the previous one.
    /// The promoted window is removed from the list without disposing its widgets.
    /// </summary>
    public WorkspaceWindowViewModel? ReplaceMain()
    {
        if (Windows.Count == 0)
        {
            return null;
        }

        // The promoted workspace keeps its widgets alive. Only the old main workspace is disposed,
        // and only after MainChanged, so listeners have already switched to the new one before its
        // widgets go.
        var window = Windows[0];
        var previous = Main;
        // Removed before Main is set, so the promoted workspace never appears twice in Workspaces.
        Windows.RemoveAt(0);
        Main = window.Workspace;
        MainChanged?.Invoke();
        previous.DisposeWidgets();

        return window;
    }

    /// <summary>
    /// Replaces every window's workspace with one built from the layout, as on restore.
    /// </summary>
    public void Replace(LayoutDto layout)
    {
        // Normalized before anything is torn down, so the windows below are built from the cleaned
        // layout, as the constructor does.
        WorkspaceWindowHelpers.Normalize(layout);

        // Copied with ToList because Discard removes from Windows while it is being walked.
        foreach (var window in Windows.ToList())
        {
            Discard(window);
        }

        var previous = Main;

        // Link groups are restored within a scope of their own for the main window and another for
        // the tool windows. MainChanged and the disposal fall between them, outside any restore.
        using (_linkGroups?.BeginRestore())
        {
            Main = Create(layout);
        }

        MainChanged?.Invoke();
        // Disposed only after listeners have moved to the new Main, as in ReplaceMain.
        previous.DisposeWidgets();

        using (_linkGroups?.BeginRestore())
        {
            foreach (var window in layout.Windows)
            {
                Windows.Add(new WorkspaceWindowViewModel(this, window, Create(window)));
            }
        }
    }

    /// <summary>
    /// Every workspace, the main window's first, for launchers to offer them as targets. The
    /// workspace a view is already in is omitted.
    /// </summary>
    public IReadOnlyList<ViewMoveTarget> GetMoveTargets(WorkspaceViewModel from) =>
        Windows.Select(x => new ViewMoveTarget(x.Name, x.Workspace))
            .Prepend(new ViewMoveTarget("Main window", Main))
            .Where(x => x.Workspace != from)
            .ToList();

    /// <summary>
    /// Moves a view into another workspace, into the given slot, tabbed onto one at the end if
    /// none is given. A move within the same workspace reorders it.
    /// </summary>
    public void MoveView(CenterViewItem view, WorkspaceViewModel to, int? slot = null)
    {
        var from = view.Workspace;

        // A move within the same workspace without a slot does nothing. With one, the view is
        // reordered instead of released and adopted.
        if (from == to)
        {
            if (slot is { } order)
            {
                from.MoveView(view, order);
            }

            return;
        }

        // The target must be a live workspace, so a move into a discarded window is dropped before
        // the view leaves its source. If the release yields nothing, the view stays where it is.
        if (!Workspaces.Contains(to) || from.ReleaseView(view) is not { } transfer)
        {
            return;
        }

        to.AdoptView(transfer, slot);
        // The source tool window closes if the move emptied it. The main workspace is not in
        // Windows, so it is never discarded.
        CloseIfEmpty(from);
    }

    /// <summary>
    /// Moves a tile into another workspace, docked where it's dropped.
    /// </summary>
    public void MoveWidget(
        WidgetItem widget,
        WorkspaceViewModel to,
        WidgetDock dock,
        int? index = null,
        string? targetId = null,
        DropEdge edge = DropEdge.Center,
        string? viewId = null)
    {
        var from = widget.Workspace;
        if (from is null)
        {
            return;
        }

        if (from == to)
        {
            from.Drop(widget, dock, index, targetId, edge, viewId);
            return;
        }

        // Same guard as MoveView: nothing is released unless the target is live and the release
        // succeeds.
        if (!Workspaces.Contains(to) || !from.ReleaseWidget(widget))
        {
            return;
        }

        to.AdoptWidget(widget, dock, index, targetId, edge, viewId);
        CloseIfEmpty(from);
    }

    /// <summary>
    /// Breaks a view out into a new tool window, placed at the given position if any. The new
    /// window's empty starting view is closed once the view is adopted.
    /// </summary>
    public void DetachView(CenterViewItem view, double? x = null, double? y = null)
    {
        var from = view.Workspace;

        // A view no longer in its workspace's list is ignored, so a stale drag detaches nothing.
        if (!from.Views.Contains(view))
        {
            return;
        }

        var layout = WorkspaceWindowHelpers.CreateEmpty(Windows.Select(window => window.Name));
        layout.X = x;
        layout.Y = y;

        // Built but not added yet. If the release fails, the window is simply dropped and never
        // shows up in Windows.
        var window = new WorkspaceWindowViewModel(this, layout, Create(layout));

        if (from.ReleaseView(view) is not { } transfer)
        {
            return;
        }

        // The empty starting view is taken before adopting, so the one closed afterwards is the
        // placeholder and not the adopted view.
        var empty = window.Workspace.Views[0];
        window.Workspace.AdoptView(transfer, null);
        window.Workspace.CloseView(empty);
        // Added only once it holds the detached view alone.
        Windows.Add(window);

        CloseIfEmpty(from);
    }

    private void CloseIfEmpty(WorkspaceViewModel workspace)
    {
        if (!workspace.IsEmpty)
        {
            return;
        }

        if (Windows.FirstOrDefault(x => x.Workspace == workspace) is { } window)
        {
            Discard(window);
        }
    }

    /// <summary>
    /// Writes every window's layout into the layout.
    /// </summary>
    public void FillLayout(LayoutDto layout)
    {
        // Only tool windows are written here. The main window's own layout is left to the caller.
        layout.Windows = Windows.Select(x => x.GetLayout()).ToList();
    }

    public void RefreshAll()
    {
        foreach (var widget in Workspaces
                     .SelectMany(workspace => workspace.Widgets)
                     .Where(widget => widget.IsOpen)
                     .Select(widget => widget.Content))
        {
            switch (widget)
            {
                case CYRINO.App.Widgets.Chart.ChartViewModel chart:
                    chart.Reload();
                    break;
                case CYRINO.App.Widgets.Account.AccountViewModel account:
                    account.Refresh();
                    break;
                case CYRINO.App.Widgets.AccountPerformance.AccountPerformanceViewModel performance:
                    performance.Refresh();
                    break;
                case CYRINO.App.Widgets.Positions.PositionsViewModel positions:
                    positions.Refresh();
                    break;
                case CYRINO.App.Widgets.Orders.OrdersViewModel orders:
                    orders.Refresh();
                    break;
                case CYRINO.App.Widgets.Executions.ExecutionsViewModel executions:
                    executions.Refresh();
                    break;
                case CYRINO.App.Widgets.Calendar.CalendarViewModel calendar:
                    calendar.RefreshCommand.Execute(null);
                    break;
                case CYRINO.App.Widgets.DayTradePerformance.DayTradePerformanceViewModel dayTrade:
                    // Started without being awaited, so a fault in it is not seen here.
                    dayTrade.RefreshAsync();
                    break;
            }
        }
    }

    /// <summary>
    /// Every workspace gets this as its host, so moves between windows come back through this
    /// class.
    /// </summary>
    private WorkspaceViewModel Create(WorkspaceLayoutDto layout) => new(
        _widgetViewModelFactory.Create,
        layout,
        _appearance,
        this,
        _workspaceLogger,
        _broker,
        _startup);
}
