using CYRINO.Contracts.Dtos.Contracts;
using CYRINO.Contracts.Enums;

namespace CYRINO.Contracts.Requests.Orders;

/// <summary>
/// Quantity and CashAmount are alternatives: Quantity is required unless CashAmount is set. Prices
/// are nullable because each one applies only to some order types.
/// </summary>
public class PlaceOrderRequest
{
    /// <summary>The instrument to trade. Its ConId identifies it to the broker.</summary>
    public ContractDto Contract { get; set; }

    /// <summary>
    /// Action and OrderType are value enums, so an unset one holds its zero member.
    /// </summary>
    public OrderAction Action { get; set; }

    public OrderType OrderType { get; set; }

    /// <summary>The order size, in units of the instrument. Required unless CashAmount is set.</summary>
    public decimal? Quantity { get; set; }

    /// <summary>Instead of a Quantity, an order for roughly this much cash; IBKR converts it to shares.</summary>
    public decimal? CashAmount { get; set; }

    /// <summary>The price a limit or stop-limit order trades at once triggered.</summary>
    public decimal? LimitPrice { get; set; }

    /// <summary>The price a stop or stop-limit order triggers at.</summary>
    public decimal? StopPrice { get; set; }

    /// <summary>The price an attached stop-loss closes the position at, when one is set.</summary>
    public decimal? StopLoss { get; set; }

    /// <summary>The price an attached take-profit closes the position at, when one is set.</summary>
    public decimal? TakeProfit { get; set; }

    /// <summary>Whether the stop-loss trails the price rather than resting at a fixed StopLoss price.</summary>
    public bool TrailingStopLoss { get; set; }

    /// <summary>
    /// Not nullable, so an unset value is the enum's zero member. GoodTillDate also needs
    /// ExpiresAt.
    /// </summary>
    public TimeInForce TimeInForce { get; set; }

    /// <summary>The instant a GTD order expires, required when TimeInForce is GoodTillDate.</summary>
    public DateTimeOffset? ExpiresAt { get; set; }

    /// <summary>Allows execution outside the regular trading session, for US stock CFDs.</summary>
    public bool OutsideRegularHours { get; set; }

    /// <summary>The smallest order size the contract allows, rounded to its multiple by the server.</summary>
    public decimal? MinVolume { get; set; }

    /// <summary>The size the contract moves order volume by, rounded to its nearest multiple by the server.</summary>
    public decimal? VolumeStep { get; set; }

    /// <summary>The largest order size the contract allows, rounded to its multiple by the server.</summary>
    public decimal? MaxVolume { get; set; }

    /// <summary>The IBKR account the order is placed in. Required when more than one account is managed.</summary>
    public string Account { get; set; } = string.Empty;
}
