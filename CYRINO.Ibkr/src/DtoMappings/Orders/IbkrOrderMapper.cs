/*
 * Converts the app's new-order DTO into an IB Order. It turns the action, order type and
 * time-in-force enums into IB strings, and it refuses any stop-loss or take-profit fields.
 */
using IBKR.Net;
using DrabeTia.Mapper.Contracts;
using CYRINO.Contracts.Dtos.Orders;
using CYRINO.Contracts.Enums;

namespace CYRINO.Ibkr.DtoMappings.Orders;

public class IbkrOrderMapper : ILSCoreMapper<OrderDto, Order>
{
	public Order ToMapped(OrderDto source)
	{
		// A stop-loss, a take-profit or the trailing flag throws NotSupportedException before any
		// Order is built, so such a DTO never produces an order.
		if (source.StopLoss is not null || source.TakeProfit is not null || source.TrailingStopLoss)
			throw new NotSupportedException("IB orders don't carry a stop-loss or take-profit in this app.");

		// StopPrice is sent as AuxPrice. An action other than Buy or Sell, or a time-in-force
		// other than Day, Gtc or Ioc, throws ArgumentOutOfRangeException.
		return new Order
		{
			Account = source.Account,
			Action = source.Action switch
			{
				OrderAction.Buy => "BUY",
				OrderAction.Sell => "SELL",
				_ => throw new ArgumentOutOfRangeException(nameof(source), source.Action, null)
			},
			OrderType = IbkrOrderMapping.ToIbOrderType(source.OrderType),
			Quantity = source.Quantity,
			CashQuantity = (double?)source.CashQuantity,
			LimitPrice = (double?)source.LimitPrice,
			AuxPrice = (double?)source.StopPrice,
			TimeInForce = source.TimeInForce switch
			{
				TimeInForce.Day => "DAY",
				TimeInForce.Gtc => "GTC",
				TimeInForce.Ioc => "IOC",
				_ => throw new ArgumentOutOfRangeException(nameof(source), source.TimeInForce, null)
			},
			OutsideRegularHours = source.OutsideRegularHours,
		};
	}
}
