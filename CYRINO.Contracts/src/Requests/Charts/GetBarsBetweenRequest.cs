/*
 * Asks for one contract's bars at a given timeframe between the From and To instants.
 */
using CYRINO.Contracts.Dtos.Contracts;
using CYRINO.Contracts.Enums;

namespace CYRINO.Contracts.Requests.Charts;

public class GetBarsBetweenRequest
{
    public ContractDto Contract { get; set; } = new();

    public ChartTimeframe Timeframe { get; set; }

    public DateTimeOffset From { get; set; }

    public DateTimeOffset To { get; set; }

    /// <summary>
    /// Defaults to true, so a caller that leaves it unset asks for regular trading hours.
    /// </summary>
    public bool UseRegularTradingHours { get; set; } = true;
}
