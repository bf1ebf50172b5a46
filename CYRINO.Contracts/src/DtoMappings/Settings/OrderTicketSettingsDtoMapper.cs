/*
 * Copies the order-ticket defaults from the stored entity into the DTO: side, order type,
 * quantity, time in force and the in-amount setting. The instant-confirm switch and the small and
 * large percent and point step sizes come across as well.
 */
using DrabeTia.Mapper.Contracts;
using CYRINO.Contracts.Dtos.Settings;
using CYRINO.Contracts.Entities;

namespace CYRINO.Contracts.DtoMappings.Settings;

public class OrderTicketSettingsDtoMapper : ILSCoreMapper<OrderTicketSettingsEntity, OrderTicketSettingsDto> {
    /// <summary>
    /// No value is checked, clamped or converted; each one reaches the DTO exactly as stored.
    /// </summary>
    public OrderTicketSettingsDto ToMapped(OrderTicketSettingsEntity source) {
        return new OrderTicketSettingsDto {
            DefaultSide = source.DefaultSide,
            DefaultOrderType = source.DefaultOrderType,
            DefaultQuantity = source.DefaultQuantity,
            DefaultTimeInForce = source.DefaultTimeInForce,
            DefaultInAmount = source.DefaultInAmount,
            InstantConfirm = source.InstantConfirm,
            PercentStepSmall = source.PercentStepSmall,
            PercentStepLarge = source.PercentStepLarge,
            PointStepSmall = source.PointStepSmall,
            PointStepLarge = source.PointStepLarge,
        };
    }
}
