/*
 * Turns an IB open-order report into the app's OpenOrderDto. It maps the nested contract first,
 * then gets the buy side, stop price, parsed order type and status kind from the IbkrOrderMapping
 * helpers.
 */
using IBKR.Net;
using DrabeTia.Mapper.Contracts;
using DrabeTia.Mapper.Domain;
using CYRINO.Contracts.Dtos.Contracts;
using CYRINO.Contracts.Dtos.Orders;
using CYRINO.Contracts.Helpers;

namespace CYRINO.Ibkr.DtoMappings.Orders;

/// <summary>Maps an order as it comes back on orderStatus/openOrder, parsing the IB fields; the status text and type parsing live in <see cref="IbkrOrderMapping"/>.</summary>
public class OpenOrderDtoMapper : ILSCoreMapper<OpenOrder, OpenOrderDto>
{
	public OpenOrderDto ToMapped(OpenOrder source)
	{
		// The contract is mapped once, up front, because the symbol, security type and Contract
		// fields all come from it.
		ContractDto contract = source.Contract.ToMapped<Contract, ContractDto>();
		// StopPrice is set only when the raw type is in StopOrderTypes, so "STP LMT" copies
		// AuxPrice while "LMT" leaves it null. StatusKind also uses Filled, so "Submitted" with 5
		// filled reads as PartiallyFilled.
		return new OpenOrderDto
		{
			Account = source.Order.Account,
			Symbol = contract.GetDisplayName(),
			SecurityType = contract.SecurityType,
			Contract = contract,
			Action = source.Order.Action,
			IsBuy = IbkrOrderMapping.IsBuy(source.Order.Action),
			Quantity = source.Order.Quantity,
			Filled = source.Filled,
			OrderType = source.Order.OrderType,
			LimitPrice = source.Order.LimitPrice,
			AuxPrice = source.Order.AuxPrice,
			StopPrice = IbkrOrderMapping.StopOrderTypes.Contains(source.Order.OrderType) ? source.Order.AuxPrice : null,
			TimeInForce = source.Order.TimeInForce,
			OrderId = source.OrderId,
			ClientId = source.ClientId,
			PermId = source.PermId,
			Status = source.Status,
			Type = IbkrOrderMapping.GetOrderType(source.Order.OrderType),
			StatusKind = IbkrOrderMapping.GetStatusKind(source.Status, source.Filled),
		};
	}
}
