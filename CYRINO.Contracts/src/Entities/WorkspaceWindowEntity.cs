/*
 * Extends the layout with the window's own id, name, position and size. A new window gets a fresh
 * Guid id and a 1280 by 800 size, and its position stays null.
 */
using CYRINO.Contracts.Enums;

namespace CYRINO.Contracts.Entities;

public class WorkspaceWindowEntity : WorkspaceLayoutEntity
{
    public string Id { get; set; } = Guid.NewGuid().ToString("N");
    public string Name { get; set; } = string.Empty;
    public double? X { get; set; }
    public double? Y { get; set; }
    public double Width { get; set; } = 1280;
    public double Height { get; set; } = 800;
    public bool IsMaximized { get; set; }

    public WindowPlacementState? State { get; set; }

    public WindowScreenEntity? Screen { get; set; }
}
