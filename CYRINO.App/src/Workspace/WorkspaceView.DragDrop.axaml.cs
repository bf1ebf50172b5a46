using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Interactivity;
using Avalonia.Threading;
using CYRINO.App.Controls;
using CYRINO.App.Helpers;
using CYRINO.Contracts.Enums;
using CYRINO.Contracts.Helpers;

namespace CYRINO.App.Workspace;

/// <summary>Renders a workspace for the screen it lives on.</summary>
public partial class WorkspaceView : UserControl
{
   /// <summary>Finishes a widget drag — docking it on the local workspace, or handing it to another one.</summary>
   void OnDragDropped(WidgetItem widget, Point grabOffset, Visual handle, PixelPoint screen)
   {
      if (_viewModel is null || widget is null)
      {
         EndDragFeedback();
         return;
      }

      // Find whichever workspace the pointer is over — the center drop zone is only measured for the
      // workspace that was being dragged over, and using this view's target unconditionally leaves the
      // drop pointing at a space the workspace does not show (e.g. "center" while the workspace has no
      // center view, which RequireCenterView then refuses to lay the widget out into).
      (WorkspaceView target, DropTarget dropTarget) = FindDropTarget(widget, screen);

      // Feedback is cleared only after the target has been resolved, because resolving reads the
      // live layout and the feedback owner. Every path below runs with the overlay already hidden.
      EndDragFeedback();

      // A drop over another attached workspace is handed to that workspace's view model, never
      // docked locally.
      if (target != this)
      {
         MoveToWindow(widget, target, dropTarget);
         return;
      }

      // Dropping back onto this window's own floating band.
      if (dropTarget.Dock == WidgetDock.Floating)
      {
         // Pin the window that already owns the widget — moving it to where the pointer actually is. Rebuilding
         // it instead would close its padding out from under a pointer that is still down, and that close reads
         // as a move to another workspace and hands the widget over there.
         double renderScaling = (TopLevel.GetTopLevel(handle)?.RenderScaling ?? 1) * UiScale.Factor;
         // The window's content sits inside FloatingPadding, so the padding is added to the grab
         // offset to place the window's outer corner. For example, a grab offset of (10, 5) with
         // padding (8, 8) at a scaling of 1.5 moves the window (27, 19) pixels up and left of the
         // pointer.
         Point grabPoint = grabOffset + new Point(FloatingPadding.Left, FloatingPadding.Top);
         // The offset is in device-independent units and is scaled to pixels, then truncated
         // toward zero by the int cast.
         PixelPoint position = screen - new PixelPoint((int)(grabPoint.X * renderScaling), (int)(grabPoint.Y * renderScaling));
         if (_windows.TryGetValue(widget.Id, out FloatingWidgetWindow? existing))
         {
            existing.Position = position;
            return;
         }

         // With no floating window open yet, the float position is recorded on the widget so that
         // the Drop posted below opens the window at the pointer.
         widget.FloatX = position.X;
         widget.FloatY = position.Y;
         widget.FloatScreen = null;   // recorded relative to wherever the window turns out to be
         widget.FloatState = null;
      }

      // Re-dock it in this window. A widget that still has a floating window gets that window's bounds
      // recorded and the window closed before it is dropped here.
      if (dropTarget.Dock != WidgetDock.Floating && _windows.Remove(widget.Id, out FloatingWidgetWindow? previous))
      {
         StoreBounds(widget, previous);

         // The source drag is still being torn down; re-docking synchronously collides with that and the
         // widget gets lost. Wait for this window to actually close before redocking anything into it.
         previous.Closed += (_, _) => Dispatcher.UIThread.Post(
            () => _viewModel.Drop(widget, dropTarget.Dock, dropTarget.Index, dropTarget.TargetId, dropTarget.Edge, dropTarget.View?.Id),
            DispatcherPriority.Background);

         // Closing with the content still set raises Avalonia's "content already has a parent" error.
         previous.Content = null;
         previous.Close();
      }
      else
      {
         // This is posted rather than run inline so the drop completes after the drag gesture
         // finishes its own handler.
         Dispatcher.UIThread.Post(() => _viewModel.Drop(widget, dropTarget.Dock, dropTarget.Index, dropTarget.TargetId, dropTarget.Edge, dropTarget.View?.Id));
      }
   }

   /// <summary>Moves an open widget into another window's workspace, open where the drop lands.</summary>
   void MoveToWindow(WidgetItem widget, WorkspaceView host, DropTarget target)
   {
      // The view models of both workspaces are needed. If either is missing, the drop is silently
      // ignored and the widget stays where it was.
      if (_viewModel is null || host._viewModel is null)
      {
         return;
      }

      // Close the widget's floating window first, recording its bounds, then drop it into the other workspace.
      if (_windows.Remove(widget.Id, out FloatingWidgetWindow? previous))
      {
         StoreBounds(widget, previous);

         // Wait for the source window to finish closing before re-adding, or the widget is lost.
         previous.Closed += (_, _) => Dispatcher.UIThread.Post(() =>
            _viewModel.MoveWidgetTo(widget, host._viewModel, target.Dock, target.Index, target.TargetId, target.Edge, target.View?.Id),
            DispatcherPriority.Background);

         // Closing with the content still set raises Avalonia's "content already has a parent" error.
         previous.Content = null;
         previous.Close();
      }
      else
      {
         Dispatcher.UIThread.Post(() => _viewModel.MoveWidgetTo(widget, host._viewModel, target.Dock, target.Index, target.TargetId, target.Edge, target.View?.Id));
      }
   }

   /// <summary>The workspace under the pointer and where a widget would land in it.</summary>
   (WorkspaceView Host, DropTarget Target) FindDropTarget(WidgetItem widget, PixelPoint screen)
   {
      // Own center and tabs first: the dragged window sits just above its own parent, so a drop near the
      // tabs could otherwise land on the parent's empty center — a widget center — instead of detaching
      // into a window.
      DropTarget own = GetDropTarget(widget, screen);
      // Any non-float hit on this workspace takes priority over the other windows. Only a float
      // result sends the search elsewhere.
      if (own.Dock != WidgetDock.Floating)
      {
         return (this, own);
      }

      // The first other visible, non-minimized window containing the pointer wins, so overlapping
      // windows resolve in Attached order.
      foreach (WorkspaceView other in Attached)
      {
         if (other == this || other._viewModel is null || !other.IsOverWindow(screen))
         {
            continue;
         }

         // Over another window, a drop that does not hit one of its docks lands in that window's center.
         DropTarget theirs = other.GetDropTarget(widget, screen);
         // When the pointer is over another window but outside its docks, the target falls back to
         // that window's center rather than to floating.
         return (other, theirs.Dock != WidgetDock.Floating ? theirs : other.GetWindowDropTarget(widget));
      }

      // Over no window at all, this view's float target is kept, which detaches the widget into
      // its own window.
      return (this, own);
   }

   /// <summary>Dropping a widget over the target window's center hands it that window's active view.</summary>
   DropTarget GetWindowDropTarget(WidgetItem widget)
   {
      // CenterHost's bounds are relative to its parent. Translating them gives this view's
      // coordinates, and the raw bounds are only a fallback when the translation fails.
      Rect windowBounds = CenterHost.TranslatePoint(new Point(), this) is { } origin
         ? new Rect(origin, CenterHost.Bounds.Size)
         : CenterHost.Bounds;
      return new DropTarget(WidgetDock.Center, null, windowBounds, $"Move {widget.Title} to this window", null, null);
   }

   DropTarget GetDropTarget(WidgetItem widget, PixelPoint screen)
   {
      Point point = PointToClient(screen);
      Size size = Bounds.Size;

      // Off the window's edges means the drop is meant for another window (or a detached one) — a
      // "center" landing there would be wrong whenever this workspace has no center widget at all.
      if (point.X < 0 || point.Y < 0 || point.X > size.Width || point.Y > size.Height)
      {
         // This is a banner centered near the top edge, drawn in this view even though the pointer
         // is outside it.
         return new DropTarget(WidgetDock.Floating, null, new Rect((size.Width - FloatBannerWidth) / 2, 8, FloatBannerWidth, 40), "Release to float in its own window", null, null);
      }

      // A collapsed side still counts a slim band beside its strip as its drop zone.
      double leftContent = _viewModel.LeftActive is not null ? LeftHost.Bounds.Width : 0;
      // The left side is tested before the right, bottom, tabs and center, so it wins any overlap.
      // The zone is at least CollapsedSideDropWidth wide even when no widget is open there.
      if (point.X < LeftStrip.Bounds.Right + Math.Max(leftContent, CollapsedSideDropWidth)) return GetStripTarget(WidgetDock.Left, LeftStrip, LeftIcons, point);

      double rightContent = _viewModel.RightActive is not null ? RightHost.Bounds.Width : 0;
      if (point.X > RightStrip.Bounds.Left - Math.Max(rightContent, CollapsedSideDropWidth)) return GetStripTarget(WidgetDock.Right, RightStrip, RightIcons, point);

      if (GetBottomTarget(point) is { } bottom) return bottom;

      if (GetViewTabTarget(point) is { } viewTab) return viewTab;

      // Only center widgets that currently have a rendered frame can be targeted. Ids with no
      // frame, or with no visual path to this view, are skipped.
      foreach (WidgetItem target in _viewModel.CenterRoot.GetWidgetIds().Select(_viewModel.Find).OfType<WidgetItem>())
      {
         if (!_frames.TryGetValue(target.Id, out WidgetFrame? frame))
         {
            continue;
         }

         if (frame.TranslatePoint(new Point(), this) is not { } framePoint)
         {
            continue;
         }

         Rect bounds = new(framePoint, frame.Bounds.Size);
         if (!bounds.Contains(point))
         {
            continue;
         }

         // Hovering a widget over its own frame yields a "Keep here" target with no visible
         // change.
         if (target == widget)
         {
            return new DropTarget(WidgetDock.Center, null, bounds, "Keep here", null, target.Id, DropEdge.Right);
         }

         // The pointer's position within the frame is normalized to 0..1 on each axis, and the
         // nearest edge wins. For example, left 0.1 and top 0.4 give distances of 0.1, 0.9, 0.4
         // and 0.6, so the result is Left. Ties resolve in the order Left, Right, Top, Bottom.
         double left = (point.X - bounds.X) / bounds.Width;
         double top = (point.Y - bounds.Y) / bounds.Height;
         DropEdge edge = (new[] { (DropEdge.Left, left), (DropEdge.Right, 1 - left), (DropEdge.Top, top), (DropEdge.Bottom, 1 - top) })
            .MinBy(e => e.Item2).Item1;
         (Rect highlight, string label) = edge switch
         {
            DropEdge.Left => (bounds.WithWidth(bounds.Width / 2), $"Left of {target.Title}"),
            DropEdge.Right => (new Rect(bounds.Center.X, bounds.Y, bounds.Width / 2, bounds.Height), $"Right of {target.Title}"),
            DropEdge.Top => (bounds.WithHeight(bounds.Height / 2), $"Above {target.Title}"),
            _ => (new Rect(bounds.X, bounds.Center.Y, bounds.Width, bounds.Height / 2), $"Below {target.Title}")
         };
         return new DropTarget(WidgetDock.Center, null, highlight, label, null, target.Id, edge);
      }

      // When the pointer hits no widget frame, the target is the whole center area.
      Rect center = CenterHost.TranslatePoint(new Point(), this) is { } origin2 ? new Rect(origin2, CenterHost.Bounds.Size) : CenterHost.Bounds;
      return new DropTarget(WidgetDock.Center, null, center, "Dock in center", null, null);
   }

   DropTarget? GetViewTabTarget(Point point)
   {
      for (int i = 0; i < ViewTabs.ItemCount; i++)
      {
         Control? tab = ViewTabs.ContainerFromIndex(i);
         if (tab?.TranslatePoint(new Point(), this) is not { } origin || tab.DataContext is not CenterViewItem view)
         {
            continue;
         }

         Rect bounds = new(origin, tab.Bounds.Size);
         if (bounds.Contains(point))
         {
            // The label is empty so the feedback shows only the tab highlight. The view carries
            // the target through to Drop.
            return new DropTarget(WidgetDock.Center, null, bounds, string.Empty, null, null, DropEdge.Right, view);
         }
      }

      return null;
   }

   DropTarget? GetBottomTarget(Point point)
   {
      if (CenterColumn.TranslatePoint(new Point(), this) is not { } origin)
      {
         return null;
      }

      Rect bounds = new(origin, CenterColumn.Bounds.Size);
      double strip = BottomStrip.IsVisible ? BottomStrip.Bounds.Height : 0;

      // The drop zone covers the strip plus the open bottom widget, or at least a slim band when it is closed.
      double content = _viewModel!.BottomActive is not null ? BottomHost.Bounds.Height : 0;
      // The zone starts from the column bottom and reaches upward past the strip plus the open
      // widget, or at least CollapsedSideDropWidth.
      double top = bounds.Bottom - strip - Math.Max(content, CollapsedSideDropWidth);
      if (point.X < bounds.Left || point.X > bounds.Right || point.Y < top)
      {
         return null;
      }

      if (!BottomStrip.IsVisible)
      {
         // With no strip shown, a slim band along the bottom edge still docks the widget there.
         return new DropTarget(WidgetDock.Bottom, null,
            new Rect(bounds.Left, bounds.Bottom - CollapsedSideDropWidth, bounds.Width, CollapsedSideDropWidth),
            "Dock at the bottom", null, null);
      }

      double stripLeft = BottomIcons.TranslatePoint(new Point(), this) is { } icons ? icons.X : bounds.Left;
      // Icons are assumed to sit 40 units apart. Rounding picks the nearest gap, so an offset of
      // 100 gives slot 3 (2.5 rounds to even 2), and the result is clamped to 0..ItemCount so it
      // can append at the end.
      int index = Math.Clamp((int)Math.Round((point.X - stripLeft) / 40), 0, BottomIcons.ItemCount);
      double iconTop = bounds.Bottom - strip;
      Rect highlight = new(stripLeft + index * 40, iconTop + (strip - StripIconSize) / 2, StripIconSize, StripIconSize);
      return new DropTarget(WidgetDock.Bottom, index, highlight, string.Empty, BottomIcons, null);
   }

   DropTarget GetStripTarget(WidgetDock dock, Border strip, ItemsControl icons, Point point)
   {
      double stripTop = icons.TranslatePoint(new Point(), this) is { } origin ? origin.Y : strip.Bounds.Top;
      // This uses the same 40-unit slot math as the bottom strip, measured vertically from the top
      // of the icon list.
      int index = Math.Clamp((int)Math.Round((point.Y - stripTop) / 40), 0, icons.ItemCount);
      Rect highlight = new(strip.Bounds.X + (strip.Bounds.Width - StripIconSize) / 2, stripTop + index * 40, StripIconSize, StripIconSize);
      return new DropTarget(dock, index, highlight, string.Empty, icons, null);
   }

   void OnViewTabAttached(object? sender, VisualTreeAttachmentEventArgs? e)
   {
      // Containers can be attached more than once, so each tab is wired a single time, keyed by
      // the Border instance.
      if (sender is not Border tab || _tabDrags.ContainsKey(tab))
      {
         return;
      }

      // Only views that can be closed are draggable.
      DragGesture gesture = new(tab, RoutingStrategies.Bubble, () => tab.DataContext is CenterViewItem { CanClose: true });
      // Any widget drag feedback left over is cleared when a tab drag starts.
      gesture.Started += _ => EndDragFeedback();
      gesture.Moved += point => ShowViewDropTarget(tab.DataContext as CenterViewItem, point);
      gesture.Cancelled += EndViewDragFeedback;
      gesture.Dropped += point => OnViewTabDropped(tab.DataContext as CenterViewItem, tab, point);
      _tabDrags.Add(tab, gesture);
      tab.AddHandler(PointerPressedEvent, OnViewTabPressed, RoutingStrategies.Direct | RoutingStrategies.Bubble);
   }

   async void OnViewCloseClick(object? sender, RoutedEventArgs e)
   {
      if (sender is not Control { DataContext: CenterViewItem view } || TopLevel.GetTopLevel(this) is not Window owner)
      {
         return;
      }

      // The view is closed only if the user confirms. Dismissing the dialog leaves it open.
      if (await ConfirmDialog.ShowAsync(owner, "Close view", $"Close the view “{view.Name}”?", CenterViewHelpers.GetCloseDetail(view.WidgetCount), "Close view"))
      {
         view.CloseCommand.Execute(null);
      }
   }

   void OnViewTabMenuOpening(object? sender, CancelEventArgs e)
   {
      if (sender is not ContextMenu menu || menu.DataContext is not CenterViewItem view
         || menu.Items.OfType<MenuItem>().FirstOrDefault(x => x.Classes.Contains("moveToWindow")) is not { } target)
      {
         return;
      }

      IReadOnlyList<ViewMoveTarget> workspaces = view.GetMoveTargets();
      // The submenu is rebuilt on every open so it lists the workspaces that exist at that moment.
      // An empty list disables the item.
      target.Items.Clear();
      foreach (ViewMoveTarget workspace in workspaces)
      {
         target.Items.Add(new MenuItem
         {
            Header = workspace.Name,
            Command = view.MoveToCommand,
            CommandParameter = workspace.Workspace
         });
      }

      target.IsEnabled = workspaces.Count > 0;
   }

   void ShowViewDropTarget(CenterViewItem? view, PixelPoint screen)
   {
      if (view is null)
      {
         return;
      }

      ViewDropTarget target = GetViewDropTarget(screen);
      WorkspaceView? feedbackHost = target.Detach ? this : target.Host;
      // When the hovered host changes, the previous host's overlay is hidden so only one window
      // shows feedback.
      if (_viewDropFeedback != feedbackHost)
      {
         _viewDropFeedback?.HideViewDropFeedback();
      }
      _viewDropFeedback = feedbackHost;

      if (target.Detach)
      {
         // Outside every window: releasing opens the view in its own window.
         Rect bounds = Bounds;
         ShowFeedback(new Rect((bounds.Width - FloatBannerWidth) / 2, 8, FloatBannerWidth, 40), $"Release to open “{view.Name}” in a new window");
      }
      else
      {
         target.Host?.ShowViewDropFeedback(view, target.Slot);
      }
   }

   void EndViewDragFeedback()
   {
      _viewDropFeedback?.HideViewDropFeedback();
      _viewDropFeedback = null;
   }

   void OnViewTabDropped(CenterViewItem? view, Visual handle, PixelPoint screen)
   {
      // Resolve the target before hiding the feedback.
      ViewDropTarget target = GetViewDropTarget(screen);
      EndViewDragFeedback();

      if (_viewModel is null || view is null)
      {
         return;
      }

      if (target.Detach)
      {
         // Open it in a new window where it was dropped.
         double renderScaling = (TopLevel.GetTopLevel(handle)?.RenderScaling ?? 1) * UiScale.Factor;
         // The new window is placed so the pointer sits DetachOffsetX and 16 units inside its
         // corner, scaled to pixels.
         double x = screen.X - DetachOffsetX * renderScaling;
         double y = screen.Y - 16 * renderScaling;
         Dispatcher.UIThread.Post(() => _viewModel.DetachView(view, x, y));
         return;
      }

      WorkspaceView? host = target.Host;
      // When the pointer is back over its own window but off its tabs, Host is null, so the drop
      // is a no-op.
      if (host?._viewModel is not { } to)
      {
         return;
      }

      Dispatcher.UIThread.Post(() => _viewModel.MoveViewTo(view, to, target.Slot));
   }

   ViewDropTarget GetViewDropTarget(PixelPoint screen)
   {
      // This view is checked first so that its own window wins over any overlapping one.
      foreach (WorkspaceView host in Attached.Where(x => x != this).Prepend(this))
      {
         if (host._viewModel is not null && host.IsOverWindow(screen))
         {
            int? slot = host.GetTabSlot(screen);
            // Back over its own window but off its tabs means no change.
            return host == this && slot is null ? new ViewDropTarget(null, null, false) : new ViewDropTarget(host, slot, false);
         }
      }

      // Outside every window, the view detaches into a new one.
      return new ViewDropTarget(null, null, true);
   }

   bool IsOverWindow(PixelPoint screen)
   {
      // Hidden or minimized windows never count as being under the pointer.
      if (TopLevel.GetTopLevel(this) is not Window window || !window.IsVisible || window.WindowState == WindowState.Minimized)
      {
         return false;
      }

      Point point = window.PointToClient(screen);
      return new Rect(window.ClientSize).Contains(point);
   }

   /// <summary>Where a dragged view would be inserted, 0 at the far left through the tab count at the far right.</summary>
   int? GetTabSlot(PixelPoint screen)
   {
      if (!ViewTabStrip.IsEffectivelyVisible || ViewTabStrip.TranslatePoint(new Point(), this) is not { } stripOrigin)
      {
         return null;
      }

      Point point = PointToClient(screen);
      // The strip's hit area extends 16 units above and below so a slightly off drop still lands
      // in a slot.
      Rect strip = new Rect(stripOrigin, ViewTabStrip.Bounds.Size).Inflate(new Thickness(0, 16));
      if (!strip.Contains(point))
      {
         return null;
      }

      List<Rect> tabs = GetTabRects();
      int slot = 0;
      foreach (Rect tab in tabs)
      {
         // The slot is the number of tabs whose midpoints lie left of the pointer, which gives
         // 0..count.
         if (tab.Center.X < point.X)
         {
            slot++;
         }
      }

      return slot;
   }

   List<Rect> GetTabRects()
   {
      List<Rect> rects = [];
      for (int i = 0; i < ViewTabs.ItemCount; i++)
      {
         if (ViewTabs.ContainerFromIndex(i) is not { } tab
            || tab.TranslatePoint(new Point(), this) is not { } origin)
         {
            continue;
         }

         rects.Add(new Rect(origin, tab.Bounds.Size));
      }

      return rects;
   }

   void ShowViewDropFeedback(CenterViewItem view, int? slot)
   {
      List<Rect> tabs = GetTabRects();
      if (slot is { } insert && tabs.Count > 0)
      {
         // A divider through the gap where the view would be inserted, matching how a dragged widget's
         // tab shows its destination.
         double left = insert <= 0
            ? tabs[0].Left
            : insert >= tabs.Count ? tabs[^1].Right : (tabs[insert - 1].Right + tabs[insert].Left) / 2;
         // The clamp keeps the index valid when the slot equals the tab count.
         Rect highlight = tabs[Math.Clamp(insert, 0, tabs.Count - 1)];
         ShowFeedback(new Rect(left - 2, highlight.Top, 4, highlight.Height), string.Empty);
         return;
      }

      // With no slot, or with no tabs rendered, the whole center area is highlighted instead.
      Rect center = CenterHost.TranslatePoint(new Point(), this) is { } origin ? new Rect(origin, CenterHost.Bounds.Size) : CenterHost.Bounds;
      ShowFeedback(center, $"Move “{view.Name}” to this window");
   }

   void ShowFeedback(Rect highlight, string label)
   {
      Canvas.SetLeft(DropHighlight, highlight.X);
      Canvas.SetTop(DropHighlight, highlight.Y);
      DropHighlight.Width = highlight.Width;
      DropHighlight.Height = highlight.Height;
      DropLabel.Text = label;
      // An empty label hides the text and leaves only the highlight.
      DropLabel.IsVisible = label.Length > 0;
      DropOverlay.IsVisible = true;
   }

   void HideViewDropFeedback()
   {
      DropOverlay.IsVisible = false;
   }
}
