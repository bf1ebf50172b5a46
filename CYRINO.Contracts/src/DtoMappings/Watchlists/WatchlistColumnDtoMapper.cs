/*
 * Maps a watchlist column entity to its DTO by copying id and name, then building one cell DTO per
 * entity cell, in the same order.
 */
using DrabeTia.Mapper.Contracts;
using CYRINO.Contracts.Dtos.Watchlists;
using CYRINO.Contracts.Entities;

namespace CYRINO.Contracts.DtoMappings.Watchlists;

public class WatchlistColumnDtoMapper : ILSCoreMapper<WatchlistColumnEntity, WatchlistColumnDto>
{
    public WatchlistColumnDto ToMapped(WatchlistColumnEntity source)
    {
        return new WatchlistColumnDto()
        {
            Id = source.Id,
            Name = source.Name,
            Cells = [.. source.Cells.Select(x => new WatchlistCellDto()
            {
                Broker = x.Broker,
                InstrumentKey = x.InstrumentKey ?? string.Empty,
                ConId = x.ConId,
                Exchange = x.Exchange,
                Value = x.Value,
            })]
        };
    }
}
