using CYRINO.Contracts.Enums;

namespace CYRINO.Contracts.Dtos.Settings;

/// <summary>
/// A window's rectangle (device-independent pixels) plus how it is shown.
/// Position is null on a fresh window.
/// </summary>
public class WindowPlacementDto
{
    /// <summary>
    /// X and Y are null on a fresh window, which leaves placement to the platform.
    /// </summary>
    public double? X { get; set; }
    public double? Y { get; set; }
    /// <summary>
    /// Width and Height are always present, in device-independent pixels.
    /// </summary>
    public double Width { get; set; }
    public double Height { get; set; }
    /// <summary>
    /// How the window is shown: normal, maximized and so on.
    /// </summary>
    public WindowPlacementState State { get; set; }

    /// <summary>
    /// The monitor this placement was captured on.
    /// </summary>
    public WindowScreenDto? Screen { get; set; }
}
