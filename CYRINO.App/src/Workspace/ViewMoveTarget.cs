namespace CYRINO.App.Workspace;

/// <summary>
/// One destination a view can be moved to from the "Move to" submenu.
/// </summary>
public sealed record ViewMoveTarget(string Name, WorkspaceViewModel Workspace);
