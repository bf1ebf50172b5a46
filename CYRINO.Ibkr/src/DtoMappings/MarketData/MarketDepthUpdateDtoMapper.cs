using IBKR.Net;
using DrabeTia.Mapper.Contracts;
using CYRINO.Contracts.Dtos.MarketDepth;

namespace CYRINO.Ibkr.DtoMappings.MarketData;

/// <summary>
/// Maps <see cref="MarketDepthUpdate"/> to the client DTO.
/// </summary>
public class MarketDepthUpdateDtoMapper : ILSCoreMapper<MarketDepthUpdate, MarketDepthUpdateDto>
{
    /// <summary>
    /// Maps a provider update to its DTO.
    /// </summary>
    /// <param name="source">The provider update.</param>
    /// <returns>The mapped DTO.</returns>
    public MarketDepthUpdateDto ToMapped(MarketDepthUpdate source)
    {
        // The position, operation and side codes are copied unchanged, so consumers interpret the
        // broker's own values.
        return new MarketDepthUpdateDto
        {
            Position = source.Position,
            Operation = source.Operation,
            Side = source.Side,
            Price = source.Price,
            Size = source.Size,
            MarketMaker = source.MarketMaker,
            IsSmartDepth = source.IsSmartDepth
        };
    }
}
