using System;
using System.Collections.Generic;
using System.Linq;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using CYRINO.Contracts.Dtos.Settings;
using CYRINO.Contracts.Helpers;

namespace CYRINO.App.Workspace;

/// <summary>
/// A view in the Center as a lightweight tab item.
/// </summary>
public partial class CenterViewItem(WorkspaceViewModel workspace, string id, string name) : ObservableObject
{
	/// <summary>
	/// The workspace instance that owns this view.
	/// </summary>
	public WorkspaceViewModel Workspace { get; } = workspace;

	/// <summary>
	/// The unique id of this view.
	/// </summary>
	public string Id { get; } = id;

	/// <summary>
	/// The display name or symbol name shown for this view.
	/// </summary>
	[ObservableProperty]
	public partial string Name { get; set; } = name;

	/// <summary>
	/// The node at the root of this view's Center tree.
	/// </summary>
	public CenterNodeDto Root { get; set; } = null!;

	/// <summary>
	/// True if this item is the currently selected one in the Center.
	/// </summary>
	[ObservableProperty]
	public partial bool IsSelected { get; set; }

	/// <summary>
	/// True if the close control is shown.
	/// </summary>
	[ObservableProperty]
	public partial bool CanClose { get; set; }

	/// <summary>
	/// True if this tab can be swapped with the one to its left.
	/// </summary>
	[ObservableProperty]
	public partial bool CanMoveLeft { get; set; }

	/// <summary>
	/// True if this tab can be swapped with the one to its right.
	/// </summary>
	[ObservableProperty]
	public partial bool CanMoveRight { get; set; }

	/// <summary>
	/// True if moving this view out is allowed at all.
	/// </summary>
	public bool CanMoveOut => Workspace.CanMoveViewsOut;

	/// <summary>
	/// Selects this view's tab.
	/// </summary>
	[RelayCommand]
	private void Select() => Workspace.SelectView(this);

	/// <summary>
	/// Closes this view.
	/// </summary>
	[RelayCommand]
	private void Close() => Workspace.CloseView(this);

	/// <summary>
	/// Duplicates this view.
	/// </summary>
	[RelayCommand]
	private void Duplicate() => Workspace.DuplicateView(this);

	/// <summary>
	/// Swaps this view with the one to its left.
	/// </summary>
	[RelayCommand]
	private void MoveLeft() => Workspace.MoveViewBy(this, -1);

	/// <summary>
	/// Swaps this view with the one to its right.
	/// </summary>
	[RelayCommand]
	private void MoveRight() => Workspace.MoveViewBy(this, +1);

	/// <summary>
	/// Moves this view into the given workspace.
	/// </summary>
	[RelayCommand]
	private void MoveTo(WorkspaceViewModel to) => Workspace.MoveViewTo(this, to);

	/// <summary>
	/// Moves this view out into its own window of a new workspace.
	/// </summary>
	[RelayCommand]
	private void Detach() => Workspace.DetachView(this);

	/// <summary>
	/// The destinations offered by the "Move to" submenu.
	/// </summary>
	public IReadOnlyList<ViewMoveTarget> GetMoveTargets() => Workspace.GetMoveTargets();

	/// <summary>
	/// The number of widgets across this view's whole tree.
	/// </summary>
	public int WidgetCount => CenterLayoutHelpers.GetWidgetIds(Root).Count();

	/// <summary>
	/// True while this view's tab is in rename mode.
	/// </summary>
	[ObservableProperty]
	public partial bool IsRenaming { get; set; }

	/// <summary>
	/// The text typed into the rename box.
	/// </summary>
	[ObservableProperty]
	public partial string RenameText { get; set; } = name;

	/// <summary>
	/// The longest name a view can have, kept short so it reads cleanly on a tab.
	/// </summary>
	public int NameMaxLength => 40;

	/// <summary>
	/// Switches this view's tab into rename mode.
	/// </summary>
	[RelayCommand]
	private void BeginRename() => Workspace.BeginRenameView(this);

	/// <summary>
	/// Keeps the typed name and leaves rename mode.
	/// </summary>
	[RelayCommand]
	private void CommitRename() => Workspace.CommitRenameView(this);

	/// <summary>
	/// Discards the typed name and leaves rename mode.
	/// </summary>
	[RelayCommand]
	private void CancelRename() => Workspace.CancelRenameView(this);
}
