/*
 * Init-only data for a small price line: an open, a list of closes, the last bar's time and
 * length, an optional previous close and a slot count.
 */
namespace CYRINO.Contracts.Dtos.Charts;

public class SparklineDto
{
    public double Open { get; init; }
    public IReadOnlyList<double> Closes { get; init; } = Array.Empty<double>();
    public DateTimeOffset LastBarTime { get; init; }
    public TimeSpan BarLength { get; init; }
    public double? PreviousClose { get; init; }
    public int Slots { get; init; }
}
