using System.Collections.Generic;
using CYRINO.Contracts.Enums;

namespace CYRINO.App.Workspace;

/// Callbacks for moving views and widgets between workspaces/windows.
public interface IWorkspaceHost
{
    /// Workspaces a view can move to (everything but its current one).
    IReadOnlyList<ViewMoveTarget> GetMoveTargets(WorkspaceViewModel from);
    /// `slot` = its original tab position in the source (clamped). Empty = the
    /// source workspace's current one.
    void MoveView(CenterViewItem view, WorkspaceViewModel to, int? slot = null);
    /// <summary>
    /// Detaches the view into its own window; x and y give its position, and when null the position
    /// is left to the host.
    /// </summary>
    void DetachView(CenterViewItem view, double? x = null, double? y = null);
    /// `targetId` + `edge` = drop on one side of an existing widget (splits
    /// geometrically; Center taps into it); null → the row/column end.
    /// `viewId` scopes left/right (which are view-relative).
    void MoveWidget(WidgetItem widget, WorkspaceViewModel to, WidgetDock dock, int? index = null, string? targetId = null, DropEdge edge = DropEdge.Center, string? viewId = null);
}
