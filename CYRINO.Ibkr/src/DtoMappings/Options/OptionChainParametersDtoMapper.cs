using IBKR.Net;
using DrabeTia.Mapper.Contracts;
using CYRINO.Contracts.Dtos.Options;

namespace CYRINO.Ibkr.DtoMappings.Options;

/// <summary>
/// Maps <see cref="OptionChainParameters"/> to the client contract DTO.
/// </summary>
public class OptionChainParametersDtoMapper : ILSCoreMapper<OptionChainParameters, OptionChainParametersDto>
{
    /// <summary>
    /// Maps a provider parameter set to its DTO.
    /// </summary>
    /// <param name="source">The provider parameter set.</param>
    /// <returns>The mapped DTO.</returns>
    public OptionChainParametersDto ToMapped(OptionChainParameters source)
    {
        // Every field is a straight copy; the expiration and strike collections are assigned as
        // they are, so the DTO holds the same references the provider object holds.
        return new OptionChainParametersDto
        {
            Exchange = source.Exchange,
            TradingClass = source.TradingClass,
            Multiplier = source.Multiplier,
            Expirations = source.Expirations,
            Strikes = source.Strikes
        };
    }
}
