/*
 * Copies a tree of center-node entities into DTO nodes, recursing through the children with this
 * same method.
 */
using System.Linq;
using DrabeTia.Mapper.Contracts;
using CYRINO.Contracts.Dtos.Settings;
using CYRINO.Contracts.Entities;

namespace CYRINO.Contracts.DtoMappings.Settings;

public class CenterNodeDtoMapper : ILSCoreMapper<CenterNodeEntity, CenterNodeDto> {
    public CenterNodeDto ToMapped(CenterNodeEntity source) {
        // Every node's Children must be non-null, so a leaf needs an empty list. A root with two
        // children that each have one child yields five DTOs.
        return new CenterNodeDto {
            WidgetId = source.WidgetId,
            Orientation = source.Orientation,
            Size = source.Size,
            Children = source.Children.Select(ToMapped).ToList(),
        };
    }
}
