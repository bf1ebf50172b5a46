/*
 * Range of history to load: a duration, an optional start instant and an optional period limit.
 */
using CYRINO.Contracts.Enums;

namespace CYRINO.Contracts.Dtos.Charts;

public class ChartRangeDto
{
    public HistoryDurationDto Duration { get; set; }
    public DateTimeOffset? From { get; set; }
    public ChartPeriod? LimitedTo { get; set; }
}
