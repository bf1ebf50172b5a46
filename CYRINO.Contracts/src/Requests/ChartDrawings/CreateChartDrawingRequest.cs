/*
 * Describes a new chart drawing for one instrument and broker: its kind, optional text and style,
 * Fibonacci levels, and the points that anchor it.
 */
using CYRINO.Contracts.Dtos.ChartDrawings;
using CYRINO.Contracts.Enums;

namespace CYRINO.Contracts.Requests.ChartDrawings;

public class CreateChartDrawingRequest
{
    public BrokerKind Broker { get; set; }

    public int ConId { get; set; }

    public string InstrumentKey { get; set; } = string.Empty;

    public ChartDrawingKind Kind { get; set; }

    public string Text { get; set; }

    public ChartDrawingStyleDto Style { get; set; }

    /// <summary>
    /// FibLevels stays null unless set, while Points starts as an empty list.
    /// </summary>
    public List<ChartDrawingFibLevelDto> FibLevels { get; set; }

    public List<ChartDrawingPointDto> Points { get; set; } = [];
}
