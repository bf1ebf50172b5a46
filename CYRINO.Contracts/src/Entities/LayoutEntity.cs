/*
 * Extends the workspace layout with the chart timeframe and period and the main window's size,
 * position, state and screen; a new layout is 1440 by 900, maximized, with no stored position.
 */
using CYRINO.Contracts.Enums;
using CYRINO.Contracts.Helpers;

namespace CYRINO.Contracts.Entities;

public class LayoutEntity : WorkspaceLayoutEntity
{
    public ChartTimeframe ChartTimeframe { get; set; } = ChartTimeframe.FiveMinutes;
    public ChartPeriod ChartPeriod { get; set; }
    public double WindowWidth { get; set; } = 1440;
    public double WindowHeight { get; set; } = 900;
    public double? WindowX { get; set; }
    public double? WindowY { get; set; }
    public WindowPlacementState? WindowState { get; set; }
    public bool IsMaximized { get; set; } = true;
    public WindowScreenEntity? WindowScreen { get; set; }
    public List<WorkspaceWindowEntity> Windows { get; set; } = [];

    public LayoutEntity()
    {
        // Replaces the inherited Widgets with the default placements on each construction, so a
        // layout read from JSON with no Widgets property keeps these defaults.
        Widgets = WorkspaceHelpers.GetDefaultPlacements();
    }
}
