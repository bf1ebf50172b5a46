/*
 * Keeps the live arrangement of one workspace window: widget instances docked left, right, bottom,
 * floating or in the center, plus named center views that each hold a layout tree of center widget
 * ids. The constructor rebuilds this state from a WorkspaceLayoutDto, and FillLayout writes it
 * back. Public operations (Show, Spawn, Drop, Close, the view commands, and Release/Adopt for
 * moving views and widgets between windows through IWorkspaceHost) change the dock collections,
 * the view trees and the active, current and fullscreen selections. Those changes funnel into
 * UpdateShown, which recomputes each widget's IsShown flag. DeferShown batches that refresh during
 * multi-step edits.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using CYRINO.App.Stores;
using CYRINO.App.ViewModels;
using CYRINO.App.Helpers;
using CYRINO.Contracts.Dtos.Settings;
using CYRINO.Contracts.Enums;
using CYRINO.Contracts.Helpers;
using CYRINO.Contracts.Telemetry;
using CYRINO.Contracts.Interfaces.IManagers;
using Microsoft.Extensions.Logging;

namespace CYRINO.App.Workspace
{
  /// <summary>Arrangement of the window. Owns layout policy over IWorkspaceHost.</summary>
  public partial class WorkspaceViewModel : ViewModelBase
  {
    /// <summary>
    /// Factory for a widget's content. It is called once per created WidgetItem with the tool to
    /// build.
    /// </summary>
    private readonly Func<WorkspaceTool, object?> _createContent;
    private readonly IWorkspaceHost? _host;
    /// <summary>
    /// Last dock each tool was placed in. SetDock fills it, and GetSpawnDock reuses it so a new
    /// instance opens where that tool was last put.
    /// </summary>
    private readonly Dictionary<WorkspaceTool, WidgetDock> _lastDock = new();
    /// <summary>
    /// Id of the most recent center widget that became current. LeaveDocked uses it to send focus
    /// back to the center.
    /// </summary>
    private string? _lastCenterId;
    /// <summary>
    /// False while the constructor is loading the layout. Until it is set, UpdateShown does nothing
    /// and widget open/close logging is skipped.
    /// </summary>
    private readonly bool _ready;
    /// <summary>
    /// Nesting count of outstanding DeferShown scopes. UpdateShown is suppressed while it is above
    /// zero.
    /// </summary>
    private int _shownDeferrals;
    private readonly ILogger? _logger;

    /// <summary>
    /// Every widget instance owned by this workspace, in any dock. Adding to or removing from it
    /// hooks or unhooks property tracking and adjusts telemetry gauges.
    /// </summary>
    public ObservableCollection<WidgetItem> Widgets { get; } = new();
    public ObservableCollection<WidgetItem> Left { get; } = new();
    public ObservableCollection<WidgetItem> Right { get; } = new();
    public ObservableCollection<WidgetItem> Bottom { get; } = new();
    public ObservableCollection<WidgetItem> Floating { get; } = new();
    /// <summary>
    /// Center views in tab order. Outside the constructor, CloseView and ReleaseView keep at least
    /// one view in this list.
    /// </summary>
    public ObservableCollection<CenterViewItem> Views { get; } = new();

    /// <summary>
    /// Layout rebuild order matters: widgets are created and docked first, then views are built
    /// from the center widget ids, then the selection and active side widgets are resolved. Only
    /// after that is _ready set and visibility computed once.
    /// </summary>
    public WorkspaceViewModel(Func<WorkspaceTool, object?> createContent, WorkspaceLayoutDto layout, AppearanceStore? appearance = null, IWorkspaceHost? host = null, ILogger<WorkspaceViewModel>? logger = null, BrokerStore? broker = null, IStartupTimingManager? startup = null)
    {
      _createContent = createContent;
      _host = host;
      _logger = logger;
      Startup = startup;
      Appearance = appearance;
      Broker = broker;
      // Widgets react to broker capability changes. DisposeWidgets removes this handler.
      if (broker != null) broker.PropertyChanged += OnBrokerChanged;
      // HasBottomWidgets is computed, so it is re-announced whenever the bottom collection
      // changes.
      Bottom.CollectionChanged += (_, _) => OnPropertyChanged(nameof(HasBottomWidgets));
      // Subscribed before any widget is created, so loaded widgets are also tracked and counted.
      Widgets.CollectionChanged += OnWidgetsChanged;

      LeftWidth = layout.LeftWidth;
      RightWidth = layout.RightWidth;
      BottomHeight = layout.BottomHeight;

      var centerIds = new List<string>();
      // Placements are normalized before use. Each one becomes a new WidgetItem added to Widgets
      // by CreateItem.
      foreach (var p in WorkspaceHelpers.Normalize(layout.Widgets))
      {
        // Timestamp is taken only when a startup timing manager exists, so widget creation can be
        // recorded per tool.
        long ct = startup != null ? startup.GetTimestamp() : 0L;
        var item = CreateItem(p.Id, p.Tool);
        LoadPlacement(item, p);
        if (startup != null) startup.RecordViewModel(p.Tool, ct);
        // Center widgets only get their dock set here, not inserted into a tree, because their
        // positions come from the saved view trees below. Side and floating widgets are appended
        // to their dock collections in saved order.
        if (p.Dock == WidgetDock.Center) { SetDock(item, WidgetDock.Center); centerIds.Add(item.Id); }
        else Place(item, p.Dock, null);
      }
      // The helper builds the view list from the saved views, the saved center tree and the ids of
      // the center widgets just loaded.
      var views = CenterViewHelpers.Normalize(layout.Views, layout.Center, layout.SelectedViewId, centerIds);
      foreach (var v in views)
        Views.Add(new CenterViewItem(this, v.Id, v.Name) { Root = v.Root });
      string? selectedId = CenterViewHelpers.GetSelectedId(views, layout.SelectedViewId);
      // Setting SelectedView runs OnSelectedViewChanged, which marks the view selected. Its
      // UpdateShown call returns early because _ready is still false.
      SelectedView = Views.First(x => x.Id == selectedId);
      // Hooked after the initial views are added, so the flags are computed once by the next line
      // instead of once per add.
      Views.CollectionChanged += (_, _) => UpdateViewFlags();
      UpdateViewFlags();
      // A saved active id that matches no widget in that dock gives null, which leaves the dock
      // collapsed.
      LeftActive = Left.FirstOrDefault(x => x.Id == layout.LeftWidgetId);
      RightActive = Right.FirstOrDefault(x => x.Id == layout.RightWidgetId);
      BottomActive = Bottom.FirstOrDefault(x => x.Id == layout.BottomWidgetId);
      // From here on, visibility updates and widget open/close logging are live.
      _ready = true;
      UpdateShown();

      _logger?.LogInformation("Workspace loaded: {Widgets} widgets ({Tools}), {Views} views, showing {View}", Widgets.Count, string.Join(", ", Widgets.Select(x => x.Tool)), Views.Count, SelectedView.Name);
    }

    public IStartupTimingManager? Startup { get; }
    public AppearanceStore? Appearance { get; }
    public BrokerStore? Broker { get; }

    private void OnBrokerChanged(object? sender, System.ComponentModel.PropertyChangedEventArgs e)
    {
      // Only capability or active-broker changes affect availability, so other broker property
      // changes are ignored.
      if (e.PropertyName is nameof(BrokerStore.Capabilities) or nameof(BrokerStore.ActiveBroker))
        foreach (var widget in Widgets)
          UpdateAvailability(widget);
    }

    /// <summary>
    /// Refreshes a widget's broker label and unavailable text. Capabilities declared by the content
    /// take precedence over the catalog defaults for the tool. With no broker store,
    /// UnavailableText is set to null and ActiveBroker is left unchanged.
    /// </summary>
    internal void UpdateAvailability(WidgetItem widget)
    {
      if (Broker != null) widget.ActiveBroker = Broker.ActiveBroker;
      widget.UnavailableText = Broker?.GetUnavailableText(((widget.Content as IWidgetRequirements)?.RequiredCapabilities) ?? WidgetCatalog.GetRequiredCapabilities(widget.Tool));
    }

    /// <summary>The center view currently shown.</summary>
    [ObservableProperty, NotifyPropertyChangedFor(nameof(HasCenterWidgets))] public partial CenterViewItem? SelectedView { get; set; }

    /// <summary>The selected view's center node tree.</summary>
    public CenterNodeDto? CenterRoot => SelectedView.Root;
    /// <summary>
    /// Raised by RaiseCenterChanged whenever a view tree, the center membership or the center's
    /// emptiness may have changed.
    /// </summary>
    public event Action? CenterChanged;
    public bool HasCenterWidgets => CenterRoot != null;

    /// <summary>
    /// Window minimized state. Its change handler refreshes visibility, since GetShown hides every
    /// non-floating widget while it is true.
    /// </summary>
    [ObservableProperty] public partial bool IsWindowMinimized { get; set; }

    /// <summary>Switch the center to another view.</summary>
    public void SelectView(CenterViewItem view) { if (Views.Contains(view)) SelectedView = view; }

    /// <summary>Create and switch to a new empty view.</summary>
    [RelayCommand]
    public void AddView()
    {
      // The name comes from a helper that is given all existing view names. The new view starts
      // with no tree, so its center is empty.
      var view = new CenterViewItem(this, CenterViewHelpers.NewId(), CenterViewHelpers.GetNewName(Views.Select(x => x.Name)));
      Views.Add(view);
      _logger?.LogInformation("View added: {View}", view.Name);
      SelectedView = view;
    }

    /// <summary>Copy a view's arrangement into a new view.</summary>
    public void DuplicateView(CenterViewItem source)
    {
      // Returns when the source is not one of this workspace's views. Otherwise the copy is
      // inserted directly after it.
      int index = Views.IndexOf(source);
      if (index < 0) return;
      // Maps each original center widget id to its copy's id, so the helper can rebuild the tree
      // pointing at the new instances.
      var map = new Dictionary<string, string>();
      foreach (var widgetId in CenterLayoutHelpers.GetWidgetIds(source.Root).ToList())
      {
        var old = Find(widgetId);
        if (old == null) continue;
        var copy = CreateItem(NewId(old.Tool), old.Tool);
        // Placement is copied by a save/load round trip, which also carries link group, sources
        // and content state into the copy.
        LoadPlacement(copy, SavePlacement(old));
        // The copy is docked in the center but not inserted into any tree yet. It enters the tree
        // only through the duplicated root built below.
        SetDock(copy, WidgetDock.Center);
        map[widgetId] = copy.Id;
      }
      var dto = CenterViewHelpers.Duplicate(source.Name, source.Root, map, Views.Select(x => x.Name));
      var view = new CenterViewItem(this, dto.Id, dto.Name) { Root = dto.Root };
      Views.Insert(index + 1, view);
      SelectedView = view;
    }

    /// <summary>Remove a view and close its widgets. A workspace always keeps one view.</summary>
    public void CloseView(CenterViewItem view)
    {
      int index = Views.IndexOf(view);
      // The last remaining view cannot be closed.
      if (index < 0 || Views.Count <= 1) return;
      _logger?.LogInformation("View closed: {View}", view.Name);
      // A new selection is chosen from the remaining views before anything is removed, so
      // SelectedView never points at a removed view.
      if (SelectedView == view)
      {
        var rest = Views.Where(x => x != view).ToList();
        SelectedView = rest[CenterViewHelpers.GetIndexAfterClose(index, rest.Count)];
      }
      // The id list is snapshotted because each Close removes the widget from this same view's
      // tree, replacing view.Root during the loop.
      foreach (var id in CenterLayoutHelpers.GetWidgetIds(view.Root).ToList())
      {
        var widget = Find(id);
        if (widget != null) Close(widget);
      }
      // Removing the view also recomputes CanClose and CanMove flags through the Views collection
      // handler.
      Views.Remove(view);
      RaiseCenterChanged();
    }

    /// <summary>Move a view to a slot in the tab strip.</summary>
    public void MoveView(CenterViewItem view, int slot)
    {
      int from = Views.IndexOf(view);
      if (from < 0) return;
      // The helper turns a tab-strip slot into a target index. When that equals the current index,
      // nothing moves.
      int to = CenterViewHelpers.GetMoveIndex(from, slot, Views.Count);
      if (to != from) Views.Move(from, to);
    }

    /// <summary>Move a view one tab over.</summary>
    public void MoveViewBy(CenterViewItem view, int step)
    {
      int from = Views.IndexOf(view);
      int to = from + step;
      // Out-of-range targets are ignored. For example, with 3 views, moving the last one (index 2)
      // by +1 gives 3, which is not below 3, so nothing happens.
      if (from < 0 || to < 0 || to >= Views.Count || to == from) return;
      Views.Move(from, to);
    }

    /// <summary>Whether views can move to another window.</summary>
    public bool CanMoveViewsOut => _host != null;

    /// <summary>Other windows a view can move to.</summary>
    public IReadOnlyList<ViewMoveTarget> GetMoveTargets() => _host?.GetMoveTargets(this) ?? Array.Empty<ViewMoveTarget>();

    /// <summary>
    /// Within the same workspace, a move only reorders when a slot is given. Otherwise the host
    /// performs the cross-window move.
    /// </summary>
    public void MoveViewTo(CenterViewItem view, WorkspaceViewModel to, int? slot = null) { if (to == this) { if (slot is int local) MoveView(view, local); return; } _host?.MoveView(view, to, slot); }
    public void DetachView(CenterViewItem view, double? x = null, double? y = null) => _host?.DetachView(view, x, y);

    /// <summary>
    /// Detaches a view and its center widgets for transfer to another workspace without closing or
    /// disposing them. Returns null if the view is not here.
    /// </summary>
    public CenterViewTransfer? ReleaseView(CenterViewItem view)
    {
      int index = Views.IndexOf(view);
      if (index < 0) return null;
      // Ids in the tree that match no widget are dropped from the transfer list.
      var widgets = CenterLayoutHelpers.GetWidgetIds(view.Root).Select(Find).OfType<WidgetItem>().ToList();
      foreach (var widget in widgets)
      {
        // All references to each leaving widget are cleared so this workspace keeps no fullscreen,
        // current or focus-return pointer to it.
        if (FullscreenWidget == widget) FullscreenWidget = null;
        if (CurrentWidget == widget) CurrentWidget = null;
        if (_lastCenterId == widget.Id) _lastCenterId = null;
        // Removing from Widgets unhooks property tracking and lowers the gauge. The widget keeps
        // its center dock and the view keeps its tree, so both travel intact.
        Widgets.Remove(widget);
        widget.Workspace = null;
      }
      // Keeps the one-view rule: releasing the only view first adds an empty replacement, which is
      // then selected below.
      if (Views.Count == 1) Views.Add(new CenterViewItem(this, CenterViewHelpers.NewId(), "Main"));
      if (SelectedView == view)
      {
        var rest = Views.Where(x => x != view).ToList();
        SelectedView = rest[CenterViewHelpers.GetIndexAfterClose(index, rest.Count)];
      }
      Views.Remove(view);
      RaiseCenterChanged();
      // The transfer carries the original tree, which still uses this workspace's widget ids.
      // AdoptView remaps them on arrival.
      return new CenterViewTransfer(view.Id, view.Name, view.Root, widgets);
    }

    public CenterViewItem AdoptView(CenterViewTransfer transfer, int? slot = null)
    {
      // Builds a map from the incoming widget ids to ids that do not clash with widgets already
      // here. Each widget is renamed through it, and the tree is copied with the same map.
      var map = CenterViewHelpers.GetTransferIds(transfer.Widgets.Select(x => x.Id), Widgets.Select(x => x.Id));
      foreach (var widget in transfer.Widgets)
      {
        widget.Id = map[widget.Id];
        widget.Workspace = this;
        Widgets.Add(widget);
      }
      // The view keeps its own id unless a view here already uses it, in which case it gets a
      // fresh id.
      var view = new CenterViewItem(this, Views.Any(x => x.Id == transfer.Id) ? CenterViewHelpers.NewId() : transfer.Id, transfer.Name) { Root = CenterLayoutHelpers.Copy(transfer.Root, map) };
      // The slot is clamped to 0..Count. With no slot, the view goes at the end. For example, slot
      // 9 with 3 views inserts at index 3.
      Views.Insert(slot is int value ? Math.Clamp(value, 0, Views.Count) : Views.Count, view);
      SelectedView = view;
      RaiseCenterChanged();
      return view;
    }

    /// <summary>
    /// Same-window moves are a plain Drop. Otherwise the host hands the widget to the other
    /// workspace.
    /// </summary>
    public void MoveWidgetTo(WidgetItem widget, WorkspaceViewModel to, WidgetDock dock, int? index = null, string? targetId = null, DropEdge edge = DropEdge.Right, string? viewId = null) { if (to == this) Drop(widget, dock, index, targetId, edge, viewId); else _host?.MoveWidget(widget, to, dock, index, targetId, edge, viewId); }

    /// <summary>
    /// Detaches one widget for transfer, without disposing its content. Returns false if it does
    /// not belong here.
    /// </summary>
    public bool ReleaseWidget(WidgetItem widget)
    {
      if (!Widgets.Contains(widget)) return false;
      // Suppresses visibility refreshes until the method returns, so the several removals below
      // trigger a single UpdateShown.
      using var deferral = DeferShown();
      if (FullscreenWidget == widget) FullscreenWidget = null;
      // Remove takes the widget out of its dock or center tree and sets Dock to null.
      if (widget.Dock != null) Remove(widget);
      if (CurrentWidget == widget) CurrentWidget = null;
      if (_lastCenterId == widget.Id) _lastCenterId = null;
      Widgets.Remove(widget);
      widget.Workspace = null;
      return true;
    }

    public void AdoptWidget(WidgetItem widget, WidgetDock dock, int? index = null, string? targetId = null, DropEdge edge = DropEdge.Right, string? viewId = null)
    {
      // The incoming id is made unique against the ids already here before the widget joins
      // Widgets.
      widget.Id = WorkspaceHelpers.GetFreeId(widget.Id, Widgets.Select(x => x.Id).ToHashSet());
      widget.Workspace = this;
      Widgets.Add(widget);
      Drop(widget, dock, index, targetId, edge, viewId);
      // Fallback for when Drop returns before docking the widget, for example when targetId is the
      // widget's own id. It then goes into the selected view's center.
      if (widget.Dock == null) Place(widget, WidgetDock.Center);
    }

    /// <summary>
    /// True only for a workspace with a single view, an empty center tree and no open widget.
    /// </summary>
    public bool IsEmpty => Views.Count == 1 && Views[0].Root == null && !Widgets.Any(x => x.IsOpen);

    /// <summary>Switch to the next or previous view.</summary>
    public void CycleView(int step)
    {
      // Cycling needs at least two views and is blocked while a widget is fullscreen.
      if (Views.Count < 2 || FullscreenWidget != null) return;
      SelectedView = Views[CenterViewHelpers.Cycle(Views.IndexOf(SelectedView), Views.Count, step)];
    }

    /// <summary>Start renaming a view.</summary>
    public void BeginRenameView(CenterViewItem view) { foreach (var item in Views) item.IsRenaming = false; view.RenameText = view.Name; view.IsRenaming = true; }

    /// <summary>Apply a view rename.</summary>
    public void CommitRenameView(CenterViewItem view)
    {
      // Only a rename in progress is applied. A repeated commit after the flag is cleared does
      // nothing.
      if (!view.IsRenaming) return;
      view.IsRenaming = false;
      // When the helper returns no usable name, the old name stays.
      if (CenterViewHelpers.CleanName(view.RenameText) is string name) view.Name = name;
    }

    /// <summary>Cancel a view rename.</summary>
    public void CancelRenameView(CenterViewItem view) => view.IsRenaming = false;

    /// <summary>Find the view holding a widget.</summary>
    public CenterViewItem? FindView(string widgetId) => Views.FirstOrDefault(x => IsInView(x, widgetId));

    /// <summary>Which left widget's content is showing (null = collapsed).</summary>
    [ObservableProperty] public partial WidgetItem? LeftActive { get; set; }

    /// <summary>Which right widget's content is showing (null = collapsed).</summary>
    [ObservableProperty] public partial WidgetItem? RightActive { get; set; }

    /// <summary>Which bottom widget's content is showing (null = collapsed).</summary>
    [ObservableProperty] public partial WidgetItem? BottomActive { get; set; }
    /// <summary>
    /// Computed from Bottom. It is re-announced by the Bottom collection handler set up in the
    /// constructor.
    /// </summary>
    public bool HasBottomWidgets => Bottom.Count > 0;
    /// <summary>
    /// Dock sizes are plain properties copied to and from the layout DTO. They raise no change
    /// notifications.
    /// </summary>
    public double LeftWidth { get; set; }
    public double RightWidth { get; set; }
    public double BottomHeight { get; set; }

    /// <summary>Any widget by id.</summary>
    public WidgetItem? Find(string id) => Widgets.FirstOrDefault(x => x.Id == id);

    /// <summary>The spotlight widget (null = none; single focus system).</summary>
    [ObservableProperty] public partial WidgetItem? FullscreenWidget { get; set; }

    /// <summary>The last-used widget; target of commands.</summary>
    [ObservableProperty] public partial WidgetItem? CurrentWidget { get; set; }

    /// <summary>Collapse a widget back to its dock if focus is leaving it; its focus returns to the last-used center widget. Never a fullscreen widget.</summary>
    public bool LeaveDocked(WidgetItem? widget)
    {
      // Applies only to an active side widget that is not fullscreen. Anything else returns false
      // untouched.
      if (widget == null || !widget.IsSide || !widget.IsActive || widget.IsFullscreen) return false;
      // Pinned widgets stay expanded. Only unpinned ones collapse when focus leaves.
      bool unstick = !widget.IsPinned;
      if (unstick) Collapse(widget);
      // The helper picks the focus target from the last center widget id and the ids in the
      // current center tree. It may return none.
      string? id = WorkspaceHelpers.GetFocusReturnId(_lastCenterId, CenterLayoutHelpers.GetWidgetIds(CenterRoot));
      // With no center widget to focus, the result reports only whether a collapse happened.
      if (id == null || Find(id) is not WidgetItem center) return unstick;
      CurrentWidget = center; center.RequestFocus(); return true;
    }

    /// <summary>Toggle the spotlight on a widget (default: current).</summary>
    public void ToggleFullscreen(WidgetItem? widget = null)
    {
      // With no argument, the current fullscreen widget is targeted first, so a call while
      // fullscreen turns it off. Otherwise the current widget is used.
      widget ??= FullscreenWidget ?? CurrentWidget;
      if (widget == null || !widget.IsOpen) return;
      // Toggling the same widget clears the spotlight. A different widget replaces it.
      FullscreenWidget = FullscreenWidget == widget ? null : widget;
    }

    /// <summary>Show a tool and give it keyboard focus.</summary>
    public void Focus(WorkspaceTool tool) { var w = Show(tool); CurrentWidget = w; w.RequestFocus(); }

    /// <summary>Show a tool: reuse a shown instance if any, else a new one.</summary>
    public WidgetItem Show(WorkspaceTool tool)
    {
      // With no open instance, a new one is spawned, which also reveals, selects and focuses it.
      if (FindShown(tool) is not WidgetItem item) return Spawn(tool);
      Reveal(item);
      return item;
    }

    /// <summary>A shown instance of the tool, preferring the current view's.</summary>
    public WidgetItem? FindShown(WorkspaceTool tool)
    {
      // Preference order: the current widget if it is an open instance of the tool, then an open
      // side or floating instance or one in the selected view, then any open instance in another
      // view.
      if (CurrentWidget is WidgetItem current && current.IsOpen && current.Tool == tool) return current;
      var matches = Widgets.Where(x => x.Tool == tool && x.IsOpen).ToList();
      return matches.FirstOrDefault(x => !x.IsCenter || IsInView(SelectedView, x.Id)) ?? matches.FirstOrDefault();
    }

    /// <summary>Always a brand-new instance.</summary>
    public WidgetItem Spawn(WorkspaceTool tool)
    {
      // Deferred so creating, placing and revealing cause one visibility refresh.
      using var deferral = DeferShown();
      var item = CreateItem(NewId(tool), tool);
      // The dock is the tool's last-used dock, or its default if the tool has never been docked.
      Place(item, GetSpawnDock(tool));
      Reveal(item);
      CurrentWidget = item;
      item.RequestFocus();
      return item;
    }

    /// <summary>Release every widget. Called when the window closes.</summary>
    public void DisposeWidgets()
    {
      // The broker subscription is removed so a closed window stops receiving capability updates.
      if (Broker != null) Broker.PropertyChanged -= OnBrokerChanged;
      // Content is disposed, but the widgets stay in Widgets and in their docks.
      foreach (var widget in Widgets) (widget.Content as IDisposable)?.Dispose();
    }

    /// <summary>Hotkey: spawn-only tools create a new instance each press; others toggle.</summary>
    public void Toggle(WorkspaceTool tool)
    {
      // Spawn-only tools create a new instance on every press and never toggle off.
      if (WorkspaceHelpers.HotkeySpawns(tool)) { Spawn(tool); return; }
      // Only the three active side slots count as shown here. An instance in the center or
      // floating is never collapsed and goes through Show instead.
      var shown = new[] { LeftActive, RightActive, BottomActive }.FirstOrDefault(x => x?.Tool == tool);
      if (shown != null) Collapse(shown); else Show(tool);
    }

    public void ToggleSide(WidgetItem widget) { if (widget.IsActive) Collapse(widget); else Reveal(widget); }
    /// <summary>
    /// Clears whichever active slot holds the widget. The slot change handlers then clear its
    /// IsActive flag and refresh visibility.
    /// </summary>
    public void Collapse(WidgetItem widget)
    {
      if (LeftActive == widget) LeftActive = null;
      if (RightActive == widget) RightActive = null;
      if (BottomActive == widget) BottomActive = null;
    }

    /// <summary>Restack a widget within or across docks, at the index edge, or around another widget.</summary>
    public void Drop(WidgetItem widget, WidgetDock dock, int? index = null, string? targetId = null, DropEdge edge = DropEdge.Right, string? viewId = null)
    {
      // All moves below batch their visibility changes into one refresh at the end.
      using var deferral = DeferShown();
      if (dock == WidgetDock.Center)
      {
        // An unknown or missing viewId falls back to the selected view.
        var view = (viewId == null ? null : Views.FirstOrDefault(x => x.Id == viewId)) ?? SelectedView;
        // Dropping a widget relative to itself does nothing.
        if (targetId == widget.Id) return;
        var old = widget.IsCenter ? FindView(widget.Id) : null;
        // Dropping a widget onto the view that already holds it, named by id (as on a tab), only
        // switches to that view.
        if (viewId != null && old == view) { SelectedView = view; return; }
        // Moving between center positions only edits the trees. A widget coming from a side dock
        // leaves it and is marked center before insertion.
        if (old != null) old.Root = CenterLayoutHelpers.Remove(old.Root, widget.Id);
        else { if (widget.Dock != null) Remove(widget); SetDock(widget, WidgetDock.Center); }
        // The helper inserts the widget next to targetId on the given edge. The updated root is
        // then stored back on the view.
        view.Root = CenterLayoutHelpers.Insert(view.Root, widget.Id, targetId, edge);
        SelectedView = view;
        RaiseCenterChanged();
        return;
      }
      // Reordering within the same side dock. Floating widgets have no order, so they skip this
      // and are just revealed.
      if (widget.Dock == dock && dock != WidgetDock.Floating)
      {
        var dest = GetSideHost(dock);
        // The index is a slot counted before removal, so it shifts down when moving right. For
        // example, with 4 widgets, dropping index 1 at slot 3 moves it to 2. A null index gives 4,
        // then 3, which means last.
        int oldIndex = dest.IndexOf(widget), to = (index ?? dest.Count); if (to > oldIndex) to--;
        if (to != oldIndex) dest.Move(oldIndex, Math.Clamp(to, 0, dest.Count - 1));
      }
      else if (widget.Dock != dock) { if (widget.Dock != null) Remove(widget); Place(widget, dock, index); }
      // For side docks, the widget becomes the active one, current and focused.
      Reveal(widget);
    }

    /// <summary>Close a widget instance.</summary>
    public void Close(WidgetItem widget)
    {
      // Remove clears the widget from its dock, and SetDock(null) then drops any fullscreen and
      // current references to it.
      if (widget.Dock != null) Remove(widget);
      SetDock(widget, null);
      (widget.Content as IWidgetOpenState)?.SetOpen(false);
      Widgets.Remove(widget);
      (widget.Content as IDisposable)?.Dispose();
    }

    /// <summary>Write this arrangement into a layout DTO.</summary>
    public void FillLayout(WorkspaceLayoutDto layout)
    {
      // Dock sizes and the active side ids are saved. A null active id means the dock is
      // collapsed.
      layout.LeftWidth = LeftWidth; layout.RightWidth = RightWidth; layout.BottomHeight = BottomHeight;
      layout.LeftWidgetId = LeftActive?.Id; layout.RightWidgetId = RightActive?.Id; layout.BottomWidgetId = BottomActive?.Id;
      layout.Views = Views.Select(x => new CenterViewDto { Id = x.Id, Name = x.Name, Root = x.Root }).ToList();
      layout.SelectedViewId = SelectedView.Id;
      // Center trees are saved per view, so the single-center field is cleared.
      layout.Center = null;
      // Widgets are saved in order: center widgets view by view in tree order, then Left, Right,
      // Bottom and Floating. Widgets found in neither a view tree nor a dock are not saved.
      layout.Widgets = Views.SelectMany(x => CenterLayoutHelpers.GetWidgetIds(x.Root)).Select(Find).OfType<WidgetItem>().Concat(Left).Concat(Right).Concat(Bottom).Concat(Floating).Select(SavePlacement).ToList();
    }

    /// <summary>
    /// Snapshots one widget into a placement DTO. It needs a non-null Dock, which every widget
    /// passed in by FillLayout and DuplicateView has.
    /// </summary>
    private static WidgetPlacementDto SavePlacement(WidgetItem widget)
    {
      var p = new WidgetPlacementDto { Id = widget.Id, Tool = widget.Tool, Dock = widget.Dock!.Value, FloatX = widget.FloatX, FloatY = widget.FloatY,
        FloatWidth = widget.FloatWidth, FloatHeight = widget.FloatHeight, FloatState = widget.FloatState, FloatScreen = widget.FloatScreen,
        IsPinned = widget.IsPinned, SideWidth = widget.SideWidth, BottomHeight = widget.BottomHeight };
      // Link group, sources and content state are saved only when the content or the widget
      // supports them.
      if (widget.Content is ILinkable linkable) p.LinkGroup = linkable.Link.Group;
      widget.SaveSources(p);
      (widget.Content as IWidgetState)?.SaveState(p);
      return p;
    }

    /// <summary>
    /// Inverse of SavePlacement. It restores geometry, pin and sizes, then the link group, sources
    /// and content state. Id, tool and dock are not applied here.
    /// </summary>
    private static void LoadPlacement(WidgetItem widget, WidgetPlacementDto placement)
    {
      widget.FloatX = placement.FloatX; widget.FloatY = placement.FloatY;
      widget.FloatWidth = placement.FloatWidth; widget.FloatHeight = placement.FloatHeight;
      widget.FloatState = placement.FloatState; widget.FloatScreen = placement.FloatScreen;
      widget.IsPinned = placement.IsPinned;
      widget.SideWidth = placement.SideWidth; widget.BottomHeight = placement.BottomHeight;
      if (widget.Content is ILinkable linkable) linkable.Link.Group = placement.LinkGroup;
      widget.LoadSources(placement);
      (widget.Content as IWidgetState)?.LoadState(placement);
    }

    private WidgetItem CreateItem(string id, WorkspaceTool tool)
    {
      // The telemetry scope covers constructing the item, including the content factory call.
      WidgetItem item; using (var scope = UiTelemetry.Measure("ui.workspace.widget")) item = new WidgetItem(id, tool, _createContent(tool)) { Workspace = this };
      if (item.Content is IWidgetRequirements requirements)
        requirements.RequirementsChanged += () => item.Workspace?.UpdateAvailability(item);
      UpdateAvailability(item);
      // Adding to Widgets hooks property tracking. The caller must still dock the item.
      Widgets.Add(item);
      return item;
    }

    /// <summary>
    /// Starts from the tool's default id and asks the helper for one not already used by any widget
    /// here.
    /// </summary>
    private string NewId(WorkspaceTool tool) => WorkspaceHelpers.GetFreeId(WorkspaceHelpers.GetDefaultId(tool), Widgets.Select(x => x.Id).ToHashSet());

    private WidgetDock GetSpawnDock(WorkspaceTool tool) => _lastDock.TryGetValue(tool, out var dock) ? dock : WorkspaceHelpers.GetDefaultDock(tool);

    /// <summary>The collection backing one of the side docks.</summary>
    private ObservableCollection<WidgetItem> GetSideHost(WidgetDock dock) => dock switch { WidgetDock.Left => Left, WidgetDock.Right => Right, WidgetDock.Bottom => Bottom, _ => Floating };

    /// <summary>
    /// Every dock change goes through here: any re-dock ends fullscreen for the widget, and
    /// undocking also drops it as current. A non-null dock is remembered for the tool's next spawn.
    /// </summary>
    private void SetDock(WidgetItem widget, WidgetDock? dock)
    {
      if (FullscreenWidget == widget) FullscreenWidget = null;
      if (dock == null && CurrentWidget == widget) CurrentWidget = null;
      widget.Dock = dock;
      if (dock is WidgetDock value) _lastDock[widget.Tool] = value;
    }

    /// <summary>
    /// Center placement appends to the selected view's tree. Side placement inserts at index only
    /// when it is within 0..Count, otherwise appends.
    /// </summary>
    private void Place(WidgetItem widget, WidgetDock dock, int? index = null)
    {
      SetDock(widget, dock);
      if (dock == WidgetDock.Center) { SelectedView.Root = CenterLayoutHelpers.Insert(SelectedView.Root, widget.Id); RaiseCenterChanged(); return; }
      var host = GetSideHost(dock);
      if (index is int i && i >= 0 && i <= host.Count) host.Insert(i, widget); else host.Add(widget);
    }

    /// <summary>
    /// Takes a widget out of its current dock or view tree. It sets Dock directly rather than
    /// through SetDock, so fullscreen, current and _lastDock are not touched here.
    /// </summary>
    private void Remove(WidgetItem widget)
    {
      Collapse(widget);
      // A center widget is removed from whichever view contains it. If none does, only the dock is
      // cleared.
      if (widget.IsCenter) { if (FindView(widget.Id) is CenterViewItem view) view.Root = CenterLayoutHelpers.Remove(view.Root, widget.Id); widget.Dock = null; RaiseCenterChanged(); }
      else { GetSideHost(widget.Dock!.Value).Remove(widget); widget.Dock = null; }
    }

    /// <summary>
    /// Brings a widget into view according to its dock. Side and floating widgets also become
    /// current and focused.
    /// </summary>
    private void Reveal(WidgetItem widget)
    {
      switch (widget.Dock)
      {
        case WidgetDock.Left: LeftActive = widget; break;
        case WidgetDock.Right: RightActive = widget; break;
        case WidgetDock.Bottom: BottomActive = widget; break;
        case WidgetDock.Floating: break;
        // A center widget's view is selected, but current widget and focus stay unchanged.
        case WidgetDock.Center: if (FindView(widget.Id) is CenterViewItem view) SelectedView = view; return;
        default: return;
      }
      CurrentWidget = widget; widget.RequestFocus();
    }

    private static bool IsInView(CenterViewItem view, string widgetId) => CenterLayoutHelpers.Contains(view.Root, widgetId);

    /// <summary>
    /// Per-view flags for the tab strip: closing needs more than one view, and the first and last
    /// views cannot move further left or right.
    /// </summary>
    private void UpdateViewFlags()
    {
      for (int i = 0; i < Views.Count; i++)
      {
        Views[i].CanClose = Views.Count > 1;
        Views[i].CanMoveLeft = i > 0;
        Views[i].CanMoveRight = i < Views.Count - 1;
      }
    }

    /// <summary>
    /// HasCenterWidgets is announced, listeners are told the center changed, and visibility is
    /// refreshed.
    /// </summary>
    private void RaiseCenterChanged() { OnPropertyChanged(nameof(HasCenterWidgets)); CenterChanged?.Invoke(); UpdateShown(); }
    /// <summary>
    /// Keeps IsActive on widgets in step with the three active side slots.
    /// </summary>
    private void Activate(WidgetItem? oldValue, WidgetItem? newValue) { if (oldValue != null) oldValue.IsActive = false; if (newValue != null) newValue.IsActive = true; UpdateShown(); }
    private void OnWidgetsChanged(object? sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
    {
      // Removed widgets are unhooked and counted down. Logging happens only after loading, so the
      // startup build is not logged widget by widget.
      foreach (var widget in e.OldItems?.OfType<WidgetItem>() ?? Array.Empty<WidgetItem>())
      {
        widget.PropertyChanged -= OnWidgetPropertyChanged;
        TelemetryCounters.Shared.AdjustGauge("widgets." + widget.Tool, -1);
        if (_ready) _logger?.LogInformation("Widget closed: {Tool} {Id}", widget.Tool, widget.Id);
      }
      foreach (var widget in e.NewItems?.OfType<WidgetItem>() ?? Array.Empty<WidgetItem>())
      {
        widget.PropertyChanged += OnWidgetPropertyChanged;
        TelemetryCounters.Shared.AdjustGauge("widgets." + widget.Tool, 1);
        if (_ready) _logger?.LogInformation("Widget opened: {Tool} {Id}", widget.Tool, widget.Id);
      }
      UpdateShown();
    }
    /// <summary>
    /// Only dock and float-minimized changes affect visibility.
    /// </summary>
    private void OnWidgetPropertyChanged(object? sender, System.ComponentModel.PropertyChangedEventArgs e) { if (e.PropertyName is nameof(WidgetItem.Dock) or nameof(WidgetItem.IsFloatMinimized)) UpdateShown(); }
    private void UpdateShown()
    {
      // Refreshes are skipped during construction and while any DeferShown scope is open.
      if (!_ready || _shownDeferrals > 0) return;
      // The snapshot lets IsShown handlers change Widgets safely. Undocked widgets keep their last
      // IsShown value.
      foreach (var widget in Widgets.ToList()) if (widget.Dock is WidgetDock dock) widget.IsShown = GetShown(widget, dock);
    }

    /// <summary>
    /// Each call must be paired with disposing the returned value. Scopes nest, and only the
    /// outermost dispose refreshes.
    /// </summary>
    private Deferral DeferShown() { _shownDeferrals++; return new Deferral(this); }

    /// <summary>
    /// Floating widgets follow only their own minimized state. All other widgets are hidden while
    /// the window is minimized and are otherwise shown when fullscreen, when in the selected view
    /// (center) or when active (side).
    /// </summary>
    private bool GetShown(WidgetItem widget, WidgetDock dock) => dock switch
    {
      WidgetDock.Floating => !widget.IsFloatMinimized,
      _ => !IsWindowMinimized && (FullscreenWidget == widget || (dock == WidgetDock.Center ? IsInView(SelectedView, widget.Id) : widget.IsActive))
    };
    private readonly struct Deferral(WorkspaceViewModel workspace) : IDisposable
    {
      /// <summary>
      /// Decrements the shared counter. When it reaches zero, the deferred refresh runs once.
      /// </summary>
      public void Dispose() { if (--workspace._shownDeferrals == 0) workspace.UpdateShown(); }
    }

    /// <summary>
    /// Keeps each view's IsSelected in step and refreshes visibility for the newly shown tree.
    /// </summary>
    partial void OnSelectedViewChanged(CenterViewItem? oldValue, CenterViewItem? newValue)
    {
      if (oldValue != null) _logger?.LogInformation("View switched to {View}", newValue.Name);
      if (oldValue != null) oldValue.IsSelected = false; newValue.IsSelected = true;
      // A current center widget outside the new view stops being current, so commands do not
      // target a hidden widget.
      WidgetItem? current = CurrentWidget; if (current != null && current.IsCenter && !IsInView(newValue, current.Id)) CurrentWidget = null;
      UpdateShown();
    }

    partial void OnIsWindowMinimizedChanged(bool value)
    {
      UpdateShown();
    }

    partial void OnLeftActiveChanged(WidgetItem? oldValue, WidgetItem? newValue)
    {
      this.Activate(oldValue, newValue);
    }

    partial void OnRightActiveChanged(WidgetItem? oldValue, WidgetItem? newValue)
    {
      this.Activate(oldValue, newValue);
    }

    partial void OnBottomActiveChanged(WidgetItem? oldValue, WidgetItem? newValue)
    {
      this.Activate(oldValue, newValue);
    }

    partial void OnFullscreenWidgetChanged(WidgetItem? oldValue, WidgetItem? newValue)
    {
      if (oldValue != null) oldValue.IsFullscreen = false;
      if (newValue != null) newValue.IsFullscreen = true;
      this.UpdateShown();
    }

    partial void OnCurrentWidgetChanged(WidgetItem? oldValue, WidgetItem? newValue)
    {
      if (oldValue != null) oldValue.IsCurrent = false;
      if (newValue != null) newValue.IsCurrent = true;
      // Center widgets that become current are remembered as the focus-return target for
      // LeaveDocked.
      if (newValue != null && newValue.IsCenter) _lastCenterId = newValue.Id;
    }
  }
}
