namespace CYRINO.Contracts.Dtos.ChartDrawings;

/// <summary>
/// One rung of a Fibonacci-Retracement ladder on a <see cref="ChartDrawingDto"/> - its `Value`, whether it is
/// `Visible` (clients can hide individual rungs without deleting the whole ladder), and an optional per-level
/// `Color` override.
/// </summary>
public class ChartDrawingFibLevelDto
{
    public double Value { get; set; }
    /// <summary>
    /// Defaults to visible so rungs loaded without the field still show.
    /// </summary>
    public bool IsVisible { get; set; } = true;
    /// <summary>
    /// Null falls back to the drawing's style color.
    /// </summary>
    public string? Color { get; set; }
}
