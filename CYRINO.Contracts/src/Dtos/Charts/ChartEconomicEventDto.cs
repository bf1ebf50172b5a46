/*
 * Init-only economic event for a chart, with a time, a flag for an uncertain time, a label and
 * extra detail lines.
 */
namespace CYRINO.Contracts.Dtos.Charts;

public class ChartEconomicEventDto
{
    public DateTimeOffset Time { get; init; }
    public bool IsTimeUncertain { get; init; }
    public string Label { get; init; } = string.Empty;
    public IReadOnlyList<string> Details { get; init; } = Array.Empty<string>();
}
