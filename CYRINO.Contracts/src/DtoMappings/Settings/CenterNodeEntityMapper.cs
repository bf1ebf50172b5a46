/*
 * Copies a tree of center-node DTOs back into entity nodes, recursing through the children with
 * this same method.
 */
using System.Linq;
using DrabeTia.Mapper.Contracts;
using CYRINO.Contracts.Dtos.Settings;
using CYRINO.Contracts.Entities;

namespace CYRINO.Contracts.DtoMappings.Settings;

public class CenterNodeEntityMapper : ILSCoreMapper<CenterNodeDto, CenterNodeEntity> {
    public CenterNodeEntity ToMapped(CenterNodeDto source) {
        // Children must be non-null at every depth, so leaves carry empty lists. Sibling order is
        // kept, so a root with three children gives three child entities in the same order.
        return new CenterNodeEntity {
            WidgetId = source.WidgetId,
            Orientation = source.Orientation,
            Size = source.Size,
            Children = source.Children.Select(ToMapped).ToList(),
        };
    }
}
