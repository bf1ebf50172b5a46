/*
 * Places widget frames into the center split layout, the side and bottom panels, the fullscreen
 * host and floating windows, and draws the feedback for dragging widgets between them. Frames come
 * from GetFrame and are always passed through Detach before being re-parented, so a frame never
 * has two visual parents at once. Center views are built lazily: the selected view builds at once,
 * and the others page in through one low-priority dispatcher pass per step. Panel heights, side
 * widths, center split sizes and floating bounds are written back to each WidgetItem and to the
 * view model's shared defaults when a panel is swapped, a splitter drag ends or a window closes.
 */
using System.Collections.ObjectModel;
using System.Runtime.CompilerServices;
using System.Windows.Input;
using Avalonia;
using Avalonia.Animation;
using Avalonia.Automation;
using Avalonia.Automation.Peers;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Layout;
using Avalonia.Media;
using Avalonia.Threading;
using Avalonia.VisualTree;
using CYRINO.App.Helpers;
using CYRINO.Contracts.Dtos.Settings;
using CYRINO.Contracts.Enums;
using CYRINO.Contracts.Helpers;

namespace CYRINO.App.Workspace;

public partial class WorkspaceView : UserControl
{
    /// <summary>
    /// Row 3 of CenterColumn holds the bottom widget and row 2 its splitter. A null widget
    /// collapses both rows to zero and hides the splitter.
    /// </summary>
    private void ApplyBottom(WidgetItem? active)
    {
        var bottomRow = CenterColumn.RowDefinitions[3];
        // The outgoing widget's measured height is saved before its frame is removed, so it
        // reopens at the same size. Reapplying the widget already shown records nothing.
        if (BottomHost.Child is Control detachCurrent && !ReferenceEquals(detachCurrent.DataContext, active)
            && detachCurrent.DataContext is WidgetItem detached)
        {
            StoreBottomHeight(detached, bottomRow.ActualHeight);
        }
        if (BottomHost.Child is Control detachNow && !ReferenceEquals(detachNow.DataContext, active))
            BottomHost.Child = null;

        var row = CenterColumn.RowDefinitions[2];
        if (active is null)
        {
            bottomRow.Height = new GridLength(0);
            row.Height = new GridLength(0);
            BottomSplitter.IsVisible = false;
            return;
        }

        var frame = GetFrame(active);
        // While the widget is fullscreen its frame stays with the fullscreen host, but the row is
        // still sized so the panel is ready when Restore puts the frame back.
        if (!ReferenceEquals(BottomHost.Child, frame) && !ReferenceEquals(active, _fullscreen))
        {
            Detach(frame);
            BottomHost.Child = frame;
        }

        // The widget's own height wins, then the shared default, clamped to MinPanelHeight. For
        // example, a widget with no stored height and a shared value of 300 gets
        // Max(MinPanelHeight, 300).
        var height = active.BottomHeight ?? _viewModel!.BottomHeight;
        bottomRow.Height = new GridLength(Math.Max(MinPanelHeight, height));
        row.Height = new GridLength(SplitterSize);
        BottomSplitter.IsVisible = true;
    }

    private void SetCurrent(WidgetItem? widget)
    {
        if (_viewModel is not null) _viewModel.CurrentWidget = widget;
    }

    private void ApplyFullscreen()
    {
        var widget = _viewModel?.FullscreenWidget;
        if (ReferenceEquals(widget, _fullscreen)) return;
        var previous = _fullscreen;
        // _fullscreen is updated before Restore runs, because RebuildCenter and ApplyBottom skip
        // the fullscreen widget; once the field has moved on, the previous widget's frame can go
        // back into its slot.
        _fullscreen = widget;

        if (previous is not null) Restore(previous);
        if (widget is null) return;

        // A floating widget goes fullscreen by maximizing its own window instead of moving its
        // frame to the main window.
        if (_windows.TryGetValue(widget.Id, out var window))
        {
            window.WindowState = WindowState.Maximized;
            return;
        }

        var frame = GetFrame(widget);
        Detach(frame);
        (TopLevel.GetTopLevel(this) as IFullscreenHost)?.ShowFullscreen(frame);
    }

    /// <summary>
    /// Undoes ApplyFullscreen. A floating widget's window returns to normal state; otherwise the
    /// fullscreen host is cleared and the frame goes back to the center layout, or to whichever
    /// side or bottom slot it is currently active in (grid columns 1 and 5 for left and right).
    /// </summary>
    private void Restore(WidgetItem widget)
    {
        if (_windows.TryGetValue(widget.Id, out var window))
        {
            window.WindowState = WindowState.Normal;
            return;
        }

        (TopLevel.GetTopLevel(this) as IFullscreenHost)?.ShowFullscreen(null);
        if (widget.IsCenter) RebuildCenter();
        else if (ReferenceEquals(widget, _viewModel?.LeftActive)) ApplySide(widget, LeftHost, 1, LeftSplitter, left: true);
        else if (ReferenceEquals(widget, _viewModel?.RightActive)) ApplySide(widget, RightHost, 5, RightSplitter, left: false);
        else if (ReferenceEquals(widget, _viewModel?.BottomActive)) ApplyBottom(widget);
    }

    private void StoreSideWidth(WidgetItem widget, bool isLeft, double width)
    {
        // Zero or negative widths come from collapsed or unmeasured panels and are ignored, so
        // they cannot overwrite a good size. The value is stored both per widget and as that
        // side's shared default.
        if (width <= 0) return;
        widget.SideWidth = width;
        if (isLeft) _viewModel!.LeftWidth = width;
        else _viewModel!.RightWidth = width;
    }

    private void StoreBottomHeight(WidgetItem widget, double height)
    {
        // Same rule as StoreSideWidth: a height of zero or less is never stored.
        if (height <= 0) return;
        widget.BottomHeight = height;
        _viewModel!.BottomHeight = height;
    }

    private void OnViewsChanged(object? sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        => RebuildCenter();

    /// <summary>
    /// The grids in _splitGrids are emptied and the map cleared, because Build registers a fresh
    /// grid for every split node.
    /// </summary>
    private void RebuildCenter()
    {
        foreach (var grid in _splitGrids.Values)
            grid.Children.Clear();
        _splitGrids.Clear();

        // Detach content so it can be re-parented; frames are kept for reuse.
        foreach (var host in _viewHosts.Values) host.Child = null;

        // With no view model the list is empty, so every existing view host is removed.
        var views = _viewModel?.Views ?? new ObservableCollection<CenterViewItem>();
        // ToList takes a snapshot because the loop removes entries from _viewHosts.
        foreach (var stale in _viewHosts.Keys.Except(views).ToList())
        {
            CenterViews.Children.Remove(_viewHosts[stale]);
            _viewHosts.Remove(stale);
            _builtViews.Remove(stale);
        }
        foreach (var view in views)
        {
            if (!_viewHosts.TryGetValue(view, out var viewHost))
            {
                _viewHosts[view] = viewHost = new Border();
                CenterViews.Children.Add(viewHost);
            }

            // Only views already built rebuild now. Views that were never shown
            // page in from the background without disturbing the one on screen.
            if (_builtViews.Contains(view)) BuildView(view, viewHost);
        }

        // If the selected view was never built, build it now so the tab never shows empty.
        ApplySelectedView();
        ScheduleViewBuild();
    }

    /// <summary>
    /// A view with no root gets an empty host but still counts as built, so background paging does
    /// not try it again.
    /// </summary>
    private void BuildView(CenterViewItem view, Border host)
    {
        host.Child = view.Root is null ? null : Build(view.Root);
        _builtViews.Add(view);
    }

    // Pages in every View off the launch critical path. Each step runs in its
    // own low-priority dispatcher pass, which yields between steps and keeps
    // the window responsive. A widget already framed is never built twice.
    private void ScheduleViewBuild()
    {
        // _buildPosted keeps at most one step queued. Nothing is posted while the control is not
        // attached to a top level or once every view is in _builtViews.
        if (_buildPosted || _viewModel is null) return;
        if (TopLevel.GetTopLevel(this) is null) return;
        if (_viewModel.Views.All(_builtViews.Contains)) return;
        _buildPosted = true;
        Dispatcher.UIThread.Post(BuildNextStep, DispatcherPriority.Background);
    }

    /// <summary>
    /// Each pass does a single unit of work: it frames one not-yet-framed widget of the first
    /// unbuilt view, or, once all of that view's widgets are framed, builds the view's layout. For
    /// a view with widgets A and B, pass 1 frames A, pass 2 frames B, and pass 3 builds the layout
    /// before the next view starts.
    /// </summary>
    private void BuildNextStep()
    {
        _buildPosted = false;
        if (_viewModel is null) return;
        var view = _viewModel.Views.FirstOrDefault(x => !_builtViews.Contains(x));
        // If the first unbuilt view has no host, the chain stops here until something calls
        // ScheduleViewBuild again.
        if (view is null || !_viewHosts.TryGetValue(view, out var host)) return;

        // Find the first widget in this view that is not already framed.
        var unbuilt = CenterLayoutHelpers.GetWidgetIds(view.Root)
            .Select(_viewModel.Find).OfType<WidgetItem>()
            .FirstOrDefault(x => !ReferenceEquals(x, _fullscreen) && !_frames.ContainsKey(x.Id));

        // The fullscreen widget is skipped above because its frame belongs to the fullscreen host.
        if (unbuilt is not null) GetFrame(unbuilt);
        else BuildView(view, host);
        ScheduleViewBuild();
    }

    private void OnViewTabPressed(object? sender, PointerPressedEventArgs e)
    {
        // Only left-button presses count, and presses are ignored while the tab is renaming so
        // clicks inside the name box are not treated as selection.
        if (sender is not Control { DataContext: CenterViewItem view } control
            || view.IsRenaming
            || !e.GetCurrentPoint(sender as Avalonia.Visual).Properties.IsLeftButtonPressed) return;
        // The first press of a double click has already selected the view; the second press starts
        // renaming.
        if (e.ClickCount >= 2) view.BeginRenameCommand.Execute(null);
        else view.SelectCommand.Execute(null);
        e.Handled = true;
    }

    private void OnViewNameBoxPropertyChanged(object? sender, AvaloniaPropertyChangedEventArgs e)
    {
        // Focus and select-all are posted at Loaded priority so they run after the box has become
        // visible and been laid out.
        if (e.Property != Visual.IsVisibleProperty
            || sender is not TextBox box
            || !box.IsVisible) return;
        Dispatcher.UIThread.Post(() =>
        {
            box.Focus();
            box.SelectAll();
        }, DispatcherPriority.Loaded);
    }

    private void OnViewNameBoxKeyDown(object? sender, KeyEventArgs e)
    {
        if (sender is not TextBox { DataContext: CenterViewItem view }) return;
        switch (e.Key)
        {
            case Key.Enter: view.CommitRenameCommand.Execute(null); e.Handled = true; break;
            case Key.Escape: view.CancelRenameCommand.Execute(null); e.Handled = true; break;
        }
    }

    /// <summary>
    /// Leaving the box commits the new name; only Escape cancels.
    /// </summary>
    private void OnViewNameBoxLostFocus(object? sender, RoutedEventArgs e)
    {
        if (sender is TextBox { DataContext: CenterViewItem view })
            view.CommitRenameCommand.Execute(null);
    }

    // A view that has never been built shows an empty layer, so build it
    // before revealing it. Every view built earlier keeps its controls
    // alive, so switching between already-built views stays instant.
    private void ApplySelectedView()
    {
        // The selected view is built before the visibility loop, so it is never revealed as an
        // empty layer.
        if (_viewModel?.SelectedView is { } selected
            && !_builtViews.Contains(selected)
            && _viewHosts.TryGetValue(selected, out var unbuilt))
            BuildView(selected, unbuilt);

        foreach (var pair in _viewHosts)
            pair.Value.IsVisible = ReferenceEquals(pair.Key, _viewModel?.SelectedView);
    }

    private Control Build(CenterNodeDto node)
    {
        // A leaf whose widget is missing or fullscreen gets an empty Panel placeholder, so the
        // grid cell indices of its siblings stay the same.
        if (node.IsLeaf)
        {
            var widget = _viewModel!.Find(node.WidgetId);
            // Never hand the fullscreen widget's frame to a second parent.
            if (widget is null || ReferenceEquals(widget, _fullscreen)) return new Panel();
            var frame = GetFrame(widget);
            Detach(frame);
            return frame;
        }

        // Children sit in even cells and splitters in odd cells. With three horizontal children
        // the columns are child 0, splitter, child 1, splitter, child 2, so the children land in
        // columns 0, 2 and 4 and the splitters in 1 and 3.
        var horizontal = node.Orientation == SplitOrientation.Horizontal;
        var grid = new Grid();
        // Registering the grid lets StoreCenterSizes read back its sizes and lets RebuildCenter
        // clear it.
        _splitGrids[node] = grid;
        for (var i = 0; i < node.Children.Count; i++)
        {
            if (i > 0)
            {
                AddDefinition(grid, horizontal, new GridLength(SplitterSize));
                var splitter = new GridSplitter { ResizeDirection = horizontal ? GridResizeDirection.Columns : GridResizeDirection.Rows };
                StyleSplitter(splitter, horizontal);
                // Ending any splitter drag saves the sizes of every split grid, not only this one.
                splitter.DragCompleted += (_, _) => StoreCenterSizes();
                SetCell(splitter, horizontal, i * 2 - 1);
                grid.Children.Add(splitter);
            }

            // Each child's Size is used as a star weight, so only its ratio to its siblings
            // matters.
            AddDefinition(grid, horizontal, new GridLength(node.Children[i].Size, GridUnitType.Star));
            var child = Build(node.Children[i]);
            SetCell(child, horizontal, i * 2);
            grid.Children.Add(child);
        }
        return grid;
    }

    private static void AddDefinition(Grid grid, bool horizontal, GridLength length)
    {
        if (horizontal) grid.ColumnDefinitions.Add(new ColumnDefinition(length));
        else grid.RowDefinitions.Add(new RowDefinition(length));
    }

    private static void SetCell(Control control, bool horizontal, int index)
    {
        if (horizontal) Grid.SetColumn(control, index);
        else Grid.SetRow(control, index);
    }

    /// <summary>
    /// Copies measured pixel sizes back into the nodes as their new star weights. Panes of 300 and
    /// 600 pixels become weights 300 and 600, which keeps the same 1:2 split at any window size.
    /// </summary>
    private void StoreCenterSizes()
    {
        foreach (var pair in _splitGrids)
        {
            var node = pair.Key;
            var grid = pair.Value;
            var horizontal = node.Orientation == SplitOrientation.Horizontal;
            for (var i = 0; i < node.Children.Count; i++)
            {
                var index = i * 2;
                var actual = horizontal
                    ? grid.ColumnDefinitions.ElementAtOrDefault(index)?.ActualWidth ?? 0
                    : grid.RowDefinitions.ElementAtOrDefault(index)?.ActualHeight ?? 0;
                // A missing definition reads as 0 and is skipped, so the stored weight stays
                // unchanged.
                if (actual > 0) node.Children[i].Size = actual;
            }
        }
    }

    /// <summary>
    /// First closes the windows of widgets that are gone or no longer floating, saving bounds for
    /// those that still exist. It then queues a window for each floating widget that has none.
    /// </summary>
    private void SyncFloating()
    {
        if (_viewModel is null || TopLevel.GetTopLevel(this) is not Window owner) return;

        foreach (var (id, window) in _windows.ToList())
        {
            var current = _viewModel.Find(id);
            if (current?.IsFloating == true) continue;
            _windows.Remove(id);
            if (current is not null) StoreBounds(current, window);
            // The content is cleared before Close so the frame is free to be re-parented
            // elsewhere.
            window.Content = null;
            window.Close();
        }

        var cascade = 0;
        foreach (var widget in _viewModel.Floating)
        {
            // _opening stops a widget from being queued twice while its window is still pending.
            if (_windows.ContainsKey(widget.Id) || _opening.Contains(widget.Id)) continue;

            Detach(GetFrame(widget));
            _opening.Add(widget.Id);
            // A local copy gives each queued callback its own cascade index. Only windows queued
            // in this call are counted, so the first gets index 0.
            var index = cascade++;
            Dispatcher.UIThread.Post(() =>
            {
                _opening.Remove(widget.Id);
                // By the time the callback runs, the widget may have been docked, replaced or
                // opened elsewhere, so all three conditions are checked again.
                if (widget.IsFloating
                    && ReferenceEquals(_viewModel?.Find(widget.Id), widget)
                    && !_windows.ContainsKey(widget.Id))
                    OpenWindow(widget, owner, index);
            }, DispatcherPriority.Background);
        }
    }

    private void OpenWindow(WidgetItem widget, Window owner, int cascade)
    {
        var frame = GetFrame(widget);
        Detach(frame);
        var window = new FloatingWidgetWindow
        {
            Padding = FloatingPadding,
            Title = widget.Title,
            MinWidth = 260,
            MinHeight = 200,
            WindowStartupLocation = WindowStartupLocation.Manual,
            Content = frame
        };

        // Cascade 0 gives an offset of 40 and cascade 1 gives 80. The point handed to
        // Placement.Restore is the owner's position moved by twice that, for example 80 then 160
        // pixels right and down.
        var offset = 40 * (cascade + 1);

        window.Placement.Restore(new WindowPlacementDto
        {
            X = widget.FloatX,
            Y = widget.FloatY,
            Width = widget.FloatWidth ?? 520 * UiScale.Factor,
            Height = widget.FloatHeight ?? 600 * UiScale.Factor,
            State = widget.FloatState.GetValueOrDefault(),
            Screen = widget.FloatScreen
        }, owner.Position + new PixelPoint(offset * 2, offset * 2));

        window.Closing += (_, e) =>
        {
            // Bounds are saved on every close path, including a shutdown, so the window reopens
            // where it was.
            StoreBounds(widget, window);

            // Only an explicit user close (title-bar X / Alt+F4) closes the widget
            // for real. An application shutdown cascading through a still-open
            // floating window is not the user closing that one.
            var closedByUser = _windows.TryGetValue(widget.Id, out var tracked)
                && ReferenceEquals(tracked, window)
                && e.CloseReason == WindowCloseReason.WindowClosing
                && !e.IsProgrammatic;
            if (closedByUser)
            {
                _windows.Remove(widget.Id);
                _viewModel?.Close(widget);
            }
        };

        window.Closed += (_, _) =>
        {
            // The frame is released only if it is still this window's content, so a frame that has
            // already moved elsewhere is left alone.
            if (ReferenceEquals(window.Content, frame)) window.Content = null;
            widget.IsFloatMinimized = false;
        };

        window.PropertyChanged += (_, e) =>
        {
            if (e.Property == Window.WindowStateProperty)
                widget.IsFloatMinimized = window.WindowState == WindowState.Minimized;
        };

        window.Classes.Set("flush", IsFlush);

        // This handler runs on tunnel routing with handledEventsToo, so any press inside the
        // floating window collapses unpinned panels even when a child control handles the press.
        window.AddHandler<PointerPressedEventArgs>(PointerPressedEvent,
            (_, _) => CollapseUnpinnedOutside(null), RoutingStrategies.Tunnel, true);

        // The window is registered before Show, so SyncFloating and the Closing check can already
        // find it.
        _windows[widget.Id] = window;
        window.Show(owner);
    }

    private static void StoreBounds(WidgetItem widget, FloatingWidgetWindow window)
    {
        var placement = window.Placement.Capture();
        widget.FloatX = placement.X;
        widget.FloatY = placement.Y;
        widget.FloatWidth = placement.Width;
        widget.FloatHeight = placement.Height;
        widget.FloatState = placement.State;
        widget.FloatScreen = placement.Screen;
    }

    private void AttachDrag(WidgetFrame frame)
    {
        // frame.Widget is read each time an event fires, not when the handlers are attached.
        frame.DragStarted += (_, screen) => ShowDropTarget(frame.Widget, screen);
        frame.DragMoved += (_, screen) => ShowDropTarget(frame.Widget, screen);
        frame.DragCancelled += _ => EndDragFeedback();
        frame.DragDropped += (_, screen) => OnDragDropped(frame.Widget, frame.GrabOffset, frame, screen);
    }

    private void OnStripIconAttached(object? sender, VisualTreeAttachmentEventArgs e)
    {
        // An icon can be attached to the visual tree again; _iconDrags ensures it gets only one
        // gesture.
        if (sender is not Button icon || _iconDrags.TryGetValue(icon, out _)) return;

        // The DataContext is read again at each drag event, because the icon's bound widget can
        // change after attachment.
        WidgetItem? Widget() => icon.DataContext as WidgetItem;

        var widget = Widget();
        if (widget is not null) AutomationProperties.SetAutomationId(icon, $"Dock.{widget.Tool}");
        // The gesture is active only while this view's DataContext is a WorkspaceViewModel.
        var drag = new DragGesture(icon, RoutingStrategies.Tunnel, () => DataContext is WorkspaceViewModel);
        drag.Started += p => ShowDropTarget(Widget(), p);
        drag.Moved += p => ShowDropTarget(Widget(), p);
        drag.Cancelled += EndDragFeedback;
        // A strip icon has no grab offset, so default is passed.
        drag.Dropped += p => OnDragDropped(Widget(), default, icon, p);
        _iconDrags.Add(icon, drag);
    }

    private void ShowDropTarget(WidgetItem? widget, PixelPoint screen)
    {
        if (widget is null) return;
        var (target, drop) = FindDropTarget(widget, screen);
        // When the pointer moves onto a different target, the old target's feedback is hidden
        // before the new one is shown.
        if (!ReferenceEquals(_dropFeedback, target)) _dropFeedback?.HideDropTarget();
        _dropFeedback = target;
        target.ShowDropTarget(drop);
    }

    private void ShowDropTarget(DropTarget target)
    {
        SetHoverView(target.View);
        // Tooltips are turned off while the overlay is up and turned back on in HideDropTarget.
        ToolTip.SetServiceEnabled(this, false);
        SetStripGap(target.Strip, target.Index);
        Canvas.SetLeft(DropHighlight, target.Highlight.X);
        Canvas.SetTop(DropHighlight, target.Highlight.Y);
        DropHighlight.Width = target.Highlight.Width;
        DropHighlight.Height = target.Highlight.Height;
        DropLabel.Text = target.Label;
        DropLabel.IsVisible = target.Label.Length > 0;
        DropOverlay.IsVisible = true;
    }

    private void EndDragFeedback()
    {
        _dropFeedback?.HideDropTarget();
        _dropFeedback = null;
        HideDropTarget();
    }

    private void HideDropTarget()
    {
        SetHoverView(null);
        ToolTip.SetServiceEnabled(this, true);
        SetStripGap(null, null);
        DropOverlay.IsVisible = false;
    }

    private void SetHoverView(CenterViewItem? view)
    {
        // Hovering the same view again keeps the running timer. Moving to another view restarts
        // it, and a null or already selected view just stops it.
        if (ReferenceEquals(view, _hoverView)) return;
        _hoverView = view;
        _hoverTimer?.Stop();
        if (view is null || ReferenceEquals(view, _viewModel?.SelectedView)) return;
        _hoverTimer ??= CreateHoverTimer();
        _hoverTimer.Start();
    }

    private DispatcherTimer CreateHoverTimer()
    {
        var timer = new DispatcherTimer { Interval = TimeSpan.FromMilliseconds(600) };
        // The tick stops the timer, so it fires once. The view under the pointer is then selected
        // after 600 ms of hovering.
        timer.Tick += (_, _) =>
        {
            timer.Stop();
            if (_hoverView is not null) _viewModel?.SelectView(_hoverView);
        };
        return timer;
    }

    private void SetStripGap(ItemsControl? strip, int? index)
    {
        // An index at or past the item count gives no container, so a drop at the end of a strip
        // opens no gap.
        var target = strip is not null && index is { } i && i < strip.ItemCount ? strip.ContainerFromIndex(i) : null;
        if (ReferenceEquals(target, _gapContainer)) return;
        if (_gapContainer is { }) _gapContainer.Margin = new Thickness(0);
        _gapContainer = target;
        if (_gapContainer is not { }) return;
        // Icons in the bottom strip get a 40-pixel gap on their left; icons in the other strips
        // get it on top. The previous container's margin was already reset above.
        _gapContainer.Margin = ReferenceEquals(strip, BottomIcons) ? new Thickness(40, 0, 0, 0) : new Thickness(0, 40, 0, 0);
    }
}
