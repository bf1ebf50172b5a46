/*
 * Builds a layout DTO from a layout entity. Window geometry and chart choices are copied, and the
 * screen and each workspace window go through their own mappers. WorkspaceLayoutMapping.Fill then
 * finishes the result.
 */
using System.Linq;
using DrabeTia.Mapper.Contracts;
using CYRINO.Contracts.Dtos.Settings;
using CYRINO.Contracts.Entities;

namespace CYRINO.Contracts.DtoMappings.Settings;

public class LayoutDtoMapper : ILSCoreMapper<LayoutEntity, LayoutDto> {
    public LayoutDto ToMapped(LayoutEntity source) {
        var dto = new LayoutDto {
            ChartTimeframe = source.ChartTimeframe,
            ChartPeriod = source.ChartPeriod,
            WindowWidth = source.WindowWidth,
            WindowHeight = source.WindowHeight,
            IsMaximized = source.IsMaximized,
            WindowX = source.WindowX,
            WindowY = source.WindowY,
            WindowState = source.WindowState,
            WindowScreen = source.WindowScreen is { } ws ? new WindowScreenDtoMapper().ToMapped(ws) : null,
            Windows = source.Windows.Select(new WorkspaceWindowDtoMapper().ToMapped).ToList(),
        };
        // Fill runs only after every member above is set and receives both the partly built DTO
        // and the source. Whatever it returns is this method's result.
        return WorkspaceLayoutMapping.Fill(dto, source);
    }
}
