using CYRINO.Contracts.Enums;

namespace CYRINO.Contracts.Dtos.Settings;

/// <summary>
/// Device-agnostic shared workspace: dock sizes, center tree, widgets. No window
/// pixels — those live on <see cref="LayoutDto"/>.
/// </summary>
public class WorkspaceLayoutDto
{
    /// <summary>
    /// Placement of every widget; the source of truth for docked and floating state.
    /// A closed pane is simply absent.
    /// </summary>
    public List<WidgetPlacementDto> Widgets { get; set; } = [];

    /// <summary>Dock-rail sizes at save time.</summary>
    public double LeftWidth { get; set; }
    /// <summary>
    /// Rail sizes in device-independent pixels, saved alongside LeftWidth.
    /// </summary>
    public double RightWidth { get; set; }
    public double BottomHeight { get; set; }
    /// <summary>
    /// Widget shown on each dock rail; null leaves the rail empty.
    /// </summary>
    public string? LeftWidgetId { get; set; }
    public string? RightWidgetId { get; set; }
    public string? BottomWidgetId { get; set; }

    /// <summary>The center's split tree.</summary>
    public CenterNodeDto? Center { get; set; }
    /// <summary>
    /// Views referenced by leaf WidgetIds in the Center tree.
    /// </summary>
    public List<CenterViewDto> Views { get; set; } = [];
    /// <summary>
    /// The view that was active at save; null selects none.
    /// </summary>
    public string? SelectedViewId { get; set; }
}
