/*
 * Maps a chart template DTO back to its entity, the reverse of ChartTemplateDtoMapper, and always
 * builds a new settings entity from the DTO's settings.
 */
namespace CYRINO.Contracts.DtoMappings.ChartTemplates;
using CYRINO.Contracts.Entities;
using CYRINO.Contracts.Dtos.ChartTemplates;
using DrabeTia.Mapper.Contracts;

public class ChartTemplateEntityMapper: ILSCoreMapper<ChartTemplateDto,ChartTemplateEntity>
{
    public ChartTemplateEntity ToMapped(ChartTemplateDto source)
    {
        // Settings is read without a null check, so the DTO must carry settings. Id and name pass
        // through unchanged, and a null indicator list stays null instead of being mapped.
        return new ChartTemplateEntity()
        { 
            Id = source.Id, 
            Name = source.Name, 
            Version = source.Version, 
            Settings = new ChartTemplateSettingsEntity { Timeframe = source.Settings.Timeframe, Period = source.Settings.Period, RightMargin = source.Settings.RightMargin, Indicators = source.Settings.Indicators?.Select(new DtoMappings.Indicators.IndicatorInstanceEntityMapper().ToMapped)?.ToList(), ShowEconomicEvents = source.Settings.ShowEconomicEvents, UseRegularTradingHours = source.Settings.UseRegularTradingHours, ShowPreviousClose = source.Settings.ShowPreviousClose, FilterBadPrints = source.Settings.FilterBadPrints }, 
        };
    }
}
