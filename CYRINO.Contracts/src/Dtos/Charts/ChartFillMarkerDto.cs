/*
 * Pairs one execution with its marker geometry on the chart: an X position, tip and base Y values
 * and a half width, all set once.
 */
using CYRINO.Contracts.Dtos.Executions;

namespace CYRINO.Contracts.Dtos.Charts;

public class ChartFillMarkerDto
{
    public ExecutionDto Fill { get; init; } = new ExecutionDto();
    public double X { get; init; }
    public double TipY { get; init; }
    public double BaseY { get; init; }
    public double HalfWidth { get; init; }
}
