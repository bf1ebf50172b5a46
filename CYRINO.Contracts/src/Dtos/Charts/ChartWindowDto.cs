/*
 * Time window with a start, an optional end and optional explicit slot times, where null means
 * none were supplied.
 */
namespace CYRINO.Contracts.Dtos.Charts;

public class ChartWindowDto
{
    public DateTimeOffset Start { get; set; }
    public DateTimeOffset? End { get; set; }
    public IReadOnlyList<DateTimeOffset>? SlotTimes { get; set; }
}
