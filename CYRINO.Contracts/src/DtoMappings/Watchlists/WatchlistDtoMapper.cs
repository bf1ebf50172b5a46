/*
 * Maps a watchlist entity to a summary DTO with its id, name and item count.
 */
using DrabeTia.Mapper.Contracts;
using CYRINO.Contracts.Dtos.Watchlists;
using CYRINO.Contracts.Entities;

namespace CYRINO.Contracts.DtoMappings.Watchlists;

public class WatchlistDtoMapper : ILSCoreMapper<WatchlistEntity, WatchlistDto>
{
    public WatchlistDto ToMapped(WatchlistEntity source)
    {
        return new WatchlistDto()
        {
            Id = source.Id,
            Name = source.Name,
            Count = source.Items.Count
        };
    }
}
