/*
 * Maps a center-view DTO to its entity, keeping Id and Name and converting the root tree only when
 * one is present.
 */
using DrabeTia.Mapper.Contracts;
using CYRINO.Contracts.Dtos.Settings;
using CYRINO.Contracts.Entities;

namespace CYRINO.Contracts.DtoMappings.Settings;

public class CenterViewEntityMapper : ILSCoreMapper<CenterViewDto, CenterViewEntity> {
    public CenterViewEntity ToMapped(CenterViewDto source) {
        return new CenterViewEntity {
            Id = source.Id,
            Name = source.Name,
            Root = source.Root is { } root ? new CenterNodeEntityMapper().ToMapped(root) : null,
        };
    }
}
