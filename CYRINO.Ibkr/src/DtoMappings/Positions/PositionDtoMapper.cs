/*
 * Builds a PositionDto from an IB position by mapping its contract to a ContractDto. The contract
 * id, display symbol, currency and listing exchange come from that, and quantity and average cost
 * come from the position itself.
 */
using IBKR.Net;
using DrabeTia.Mapper.Contracts;
using DrabeTia.Mapper.Domain;
using CYRINO.Contracts.Dtos.Contracts;
using CYRINO.Contracts.Dtos.Positions;
using CYRINO.Contracts.Helpers;

namespace CYRINO.Ibkr.DtoMappings.Positions;

public class PositionDtoMapper : ILSCoreMapper<Position, PositionDto>
{
	public PositionDto ToMapped(Position source)
	{
		ContractDto contract = source.Contract.ToMapped<Contract, ContractDto>();
		return new PositionDto()
		{
			Account = source.Account,
			ContractId = contract.ConId,
			Symbol = contract.GetDisplayName(),
			SecurityType = contract.SecurityType,
			Currency = contract.Currency,
			Exchange = contract.GetListingExchange(),
			Quantity = source.Quantity,
			AverageCost = source.AverageCost,
			Contract = contract,
		};
	}
}
