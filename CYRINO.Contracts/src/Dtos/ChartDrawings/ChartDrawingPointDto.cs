namespace CYRINO.Contracts.Dtos.ChartDrawings;

/// <summary>
/// One anchor of a <see cref="ChartDrawingDto"/> in the data's own coordinates: a bar timestamp and a price,
/// not a pixel.
/// </summary>
public class ChartDrawingPointDto
{
    /// <summary>
    /// Bar timestamp, so the anchor follows the bar, not screen position.
    /// </summary>
    public DateTimeOffset Time { get; set; }
    public double Price { get; set; }
}
