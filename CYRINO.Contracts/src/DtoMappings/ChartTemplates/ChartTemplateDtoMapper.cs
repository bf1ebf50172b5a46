/*
 * Maps a stored chart template entity to its DTO. A null id or name becomes an empty string, and a
 * null settings object becomes a default settings DTO.
 */
namespace CYRINO.Contracts.DtoMappings.ChartTemplates;
using CYRINO.Contracts.Entities;
using CYRINO.Contracts.Dtos.ChartTemplates;
using DrabeTia.Mapper.Contracts;

public class ChartTemplateDtoMapper: ILSCoreMapper<ChartTemplateEntity,ChartTemplateDto>
{
    public ChartTemplateDto ToMapped(ChartTemplateEntity source)
    {
        // Null entries in the indicator list are dropped before each is mapped with
        // IndicatorInstanceDtoMapper, while a null list stays null. Example: indicators [a, null,
        // b] yield two indicator DTOs.
        return new ChartTemplateDto()
        { 
            Id = source.Id ?? string.Empty, 
            Name = source.Name ?? string.Empty, 
            Version = source.Version, 
            Settings = source.Settings is { } settings ? new ChartTemplateSettingsDto { Timeframe = settings.Timeframe, Period = settings.Period, RightMargin = settings.RightMargin, Indicators = settings.Indicators?.Where(x => x is not null)?.Select(new DtoMappings.Indicators.IndicatorInstanceDtoMapper().ToMapped)?.ToList(), ShowEconomicEvents = settings.ShowEconomicEvents, UseRegularTradingHours = settings.UseRegularTradingHours, ShowPreviousClose = settings.ShowPreviousClose, FilterBadPrints = settings.FilterBadPrints } : new ChartTemplateSettingsDto(), 
        };
    }
}
