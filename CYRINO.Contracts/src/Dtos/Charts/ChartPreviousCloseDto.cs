/*
 * Init-only previous close, with the day it belongs to and a ValidUntil instant.
 */
namespace CYRINO.Contracts.Dtos.Charts;

public class ChartPreviousCloseDto
{
    public double Close { get; init; }
    public DateOnly Day { get; init; }
    public DateTimeOffset ValidUntil { get; init; }
}
