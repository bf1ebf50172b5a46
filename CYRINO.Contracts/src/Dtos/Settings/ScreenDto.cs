namespace CYRINO.Contracts.Dtos.Settings;

/// <summary>
/// One physical display, captured at save time for the layout snapshot.
/// </summary>
public class ScreenDto
{
    /// <summary>
    /// Platform device name of the display.
    /// </summary>
    public string? Name { get; set; }
    /// <summary>
    /// True for the operating system's primary display.
    /// </summary>
    public bool IsPrimary { get; set; }

    /// <summary>Full display area (screen) bounds.</summary>
    public ScreenRectDto Bounds { get; set; } = new();

    /// <summary>Display area excluding the taskbar; what maximize fills.</summary>
    public ScreenRectDto WorkingArea { get; set; } = new();

    /// <summary>Effective DPI scale factor (1 = 100%).</summary>
    public double Scaling { get; set; } = 1;
}
