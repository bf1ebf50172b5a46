/*
 * One workspace window, adding an id, name, size, placement state and screen to the layout it
 * inherits.
 */
using CYRINO.Contracts.Enums;

namespace CYRINO.Contracts.Dtos.Settings;

public class WorkspaceWindowDto : WorkspaceLayoutDto
{
    public string Id { get; set; } = string.Empty;
    public string Name { get; set; } = string.Empty;
    /// <summary>
    /// X and Y are nullable, so a window can be saved without any position.
    /// </summary>
    public double? X { get; set; }
    public double? Y { get; set; }
    public double Width { get; set; }
    public double Height { get; set; }
    public bool IsMaximized { get; set; }
    public WindowPlacementState? State { get; set; }
    public WindowScreenDto? Screen { get; set; }
}
