/*
 * Describes a workspace layout: the widget placements, the widget ids placed in the left, right
 * and bottom slots, the slot sizes (441, 635 and 240 by default), and the centre views with the
 * selected view and the centre node.
 */
namespace CYRINO.Contracts.Entities;

public class WorkspaceLayoutEntity
{
    public List<WidgetPlacementEntity> Widgets { get; set; } = [];
    public string? LeftWidgetId { get; set; }
    public string? RightWidgetId { get; set; }
    public string? BottomWidgetId { get; set; }
    public double LeftWidth { get; set; } = 441;
    public double RightWidth { get; set; } = 635;
    public double BottomHeight { get; set; } = 240;
    public string? SelectedViewId { get; set; }
    public List<CenterViewEntity> Views { get; set; } = [];
    public CenterNodeEntity? Center { get; set; }
}
