/*
 * Maps a workspace window DTO back to its entity, the reverse of WorkspaceWindowDtoMapper. It sets
 * the window's own fields first, then the layout fields through WorkspaceLayoutMapping.Fill.
 */
namespace CYRINO.Contracts.DtoMappings.Settings;
using CYRINO.Contracts.Dtos.Settings;
using CYRINO.Contracts.Entities;
using DrabeTia.Mapper.Contracts;

public class WorkspaceWindowEntityMapper : ILSCoreMapper<WorkspaceWindowDto, WorkspaceWindowEntity>
{
    public WorkspaceWindowEntity ToMapped(WorkspaceWindowDto source)
    {
        // A null Screen stays null; otherwise WindowScreenEntityMapper builds a new screen entity.
        var target = new WorkspaceWindowEntity()
        {
            Id = source.Id,
            Name = source.Name,
            X = source.X,
            Y = source.Y,
            Width = source.Width,
            Height = source.Height,
            IsMaximized = source.IsMaximized,
            State = source.State,
            Screen = source.Screen is { } window ? new WindowScreenEntityMapper().ToMapped(window) : null,
        };
        // The entity overload of Fill is chosen here because the target is a WorkspaceWindowEntity
        // and the source is a DTO.
        return WorkspaceLayoutMapping.Fill(target, source);
    }
}
