/*
 * Checks a PlaceOrderRequest before it is placed, using FluentValidation rules built once in the
 * constructor. Each rule targets one property or the whole request and carries its own coded
 * message. Conditional rules are gated with When, so optional values are checked only when
 * present. Sizing, price and protection rules are independent, and FluentValidation runs every
 * rule, so one request can return several messages.
 */
using FluentValidation;
using DrabeTia.Validation.Contracts;
using DrabeTia.Validation.Domain;
using CYRINO.Contracts.Enums;
using CYRINO.Contracts.Helpers;
using CYRINO.Contracts.Requests.Orders;

namespace CYRINO.Domain.Validators.Orders;

public class PlaceOrderRequestValidator: DrabeTiaValidatorBase<PlaceOrderRequest>
{
    public PlaceOrderRequestValidator()
    {
        RuleFor(x => x.Contract)
            .Must(x => x is not null && ContractHelpers.IsResolved(x))
            .WithMessage<PlaceOrderRequest, CYRINO.Contracts.Dtos.Contracts.ContractDto>(ValidationCodes.OrderValidationCodes.Title_Cannot_Be_Null.GetValidationMessage());
        
        RuleFor(x => x.Account)
            .Must(x => !string.IsNullOrWhiteSpace(x))
            .WithMessage(ValidationCodes.OrderValidationCodes.Account_Cannot_Be_Empty.GetValidationMessage());
        
        
        // These two chained checks on the whole request mean exactly one of Quantity or CashAmount
        // must be set. With neither set, only the first fails. With both set, only the second
        // fails.
        RuleFor(x => x)
            .Must(x => x.Quantity.HasValue || x.CashAmount.HasValue)
            .WithMessage(ValidationCodes.OrderValidationCodes.Missing_Both_Quantity_And_Cash_Amount.GetValidationMessage())
            .Must(x => !x.Quantity.HasValue || !x.CashAmount.HasValue)
            .WithMessage(ValidationCodes.OrderValidationCodes.Exclusive_Quantity_And_Cash_Amount.GetValidationMessage());

        RuleFor(x => x.Quantity)
            .GreaterThan(0)
            .When(x => x.Quantity.HasValue)
            .WithMessage(ValidationCodes.OrderValidationCodes.Quantity_Must_Be_Greater_Than_Zero.GetValidationMessage());
        
        // Must(_ => false) fails whenever the When condition holds. It is a way to emit this
        // message only when a cash amount comes with a non-market order type.
        RuleFor(x => x.CashAmount)
            .Must(_ => false)
            .When(x => x.CashAmount.HasValue && x.OrderType != OrderType.Market)
            .WithMessage(ValidationCodes.OrderValidationCodes.Cash_Amount_Is_Supported_Only_For_Market_Order.GetValidationMessage());
        
        // The bounds are inclusive: 10,000 passes, 0 fails. This can report alongside the
        // market-only message above.
        RuleFor(x => x.CashAmount)
            .InclusiveBetween(1, 10_000)
            .When(x => x.CashAmount.HasValue)
            .WithMessage(ValidationCodes.OrderValidationCodes.Cash_Amount_Out_Of_Range
                .GetValidationMessage(OrderHelpers.FormatMoney(1), OrderHelpers.FormatMoney(10_000)));
        
        // A lifted comparison on a null Quantity or MinVolume is false, so the rule is skipped
        // when either is missing or not positive. That makes the MinVolume!.Value in the message
        // safe. Example: MinVolume 10 and Quantity 5 fail.
        RuleFor(x => x.Quantity)
            .Must((request, quantity) => quantity >= request.MinVolume)
            .When(x => x.Quantity > 0 && x.MinVolume > 0)
            .WithMessage(request => ValidationCodes.OrderValidationCodes.MinVolume_Out_Of_ContractRange
                .GetValidationMessage(request.MinVolume!.Value.FormatInput()));
        
        RuleFor(x => x.Quantity)
            .Must((request, quantity) => quantity <= request.MaxVolume)
            .When(x => x.Quantity > 0 && x.MaxVolume > 0)
            .WithMessage(request => ValidationCodes.OrderValidationCodes.MaxVolume_Out_Of_ContractRange
                .GetValidationMessage(request.MaxVolume!.Value.FormatInput()));
        
        // The Quantity > 0 guard proves Quantity is non-null, which backs the quantity!.Value in
        // the check.
        RuleFor(x => x.Quantity)
            .Must((request, quantity) => quantity!.Value.IsOnStep(request.VolumeStep))
            .When(x => x.Quantity > 0 && x.VolumeStep > 0)
            .WithMessage(request => ValidationCodes.OrderValidationCodes.VolumeStep_Out_Of_ContractRange
                .GetValidationMessage(request.VolumeStep!.Value.FormatInput()));
        
        
        // A null LimitPrice makes x > 0 false, so order types that have a limit price fail when it
        // is missing, not just when it is zero or negative.
        RuleFor(x => x.LimitPrice)
            .Must(x => x > 0)
            .When(x => x.OrderType.HasLimitPrice())
            .WithMessage(ValidationCodes.OrderValidationCodes.LimitPrice_Should_Be_Greater_Then_Zero.GetValidationMessage());

        // As with the limit price, a missing StopPrice fails for stop order types.
        RuleFor(x => x.StopPrice)
            .Must(x => x > 0)
            .When(x => x.OrderType.IsStopType())
            .WithMessage(ValidationCodes.OrderValidationCodes.Stop_Price_Must_Be_Positive.GetValidationMessage());
        
        RuleFor(x => x.StopLoss)
            .GreaterThan(0)
            .When(x => x.StopLoss is not null)
            .WithMessage(ValidationCodes.OrderValidationCodes.StopLoss_Should_Be_Greater_Then_Zero.GetValidationMessage());
        
        RuleFor(x => x.TakeProfit)
            .GreaterThan(0)
            .When(x => x.TakeProfit is not null)
            .WithMessage(ValidationCodes.OrderValidationCodes.TakeProfit_Should_Be_Greater_Then_Zero.GetValidationMessage());   
        
        // The rule fails whenever the trailing flag is set but no stop loss is given.
        RuleFor(x => x.TrailingStopLoss)
            .Must(_ => false)
            .When(x => x.TrailingStopLoss && x.StopLoss is null)
            .WithMessage(ValidationCodes.OrderValidationCodes.Trailing_Stop_Loss_Requires_Stop_Loss.GetValidationMessage());
        
        // The message depends on Action: Buy gets the lower-than-entry code, and every other
        // action gets the higher-than-entry code.
        RuleFor(x => x)
            .Must(x => x.Action.IsProtectionOnRightSide(x.GetEntryPrice()!.Value, x.StopLoss, x.TakeProfit))
            .When(x =>
            {
                var entryPrice = x.GetEntryPrice();
                // && binds tighter than ||. The rule therefore runs only when there is a positive
                // entry price and at least one positive stop loss or take profit. This guard is
                // what makes GetEntryPrice()!.Value in the rule safe.
                return entryPrice is not null &&
                       entryPrice > 0 &&
                       (x.StopLoss is not null && x.StopLoss > 0 || x.TakeProfit is not null && x.TakeProfit > 0);
            })
            .WithMessage(x => (x.Action == OrderAction.Buy
                ? ValidationCodes.OrderValidationCodes.StopLoss_Or_TakeProfit_Should_Be_Lower_Then_Entry_For_Buy_Order
                : ValidationCodes.OrderValidationCodes.StopLoss_Or_TakeProfit_Should_Be_Higher_Then_Entry_For_Sell_Order).GetValidationMessage());
        
        // ExpiresAt is required only for Gtd. For any other time in force it is not checked.
        RuleFor(x => x.ExpiresAt)
            .NotNull()
            .When(x => x.TimeInForce == TimeInForce.Gtd)
            .WithMessage(ValidationCodes.OrderValidationCodes.ExpiresAt_Is_Required_When_GTD.GetValidationMessage()); 
    }
}
