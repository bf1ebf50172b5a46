/*
 * Builds a layout entity from a layout DTO. Window and chart members are copied, the screen and
 * each workspace window go through the entity-side mappers, and WorkspaceLayoutMapping.Fill
 * completes the result.
 */
using System.Linq;
using DrabeTia.Mapper.Contracts;
using CYRINO.Contracts.Dtos.Settings;
using CYRINO.Contracts.Entities;

namespace CYRINO.Contracts.DtoMappings.Settings;

public class LayoutEntityMapper : ILSCoreMapper<LayoutDto, LayoutEntity> {
    public LayoutEntity ToMapped(LayoutDto source) {
        var entity = new LayoutEntity {
            ChartTimeframe = source.ChartTimeframe,
            ChartPeriod = source.ChartPeriod,
            WindowWidth = source.WindowWidth,
            WindowHeight = source.WindowHeight,
            IsMaximized = source.IsMaximized,
            WindowX = source.WindowX,
            WindowY = source.WindowY,
            WindowState = source.WindowState,
            WindowScreen = source.WindowScreen is { } ws ? new WindowScreenEntityMapper().ToMapped(ws) : null,
            Windows = source.Windows.Select(new WorkspaceWindowEntityMapper().ToMapped).ToList(),
        };
        // Windows must be non-null before this point, because Select throws on null. Fill sees an
        // entity whose members above are already set, and its return value becomes the result.
        return WorkspaceLayoutMapping.Fill(entity, source);
    }
}
