/*
 * Bundles a list of bars with a center index and the time window they belong to.
 */
namespace CYRINO.Contracts.Dtos.Charts;

public class ChartCenteredWindowDto
{
    public int CenterIndex { get; set; }
    public IReadOnlyList<BarDto> Bars { get; set; } = Array.Empty<BarDto>();
    public ChartWindowDto Window { get; set; } = new ChartWindowDto();
}
