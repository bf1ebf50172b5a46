/*
 * Maps a stored indicator instance to its DTO so that every DTO has an id and its own input and
 * plot color dictionaries.
 */
namespace CYRINO.Contracts.DtoMappings.Indicators;
using CYRINO.Contracts.Entities;
using CYRINO.Contracts.Dtos.Indicators;
using DrabeTia.Mapper.Contracts;

public class IndicatorInstanceDtoMapper: ILSCoreMapper<IndicatorInstanceEntity,IndicatorInstanceDto>
{
    public IndicatorInstanceDto ToMapped(IndicatorInstanceEntity source)
    {
        // An empty or null id gets a new 32-digit hex Guid in format "N", so it differs on every
        // call. A null Inputs becomes an empty dictionary. Both dictionaries are copied, so edits
        // to the DTO do not reach the entity.
        return new IndicatorInstanceDto()
        {
            Id = string.IsNullOrEmpty(source.Id) ? Guid.NewGuid().ToString("N") : source.Id,
            DefinitionId = source.DefinitionId,
            Inputs = new Dictionary<string, double>(source.Inputs ?? new()),
            IsVisible = source.IsVisible,
            PlotColors = source.PlotColors is { } plotColors ? new Dictionary<string, uint>(plotColors) : null,
        };
    }
}
