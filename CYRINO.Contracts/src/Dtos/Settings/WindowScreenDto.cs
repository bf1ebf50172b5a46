/*
 * A screen's optional name and its bounds, as stored with a window.
 */
namespace CYRINO.Contracts.Dtos.Settings;

public class WindowScreenDto
{
    public string? Name { get; set; }
    public double X { get; set; }
    public double Y { get; set; }
    public double Width { get; set; }
    public double Height { get; set; }
}
