using CommunityToolkit.Mvvm.Input;
using CYRINO.App.ViewModels;
using CYRINO.Contracts.Dtos.Settings;
using CYRINO.Contracts.Enums;
using CYRINO.Contracts.Helpers;

namespace CYRINO.App.Shell;

/// <summary>
/// The root view model of a workspace window: the identity and placement of the window plus the commands the window menus and
/// the workspace's keyboard handling drive.
/// </summary>
public partial class WorkspaceWindowViewModel : ViewModelBase
{
    #region Fields

    /// <summary>The collection of open workspace windows this window is in.</summary>
    private readonly Workspace.WorkspaceWindows _windows;

    #endregion Fields

    #region Constructor

    /// <summary>Initializes a new instance of the <see cref="WorkspaceWindowViewModel"/> class for a saved window layout.</summary>
    /// <param name="windows">The collection of open workspace windows this window is in.</param>
    /// <param name="layout">The layout of this workspace window.</param>
    /// <param name="workspace">The workspace this window shows.</param>
    public WorkspaceWindowViewModel(Workspace.WorkspaceWindows windows, WorkspaceWindowDto layout, Workspace.WorkspaceViewModel workspace)
    {
        // The window keeps the shared collection so its menu commands can open or refresh sibling
        // windows, not just this one.
        _windows = windows;
        Workspace = workspace;

        // Id and Name are fixed for the window's life, so the layout GetLayout builds keeps the
        // identity it was opened with.
        Id = layout.Id;
        Name = layout.Name;
        // The placement is read from the layout once here; afterwards the property is the source
        // of truth, and GetLayout writes it back.
        Placement = WindowPlacementHelpers.GetWindow(layout);
    }

    #endregion Constructor

    #region Properties

    /// <summary>The unique identifier of this window, matching its layout's.</summary>
    public string Id { get; }

    /// <summary>The name of this window, matching its layout's.</summary>
    public string Name { get; }

    /// <summary>The window's title: the app's name followed by the window's name.</summary>
    public string Title => "IxveVo · " + Name;

    /// <summary>The workspace this window shows.</summary>
    public Workspace.WorkspaceViewModel Workspace { get; }

    /// <summary>The appearance store, shared by every window.</summary>
    public Stores.AppearanceStore Appearance => Workspace.Appearance;

    /// <summary>The broker store, shared by every window.</summary>
    public Stores.BrokerStore Broker => Workspace.Broker;

    /// <summary>The window's saved placement, kept current as it's resized and moved.</summary>
    public WindowPlacementDto Placement { get; set; }

    #endregion Properties

    #region Commands

    /// <summary>Opens another workspace window.</summary>
    [RelayCommand]
    public void NewWindow()
    {
        _windows.Open();
    }

    /// <summary>Refreshes every open window.</summary>
    [RelayCommand]
    public void RefreshAll()
    {
        _windows.RefreshAll();
    }

    #endregion Commands

    #region Methods

    /// <summary>Shows a tool in the workspace. Called by keyboard shortcuts.</summary>
    /// <param name="tool">The tool to show or focus.</param>
    public void ShowTool(WorkspaceTool tool)
    {
        Workspace.Show(tool);
    }

    /// <summary>Spawns a tool in the workspace.</summary>
    /// <param name="tool">The tool to spawn.</param>
    public void SpawnTool(WorkspaceTool tool)
    {
        Workspace.Spawn(tool);
    }

    /// <summary>Focuses a tool in the workspace.</summary>
    /// <param name="tool">The tool to focus.</param>
    public void FocusTool(WorkspaceTool tool)
    {
        Workspace.Focus(tool);
    }

    /// <summary>Toggles a tool in the workspace. Called by the number shortcuts.</summary>
    /// <param name="tool">The tool to toggle.</param>
    public void ToggleTool(WorkspaceTool tool)
    {
        Workspace.Toggle(tool);
    }

    /// <summary>Cycles the workspace's view by a step. Called by the paging shortcuts.</summary>
    /// <param name="step">The direction and number of pages to step.</param>
    public void CycleView(int step)
    {
        // A negative step pages backwards and a positive one forwards; the sign and size go
        // through unchanged.
        Workspace.CycleView(step);
    }

    /// <summary>Toggles the workspace's fullscreen state.</summary>
    public void ToggleFullscreen()
    {
        // Passing null leaves the choice of what goes fullscreen to the workspace.
        Workspace.ToggleFullscreen(null);
    }

    /// <summary>Gets the window's layout: its identity and placement plus the whole workspace's arrangement.</summary>
    public WorkspaceWindowDto GetLayout()
    {
        // A fresh layout is built on every call, so the result reflects the current placement and
        // workspace arrangement rather than the one loaded at start.
        var layout = new WorkspaceWindowDto { Id = Id, Name = Name };
        WindowPlacementHelpers.SetWindow(layout, Placement);
        // Placement goes in first and the workspace fills the rest, so this one layout records
        // both the window and the whole workspace's arrangement.
        Workspace.FillLayout(layout);
        return layout;
    }
    #endregion Methods
}
