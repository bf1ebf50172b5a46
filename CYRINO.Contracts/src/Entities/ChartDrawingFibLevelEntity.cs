/*
 * One Fibonacci level: its value, a visibility flag that starts true, and an optional color.
 */
namespace CYRINO.Contracts.Entities;

public class ChartDrawingFibLevelEntity
{
    public double Value { get; set; }
    public bool IsVisible { get; set; } = true;
    public string? Color { get; set; }
}
