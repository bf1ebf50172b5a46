using CYRINO.Contracts.Enums;

namespace CYRINO.Contracts.Dtos.ChartDrawings;

/// <summary>
/// An anchored chart annotation (trendline, ray, horizontal line, box, fib retracement, text label)
/// as a client saves and reads it. Points are stored as time + price, never pixels, so a drawing
/// lands on the same bar and price level on any zoom, pan, or client.
/// </summary>
public class ChartDrawingDto
{
    public string Id { get; set; } = string.Empty;

    /// <summary>
    /// Broker, ConId and InstrumentKey together tie the drawing to an instrument.
    /// </summary>
    public BrokerKind Broker { get; set; }

    public int ConId { get; set; }

    public string InstrumentKey { get; set; } = string.Empty;

    public ChartDrawingKind Kind { get; set; }

    /// <summary>
    /// Point count depends on Kind, e.g. one for a horizontal line, two for a trendline or box.
    /// </summary>
    public List<ChartDrawingPointDto> Points { get; set; } = new List<ChartDrawingPointDto>();

    public ChartDrawingStyleDto Style { get; set; } = new ChartDrawingStyleDto();

    /// <summary>
    /// Locked drawings are still saved; hidden ones are kept but not drawn.
    /// </summary>
    public bool IsLocked { get; set; }
    public bool IsHidden { get; set; }

    /// <summary>
    /// Label text, used by kinds that show text.
    /// </summary>
    public string? Text { get; set; }

    /// <summary>
    /// Fibonacci ladder levels; empty for the kinds that carry no level ladder.
    /// </summary>
    public List<ChartDrawingFibLevelDto> FibLevels { get; set; } = new List<ChartDrawingFibLevelDto>();
}
