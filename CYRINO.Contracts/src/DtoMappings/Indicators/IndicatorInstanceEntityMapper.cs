/*
 * Maps an indicator instance DTO back to its entity, copying the id as is and building new
 * dictionaries so the entity shares no inputs or colors with the DTO.
 */
namespace CYRINO.Contracts.DtoMappings.Indicators;
using CYRINO.Contracts.Entities;
using CYRINO.Contracts.Dtos.Indicators;
using DrabeTia.Mapper.Contracts;

public class IndicatorInstanceEntityMapper: ILSCoreMapper<IndicatorInstanceDto,IndicatorInstanceEntity>
{
    public IndicatorInstanceEntity ToMapped(IndicatorInstanceDto source)
    {
        // Inputs is copied without a null fallback, so the DTO must carry an inputs dictionary. A
        // null PlotColors stays null.
        return new IndicatorInstanceEntity()
        {
            Id = source.Id,
            DefinitionId = source.DefinitionId,
            Inputs = new Dictionary<string, double>(source.Inputs),
            IsVisible = source.IsVisible,
            PlotColors = source.PlotColors is { } plotColors ? new Dictionary<string, uint>(plotColors) : null,
        };
    }
}
