using IBKR.Net;
using DrabeTia.Mapper.Contracts;
using CYRINO.Contracts.Dtos.Orders;

namespace CYRINO.Ibkr.DtoMappings.Orders;

/// <summary>Maps a <see cref="OpenOrderDto"/> (the app's editable order) onto the IB <see cref="Order"/> it round-trips as — for changeOrder.</summary>
public class IbkrOpenOrderMapper : ILSCoreMapper<OpenOrderDto, Order>
{
	/// <summary>
	/// Only these fields are carried over, so an order rebuilt from this loses every other Order
	/// setting. The raw IB strings are copied without checking them.
	/// </summary>
	public Order ToMapped(OpenOrderDto source) => new()
	{
		Account = source.Account,
		Action = source.Action,
		Quantity = source.Quantity,
		OrderType = source.OrderType,
		LimitPrice = source.LimitPrice,
		AuxPrice = source.AuxPrice,
		TimeInForce = source.TimeInForce,
	};
}
