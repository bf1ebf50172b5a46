using IBKR.Net;
using DrabeTia.Mapper.Contracts;
using CYRINO.Contracts.Dtos.MarketData;

namespace CYRINO.Ibkr.DtoMappings.MarketData;

/// <summary>
/// Maps <see cref="TickByTick"/> to the client DTO.
/// </summary>
public class TickByTickDtoMapper : ILSCoreMapper<TickByTick, TickByTickDto>
{
    /// <summary>
    /// Maps a provider tick to its DTO.
    /// </summary>
    /// <param name="source">The provider tick.</param>
    /// <returns>The mapped DTO.</returns>
    public TickByTickDto ToMapped(TickByTick source)
    {
        // Every field is copied whatever the tick type is. For a trade tick the bid and ask slots
        // keep whatever the provider set, and Unreported is renamed IsUnreported.
        return new TickByTickDto
        {
            Type = source.Type,
            Time = source.Time,
            Price = source.Price,
            Size = source.Size,
            BidPrice = source.BidPrice,
            AskPrice = source.AskPrice,
            BidSize = source.BidSize,
            AskSize = source.AskSize,
            IsUnreported = source.Unreported
        };
    }
}
