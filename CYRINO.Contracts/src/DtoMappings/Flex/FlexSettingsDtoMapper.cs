/*
 * Copies stored flex settings, its token and the activity and trade-confirm query ids, into a new
 * FlexSettingsDto one to one, with no defaults or checks.
 */
namespace CYRINO.Contracts.DtoMappings.Flex;
using CYRINO.Contracts.Entities;
using CYRINO.Contracts.Dtos.Flex;
using DrabeTia.Mapper.Contracts;

public class FlexSettingsDtoMapper: ILSCoreMapper<FlexSettingsEntity,FlexSettingsDto>
{
    public FlexSettingsDto ToMapped(FlexSettingsEntity source)
    {
        return new FlexSettingsDto()
        { 
            Token = source.Token, 
            ActivityQueryId = source.ActivityQueryId, 
            TradeConfirmQueryId = source.TradeConfirmQueryId, 
        };
    }
}
