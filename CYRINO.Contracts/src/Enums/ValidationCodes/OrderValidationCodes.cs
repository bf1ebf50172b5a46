/*
 * Lists the order and position validation codes, each with its user-facing text in a
 * DrabeTiaValidationMessage attribute. OVC_001 through OVC_043 have no initializer, so they are
 * numbered 0 to 42, and InvalidNumericValue follows as 43. The members after the comment are
 * aliases set to an existing code, so an alias and its code are one value: a switch can't list
 * both, and a test against either name matches both. Many codes have two or three aliases, some
 * have none, and every alias repeats its code's text.
 */
using DrabeTia.Validation.Contracts;

namespace CYRINO.Contracts.Enums.ValidationCodes;
public enum OrderValidationCodes
{
    [DrabeTiaValidationMessage("Pick a contract first (e.g. in the watchlist).")]
    OVC_001,

    [DrabeTiaValidationMessage("Pick an account.")]
    OVC_002,

    /// <summary>
    /// OVC_003 and OVC_004 together require exactly one of quantity and amount: neither gives
    /// OVC_003, both give OVC_004.
    /// </summary>
    [DrabeTiaValidationMessage("Enter a quantity or an amount.")]
    OVC_003,

    [DrabeTiaValidationMessage("Enter a quantity or an amount, not both.")]
    OVC_004,

    [DrabeTiaValidationMessage("Quantity must be more than 0.")]
    OVC_005,

    /// <summary>
    /// Sizing by amount is tied to market orders only; for any other order type, the size has to be
    /// a quantity.
    /// </summary>
    [DrabeTiaValidationMessage("An amount can only be spent with a market order.")]
    OVC_006,

    [DrabeTiaValidationMessage("Enter a limit price above 0.")]
    OVC_007,

    /// <summary>
    /// {0} is the order type and {1} the list of allowed choices. This code has no alias.
    /// </summary>
    [DrabeTiaValidationMessage("{0} orders can only use: {1}.")]
    OVC_008,

    /// <summary>
    /// {0} and {1} are the lowest and highest amounts allowed.
    /// </summary>
    [DrabeTiaValidationMessage("Amount must be between {0} and {1}.")]
    OVC_009,

    [DrabeTiaValidationMessage("The position is flat: there is nothing to exit.")]
    OVC_010,

    /// <summary>
    /// OVC_011, OVC_012, OVC_014, OVC_018, OVC_020, OVC_026, OVC_032, OVC_033 and OVC_040 have no
    /// alias here and are used by their OVC_ names.
    /// </summary>
    [DrabeTiaValidationMessage("An exit of this position is already working.")]
    OVC_011,

    /// <summary>
    /// {0} and {1} are the smallest and largest one-click sizes in whole contracts.
    /// </summary>
    [DrabeTiaValidationMessage("Set a one-click quantity of {0} to {1} whole contracts.")]
    OVC_012,

    [DrabeTiaValidationMessage("Pick an order to change.")]
    OVC_013,

    /// <summary>
    /// The text gives the user the reason: only the client that placed an order may change it.
    /// </summary>
    [DrabeTiaValidationMessage("Placed in TWS or by another app: IB lets only the client that placed an order change it, so change it there.")]
    OVC_014,

    [DrabeTiaValidationMessage("Only a limit order's price moves on the chart; edit the order in the Orders widget.")]
    OVC_015,

    [DrabeTiaValidationMessage("The order is no longer working.")]
    OVC_016,

    /// <summary>
    /// OVC_017 is for a change request that repeats the order's size and prices exactly, so there
    /// is nothing new to send; OVC_039 is the same case for stop-loss and take-profit.
    /// </summary>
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

    /// <summary>
    /// OVC_022 and OVC_023 allow an empty value and reject only one given at 0 or below.
    /// </summary>
    [DrabeTiaValidationMessage("Enter a stop-loss above 0, or leave it empty.")]
    OVC_022,

    [DrabeTiaValidationMessage("Enter a take-profit above 0, or leave it empty.")]
    OVC_023,

    /// <summary>
    /// For a buy, the stop-loss must be below the price and the take-profit above it: a buy at 100
    /// with a stop-loss of 95 and a take-profit of 110 fits, while a stop-loss of 101 fails.
    /// </summary>
    [DrabeTiaValidationMessage("A buy's stop-loss must be below its price and its take-profit above it.")]
    OVC_024,

    /// <summary>
    /// The mirror image for a sell: a sell at 100 needs a stop-loss above 100 and a take-profit
    /// below 100, for example 105 and 90.
    /// </summary>
    [DrabeTiaValidationMessage("A sell's stop-loss must be above its price and its take-profit below it.")]
    OVC_025,

    [DrabeTiaValidationMessage("The broker can't size an order in money.")]
    OVC_026,

    /// <summary>
    /// OVC_027 through OVC_029 give the minimum, maximum and step as {0}; with a step of 2, a
    /// quantity of 3 fails OVC_029.
    /// </summary>
    [DrabeTiaValidationMessage("Quantity must be at least {0}.")]
    OVC_027,

    [DrabeTiaValidationMessage("Quantity must be at most {0}.")]
    OVC_028,

    [DrabeTiaValidationMessage("Quantity must be a multiple of {0}.")]
    OVC_029,

    [DrabeTiaValidationMessage("Pick a position to close.")]
    OVC_030,

    /// <summary>
    /// The close quantity must be above 0 and no larger than the position: for a position of 10, a
    /// close of 0 or 11 fails and a close of 4 passes.
    /// </summary>
    [DrabeTiaValidationMessage("Close more than 0 and at most the position's size.")]
    OVC_031,

    [DrabeTiaValidationMessage("The broker gave this position no id, and it holds several per symbol: close it in the broker's own platform.")]
    OVC_032,

    [DrabeTiaValidationMessage("The broker can't change a position's stop-loss or take-profit.")]
    OVC_033,

    [DrabeTiaValidationMessage("A trailing stop needs a stop-loss.")]
    OVC_034,

    /// <summary>
    /// Unlike OVC_024 and OVC_025, this compares the stop-loss with the take-profit, not with an
    /// entry price: a long at 50/60 passes, and a short needs the stop-loss above the take-profit.
    /// </summary>
    [DrabeTiaValidationMessage("A long position's stop-loss must be below its take-profit, a short's above it.")]
    OVC_035,

    [DrabeTiaValidationMessage("Pick a position.")]
    OVC_036,

    [DrabeTiaValidationMessage("The instrument's lot size and volume limits are still loading; try again in a moment.")]
    OVC_037,

    /// <summary>
    /// The text gives the expected expiry format, yyyy-MM-dd HH:mm.
    /// </summary>
    [DrabeTiaValidationMessage("A good-till-date order needs an expiry (yyyy-MM-dd HH:mm).")]
    OVC_038,

    [DrabeTiaValidationMessage("The stop-loss and take-profit are unchanged: nothing to send.")]
    OVC_039,

    [DrabeTiaValidationMessage("Only limit, stop and stop-limit orders can be changed here.")]
    OVC_040,

    /// <summary>
    /// {0} is the quantity already filled: with 30 filled, the new size must be more than 30.
    /// </summary>
    [DrabeTiaValidationMessage("The new size must be more than the {0} already filled.")]
    OVC_041,

    /// <summary>
    /// OVC_042 and OVC_043 say which order types have the price being changed: limit and stop-limit
    /// orders have a limit price, stop and stop-limit orders have a stop price.
    /// </summary>
    [DrabeTiaValidationMessage("Only a limit or stop-limit order has a limit price to change.")]
    OVC_042,

    [DrabeTiaValidationMessage("Only a stop or stop-limit order has a stop price to change.")]
    OVC_043,

    /// <summary>
    /// Has no initializer, so it follows OVC_043 (42) and is 43. Putting it before the aliases
    /// keeps that value unique; inserting a code above it would change it.
    /// </summary>
    [DrabeTiaValidationMessage("Enter the stop-loss and take-profit as numbers, or leave them empty.")]
    InvalidNumericValue,
    // Names callers use for the codes above.
    [DrabeTiaValidationMessage("The instrument's lot size and volume limits are still loading; try again in a moment.")]
    ContractDetailsLoading = OVC_037,
    /// <summary>
    /// PositionCloseQuantityInvalid and CloseQuantityInvalid further down are both OVC_031, which
    /// is 30.
    /// </summary>
    [DrabeTiaValidationMessage("Close more than 0 and at most the position's size.")]
    PositionCloseQuantityInvalid = OVC_031,
    /// <summary>
    /// OrderCannotBeModified equals OVC_015 (value 14), the chart-drag text, not OVC_018.
    /// </summary>
    [DrabeTiaValidationMessage("Only a limit order's price moves on the chart; edit the order in the Orders widget.")]
    OrderCannotBeModified = OVC_015,
    [DrabeTiaValidationMessage("The order is no longer working.")]
    OrderNoLongerOpen = OVC_016,
    [DrabeTiaValidationMessage("The stop-loss and take-profit are unchanged: nothing to send.")]
    ProtectionUnchanged = OVC_039,
    [DrabeTiaValidationMessage("Pick an order to change.")]
    ModifyOrderIsRequired = OVC_013,
    /// <summary>
    /// InvalidOrderQuantity and Quantity_Must_Be_Greater_Than_Zero are both OVC_005, which is 4.
    /// </summary>
    [DrabeTiaValidationMessage("Quantity must be more than 0.")]
    InvalidOrderQuantity = OVC_005,
    [DrabeTiaValidationMessage("The new size must be more than the {0} already filled.")]
    OrderQuantityLessFilled = OVC_041,
    /// <summary>
    /// OrderQuantityLessMin, OrderQuantityGreaterMax and OrderQuantityNotMultipleVolumeStep each
    /// have a twin further down (MinVolume_Out_Of_ContractRange and so on) with the same value.
    /// </summary>
    [DrabeTiaValidationMessage("Quantity must be at least {0}.")]
    OrderQuantityLessMin = OVC_027,
    [DrabeTiaValidationMessage("Quantity must be at most {0}.")]
    OrderQuantityGreaterMax = OVC_028,
    [DrabeTiaValidationMessage("Quantity must be a multiple of {0}.")]
    OrderQuantityNotMultipleVolumeStep = OVC_029,
    [DrabeTiaValidationMessage("Enter a limit price above 0.")]
    InvalidLimitPrice = OVC_007,
    [DrabeTiaValidationMessage("Only a limit or stop-limit order has a limit price to change.")]
    UnableChangeLimitPrice = OVC_042,
    /// <summary>
    /// InvalidStopLimit equals OVC_019, the stop price text, and so does
    /// Stop_Price_Must_Be_Positive.
    /// </summary>
    [DrabeTiaValidationMessage("Enter a stop price above 0.")]
    InvalidStopLimit = OVC_019,
    [DrabeTiaValidationMessage("Only a stop or stop-limit order has a stop price to change.")]
    UnableChangeStopPrice = OVC_043,
    [DrabeTiaValidationMessage("Nothing to send: the size and prices are the order's.")]
    TryingModifyWholeOrder = OVC_017,
    [DrabeTiaValidationMessage("Pick a position.")]
    PositionObjectCannotBeNull = OVC_036,
    /// <summary>
    /// PositionCannotBeClosed and PositionNotOpen are both OVC_010, which is 9.
    /// </summary>
    [DrabeTiaValidationMessage("The position is flat: there is nothing to exit.")]
    PositionCannotBeClosed = OVC_010,
    [DrabeTiaValidationMessage("Enter a stop-loss above 0, or leave it empty.")]
    StopLossShouldBeGreaterThanZero = OVC_022,
    [DrabeTiaValidationMessage("Enter a take-profit above 0, or leave it empty.")]
    TakeProfitShouldBeGreaterThanZero = OVC_023,
    [DrabeTiaValidationMessage("A long position's stop-loss must be below its take-profit, a short's above it.")]
    StopLossOrTakeProfitCombinationIsInvalid = OVC_035,
    /// <summary>
    /// Title_Cannot_Be_Null and ContractNotResolved are both OVC_001, which is 0 and also
    /// default(OrderValidationCodes).
    /// </summary>
    [DrabeTiaValidationMessage("Pick a contract first (e.g. in the watchlist).")]
    Title_Cannot_Be_Null = OVC_001,
    /// <summary>
    /// Account_Cannot_Be_Empty and AccountCodeInvalid are both OVC_002, which is 1.
    /// </summary>
    [DrabeTiaValidationMessage("Pick an account.")]
    Account_Cannot_Be_Empty = OVC_002,
    [DrabeTiaValidationMessage("Enter a quantity or an amount.")]
    Missing_Both_Quantity_And_Cash_Amount = OVC_003,
    [DrabeTiaValidationMessage("Enter a quantity or an amount, not both.")]
    Exclusive_Quantity_And_Cash_Amount = OVC_004,
    [DrabeTiaValidationMessage("Quantity must be more than 0.")]
    Quantity_Must_Be_Greater_Than_Zero = OVC_005,
    [DrabeTiaValidationMessage("An amount can only be spent with a market order.")]
    Cash_Amount_Is_Supported_Only_For_Market_Order = OVC_006,
    /// <summary>
    /// The two bounds come from the arguments, as with OVC_009 itself.
    /// </summary>
    [DrabeTiaValidationMessage("Amount must be between {0} and {1}.")]
    Cash_Amount_Out_Of_Range = OVC_009,
    [DrabeTiaValidationMessage("Quantity must be at least {0}.")]
    MinVolume_Out_Of_ContractRange = OVC_027,
    [DrabeTiaValidationMessage("Quantity must be at most {0}.")]
    MaxVolume_Out_Of_ContractRange = OVC_028,
    [DrabeTiaValidationMessage("Quantity must be a multiple of {0}.")]
    VolumeStep_Out_Of_ContractRange = OVC_029,
    [DrabeTiaValidationMessage("Enter a limit price above 0.")]
    LimitPrice_Should_Be_Greater_Then_Zero = OVC_007,
    [DrabeTiaValidationMessage("Enter a stop price above 0.")]
    Stop_Price_Must_Be_Positive = OVC_019,
    [DrabeTiaValidationMessage("Enter a stop-loss above 0, or leave it empty.")]
    StopLoss_Should_Be_Greater_Then_Zero = OVC_022,
    [DrabeTiaValidationMessage("Enter a take-profit above 0, or leave it empty.")]
    TakeProfit_Should_Be_Greater_Then_Zero = OVC_023,
    [DrabeTiaValidationMessage("A trailing stop needs a stop-loss.")]
    Trailing_Stop_Loss_Requires_Stop_Loss = OVC_034,
    /// <summary>
    /// This alias is OVC_024, which is 23, the buy rule; the sell rule on the next alias is
    /// OVC_025, which is 24.
    /// </summary>
    [DrabeTiaValidationMessage("A buy's stop-loss must be below its price and its take-profit above it.")]
    StopLoss_Or_TakeProfit_Should_Be_Lower_Then_Entry_For_Buy_Order = OVC_024,
    [DrabeTiaValidationMessage("A sell's stop-loss must be above its price and its take-profit below it.")]
    StopLoss_Or_TakeProfit_Should_Be_Higher_Then_Entry_For_Sell_Order = OVC_025,
    [DrabeTiaValidationMessage("A good-till-date order needs an expiry (yyyy-MM-dd HH:mm).")]
    ExpiresAt_Is_Required_When_GTD = OVC_038,
    [DrabeTiaValidationMessage("Pick a position to close.")]
    PositionRequired = OVC_030,
    [DrabeTiaValidationMessage("The position is flat: there is nothing to exit.")]
    PositionNotOpen = OVC_010,
    [DrabeTiaValidationMessage("Pick a contract first (e.g. in the watchlist).")]
    ContractNotResolved = OVC_001,
    [DrabeTiaValidationMessage("Pick an account.")]
    AccountCodeInvalid = OVC_002,
    [DrabeTiaValidationMessage("Close more than 0 and at most the position's size.")]
    CloseQuantityInvalid = OVC_031,
    /// <summary>
    /// An unvalued member added after OrderProtectionUnavailable would become OVC_021 + 1, the
    /// value of OVC_022, so new codes go above InvalidNumericValue.
    /// </summary>
    [DrabeTiaValidationMessage("The broker can't attach a stop-loss or take-profit to an order.")]
    OrderProtectionUnavailable = OVC_021,
}
