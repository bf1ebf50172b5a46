/*
 * Maps a stored prop-firm account configuration to its DTO, copying the account's rule settings,
 * capital figures and dates field for field.
 */
namespace CYRINO.Contracts.DtoMappings.PropRules;
using CYRINO.Contracts.Entities;
using CYRINO.Contracts.Dtos.PropRules;
using DrabeTia.Mapper.Contracts;

public class PropAccountConfigDtoMapper: ILSCoreMapper<PropAccountEntity,PropAccountConfigDto>
{
	public PropAccountConfigDto ToMapped(PropAccountEntity source)
	{
		// WarnLevels is spread into a new collection, so changes to the DTO's list do not reach
		// the entity, and the entity must have WarnLevels set. Every other field is a plain copy.
		return new PropAccountConfigDto
		{
			Account = source.Account,
			Enabled = source.Enabled,
			Firm = source.Firm,
			Programme = source.Programme,
			AccountType = source.AccountType,
			InitialCapital = source.InitialCapital,
			Currency = source.Currency,
			SafetyMarginFraction = source.SafetyMarginFraction,
			WarnLevels = [.. source.WarnLevels],
			StaleSeconds = source.StaleSeconds,
			AssumedLossWithoutStop = source.AssumedLossWithoutStop,
			HighestKnownBalance = source.HighestKnownBalance,
			CommissionPerLot = source.CommissionPerLot,
			SlippageFraction = source.SlippageFraction,
			PurchaseDate = source.PurchaseDate,
			PhaseStart = source.PhaseStart,
		};
	}
}
