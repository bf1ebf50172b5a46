/*
 * Pairs an economic release, null by default, with a contract that starts as a new ContractDto
 * instance.
 */
using CYRINO.Contracts.Dtos.Calendar;
using CYRINO.Contracts.Dtos.Contracts;

namespace CYRINO.Contracts.Requests.Calendar;

public class GetEconomicReleaseStatsRequest
{
    public EconomicReleaseDto Release { get; set; }

    public ContractDto Contract { get; set; } = new();
}
