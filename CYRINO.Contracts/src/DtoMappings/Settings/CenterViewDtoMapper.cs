/*
 * Maps a named center view to its DTO. A non-null root tree goes to the node mapper, and a missing
 * root stays null.
 */
using DrabeTia.Mapper.Contracts;
using CYRINO.Contracts.Dtos.Settings;
using CYRINO.Contracts.Entities;

namespace CYRINO.Contracts.DtoMappings.Settings;

public class CenterViewDtoMapper : ILSCoreMapper<CenterViewEntity, CenterViewDto> {
    public CenterViewDto ToMapped(CenterViewEntity source) {
        return new CenterViewDto {
            Id = source.Id,
            Name = source.Name,
            Root = source.Root is { } root ? new CenterNodeDtoMapper().ToMapped(root) : null,
        };
    }
}
