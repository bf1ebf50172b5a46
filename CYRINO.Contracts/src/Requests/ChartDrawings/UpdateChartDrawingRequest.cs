/*
 * Carries new text and points for the drawing identified by Id; Points defaults to an empty list.
 */
using CYRINO.Contracts.Dtos.ChartDrawings;

namespace CYRINO.Contracts.Requests.ChartDrawings;

public class UpdateChartDrawingRequest
{
    public string Id { get; set; } = string.Empty;

    public string Text { get; set; }

    public List<ChartDrawingPointDto> Points { get; set; } = [];
}
