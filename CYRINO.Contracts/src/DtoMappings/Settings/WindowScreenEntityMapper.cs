/*
 * Copies a screen DTO's name and its X, Y, width and height bounds back into a new entity. Values
 * are neither converted nor validated.
 */
using DrabeTia.Mapper.Contracts;
using CYRINO.Contracts.Dtos.Settings;
using CYRINO.Contracts.Entities;

namespace CYRINO.Contracts.DtoMappings.Settings;

public class WindowScreenEntityMapper : ILSCoreMapper<WindowScreenDto, WindowScreenEntity> {
    public WindowScreenEntity ToMapped(WindowScreenDto source) {
        return new WindowScreenEntity {
            Name = source.Name,
            X = source.X,
            Y = source.Y,
            Width = source.Width,
            Height = source.Height
        };
    }
}
