/*
 * Maps a stored workspace window to its DTO in two steps. First it sets the window's own position,
 * size, state and screen, then it fills the shared layout fields through
 * WorkspaceLayoutMapping.Fill.
 */
namespace CYRINO.Contracts.DtoMappings.Settings;
using CYRINO.Contracts.Dtos.Settings;
using CYRINO.Contracts.Entities;
using DrabeTia.Mapper.Contracts;

public class WorkspaceWindowDtoMapper : ILSCoreMapper<WorkspaceWindowEntity, WorkspaceWindowDto>
{
    public WorkspaceWindowDto ToMapped(WorkspaceWindowEntity source)
    {
        var target = new WorkspaceWindowDto()
        {
            Id = source.Id,
            Name = source.Name,
            X = source.X,
            Y = source.Y,
            Width = source.Width,
            Height = source.Height,
            IsMaximized = source.IsMaximized,
            State = source.State,
            Screen = source.Screen is { } window ? new WindowScreenDtoMapper().ToMapped(window) : null,
        };
        // Fill writes the layout fields into this same target and returns it. Without this call,
        // the layout would keep the DTO's defaults.
        return WorkspaceLayoutMapping.Fill(target, source);
    }
}
