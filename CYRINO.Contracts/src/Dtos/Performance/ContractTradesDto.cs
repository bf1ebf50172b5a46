/*
 * Pairs a contract's raw execution fills with its trade legs, both defaulting to empty lists.
 */
using CYRINO.Contracts.Dtos.Executions;

namespace CYRINO.Contracts.Dtos.Performance;

public class ContractTradesDto
{
    public IReadOnlyList<ExecutionDto> Fills { get; set; } = [];
    public IReadOnlyList<TradeLegDto> Legs { get; set; } = [];
}
