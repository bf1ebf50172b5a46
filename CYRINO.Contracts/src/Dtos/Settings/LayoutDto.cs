using CYRINO.Contracts.Enums;

namespace CYRINO.Contracts.Dtos.Settings;

/// <summary>
/// Adds desktop window placement to the device-agnostic workspace.
/// </summary>
public class LayoutDto : WorkspaceLayoutDto
{
    /// <summary>
    /// Chart timeframe and period applied at restore.
    /// </summary>
    public ChartTimeframe ChartTimeframe { get; set; }
    /// <summary>
    /// ChartTimeframe and ChartPeriod are non-nullable here, so a layout that omits them restores
    /// the enum default.
    /// </summary>
    public ChartPeriod ChartPeriod { get; set; }

    /// <summary>Normal window width in device-independent pixels.</summary>
    public double WindowWidth { get; set; }

    /// <summary>Normal window height in device-independent pixels.</summary>
    public double WindowHeight { get; set; }

    /// <summary>Whether the window is maximized.</summary>
    public bool IsMaximized { get; set; }

    /// <summary>
    /// Last normal (restored) placement. Null leaves the position to the default.
    /// </summary>
    public double? WindowX { get; set; }
    /// <summary>
    /// X and Y are nullable together; a layout saved without a position restores at the default
    /// position.
    /// </summary>
    public double? WindowY { get; set; }

    /// <summary>
    /// Window state of the main window at last save. Null on layouts saved before this field existed.
    /// </summary>
    public WindowPlacementState? WindowState { get; set; }

    /// <summary>
    /// The display the window was on at last save. Null on layouts saved before this field existed.
    /// </summary>
    public WindowScreenDto? WindowScreen { get; set; }

    /// <summary>Workspace windows saved with the layout.</summary>
    public List<WorkspaceWindowDto> Windows { get; set; } = [];
}
