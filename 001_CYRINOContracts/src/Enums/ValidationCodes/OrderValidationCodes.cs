using DrabeTia.Validation.Contracts;

namespace CYRINO.Contracts.Enums.ValidationCodes;
/// <summary>
/// OVC_001 and OVC_002 are also member names in OnboardingValidationCodes; the enum type tells them
/// apart.
/// </summary>
public enum OrderValidationCodes
{
    [DrabeTiaValidationMessage("Pick a contract first (e.g. in the watchlist).")]
    OVC_001,

    [DrabeTiaValidationMessage("Pick an account.")]
    OVC_002,

    /// <summary>
    /// Exactly one of quantity and amount is given: none is OVC_003 and both is OVC_004.
    /// </summary>
    [DrabeTiaValidationMessage("Enter a quantity or an amount.")]
    OVC_003,

    [DrabeTiaValidationMessage("Enter a quantity or an amount, not both.")]
    OVC_004,

    [DrabeTiaValidationMessage("Quantity must be more than 0.")]
    OVC_005,

    /// <summary>
    /// Sizing by amount works only with a market order, because the fill price is not known in
    /// advance.
    /// </summary>
    [DrabeTiaValidationMessage("An amount can only be spent with a market order.")]
    OVC_006,

    [DrabeTiaValidationMessage("Enter a limit price above 0.")]
    OVC_007,

    [DrabeTiaValidationMessage("{0} orders can only use: {1}.")]
    OVC_008,

    /// <summary>
    /// {0} and {1} are the lowest and highest amount allowed.
    /// </summary>
    [DrabeTiaValidationMessage("Amount must be between {0} and {1}.")]
    OVC_009,

    [DrabeTiaValidationMessage("The position is flat: there is nothing to exit.")]
    OVC_010,

    [DrabeTiaValidationMessage("An exit of this position is already working.")]
    OVC_011,

    [DrabeTiaValidationMessage("Set a one-click quantity of {0} to {1} whole contracts.")]
    OVC_012,

    [DrabeTiaValidationMessage("Pick an order to change.")]
    OVC_013,

    [DrabeTiaValidationMessage("Placed in TWS or by another app: IB lets only the client that placed an order change it, so change it there.")]
    OVC_014,

    [DrabeTiaValidationMessage("Only a limit order's price moves on the chart; edit the order in the Orders widget.")]
    OVC_015,

    [DrabeTiaValidationMessage("The order is no longer working.")]
    OVC_016,

    [DrabeTiaValidationMessage("Nothing to send: the size and prices are the order's.")]
    OVC_017,

    [DrabeTiaValidationMessage("The broker doesn't let a working order change.")]
    OVC_018,

    [DrabeTiaValidationMessage("Enter a stop price above 0.")]
    OVC_019,

    [DrabeTiaValidationMessage("The broker has no stop orders.")]
    OVC_020,

    [DrabeTiaValidationMessage("The broker can't attach a stop-loss or take-profit to an order.")]
    OVC_021,

    [DrabeTiaValidationMessage("Enter a stop-loss above 0, or leave it empty.")]
    OVC_022,

    [DrabeTiaValidationMessage("Enter a take-profit above 0, or leave it empty.")]
    OVC_023,

    /// <summary>
    /// For example, a buy at 100 takes a stop-loss below 100 and a take-profit above 100; OVC_025
    /// turns this around for a sell.
    /// </summary>
    [DrabeTiaValidationMessage("A buy's stop-loss must be below its price and its take-profit above it.")]
    OVC_024,

    [DrabeTiaValidationMessage("A sell's stop-loss must be above its price and its take-profit below it.")]
    OVC_025,

    [DrabeTiaValidationMessage("The broker can't size an order in money.")]
    OVC_026,

    [DrabeTiaValidationMessage("Quantity must be at least {0}.")]
    OVC_027,

    [DrabeTiaValidationMessage("Quantity must be at most {0}.")]
    OVC_028,

    /// <summary>
    /// For example, with a step of 100, an order of 250 is refused and 200 or 300 is accepted.
    /// </summary>
    [DrabeTiaValidationMessage("Quantity must be a multiple of {0}.")]
    OVC_029,

    [DrabeTiaValidationMessage("Pick a position to close.")]
    OVC_030,

    [DrabeTiaValidationMessage("Close more than 0 and at most the position's size.")]
    OVC_031,

    /// <summary>
    /// A position is found by symbol only when the broker holds at most one per symbol.
    /// </summary>
    [DrabeTiaValidationMessage("The broker gave this position no id, and it holds several per symbol: close it in the broker's own platform.")]
    OVC_032,

    [DrabeTiaValidationMessage("The broker can't change a position's stop-loss or take-profit.")]
    OVC_033,

    [DrabeTiaValidationMessage("A trailing stop needs a stop-loss.")]
    OVC_034,

    /// <summary>
    /// This compares the two exits with each other and not with a price; for example, a long with a
    /// stop-loss at 90 must have its take-profit above 90.
    /// </summary>
    [DrabeTiaValidationMessage("A long position's stop-loss must be below its take-profit, a short's above it.")]
    OVC_035,

    [DrabeTiaValidationMessage("Pick a position.")]
    OVC_036,

    [DrabeTiaValidationMessage("The instrument's lot size and volume limits are still loading; try again in a moment.")]
    OVC_037,

    /// <summary>
    /// The expiry is written as yyyy-MM-dd HH:mm, for example 2030-01-31 16:00.
    /// </summary>
    [DrabeTiaValidationMessage("A good-till-date order needs an expiry (yyyy-MM-dd HH:mm).")]
    OVC_038,

    [DrabeTiaValidationMessage("The stop-loss and take-profit are unchanged: nothing to send.")]
    OVC_039,

    [DrabeTiaValidationMessage("Only limit, stop and stop-limit orders can be changed here.")]
    OVC_040,

    /// <summary>
    /// {0} is the amount already filled, and the new size must be strictly greater, so setting it
    /// equal to the filled amount is refused.
    /// </summary>
    [DrabeTiaValidationMessage("The new size must be more than the {0} already filled.")]
    OVC_041,

    [DrabeTiaValidationMessage("Only a limit or stop-limit order has a limit price to change.")]
    OVC_042,

    [DrabeTiaValidationMessage("Only a stop or stop-limit order has a stop price to change.")]
    OVC_043,
}
