/*
 * Copies an IB order-status update field by field into OrderStatusDto, and adds Kind from the raw
 * status text and fill count through GetStatusKind.
 */
using IBKR.Net;
using DrabeTia.Mapper.Contracts;
using CYRINO.Contracts.Dtos.Orders;

namespace CYRINO.Ibkr.DtoMappings.Orders;

public class OrderStatusDtoMapper : ILSCoreMapper<OrderStatus, OrderStatusDto>
{
	public OrderStatusDto ToMapped(OrderStatus source) => new()
	{
		OrderId = source.OrderId,
		Status = source.Status,
		Kind = IbkrOrderMapping.GetStatusKind(source.Status, source.Filled),
		Filled = source.Filled,
		Remaining = source.Remaining,
		AverageFillPrice = source.AverageFillPrice,
		LastFillPrice = source.LastFillPrice,
		WhyHeld = source.WhyHeld,
		IsDone = source.IsDone,
	};
}
