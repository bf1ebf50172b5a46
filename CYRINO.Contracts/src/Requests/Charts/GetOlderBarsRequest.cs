/*
 * Asks for one contract's bars at a given timeframe that are older than the Before instant.
 */
using CYRINO.Contracts.Dtos.Contracts;
using CYRINO.Contracts.Enums;

namespace CYRINO.Contracts.Requests.Charts;

public class GetOlderBarsRequest
{
    public ContractDto Contract { get; set; } = new();

    public ChartTimeframe Timeframe { get; set; }

    public DateTimeOffset Before { get; set; }

    /// <summary>
    /// True unless set, the same default GetBarsBetweenRequest uses.
    /// </summary>
    public bool UseRegularTradingHours { get; set; } = true;
}
