/*
 * Copies a saved screen's name and its X, Y, width and height bounds from entity to DTO, field for
 * field, with no conversion or range checks.
 */
using DrabeTia.Mapper.Contracts;
using CYRINO.Contracts.Dtos.Settings;
using CYRINO.Contracts.Entities;

namespace CYRINO.Contracts.DtoMappings.Settings;

public class WindowScreenDtoMapper : ILSCoreMapper<WindowScreenEntity, WindowScreenDto> {
    public WindowScreenDto ToMapped(WindowScreenEntity source) {
        return new WindowScreenDto {
            Name = source.Name,
            X = source.X,
            Y = source.Y,
            Width = source.Width,
            Height = source.Height
        };
    }
}
