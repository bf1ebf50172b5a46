/*
 * Validates a request that sets stop-loss and take-profit levels on a position: the position must
 * exist with nonzero quantity, any level given must be positive, and when both are positive their
 * order must match the position's direction.
 */
using FluentValidation;
using static DrabeTia.Validation.Contracts.Extensions;
using DrabeTia.Validation.Domain;
using CYRINO.Contracts.Requests.Orders;
using OrderValidationCodes = CYRINO.Contracts.Enums.ValidationCodes.OrderValidationCodes;

namespace CYRINO.Domain.Validators.Orders;

public class ModifyPositionProtectionRequestValidator : DrabeTiaValidatorBase<ModifyPositionProtectionRequest>
{
    public ModifyPositionProtectionRequestValidator()
    {
        _ = RuleFor(x => x.Position).NotNull().WithMessage(OrderValidationCodes.PositionObjectCannotBeNull.GetValidationMessage());
        // The null guard keeps this rule from reading Quantity on a missing position, which the
        // rule above already reports.
        _ = RuleFor(x => x.Position.Quantity).NotEqual(decimal.Zero).When(x => x.Position is not null).WithMessage(OrderValidationCodes.PositionCannotBeClosed.GetValidationMessage());

        _ = RuleFor(x => x.StopLoss).GreaterThan(decimal.Zero).When(x => x.StopLoss.HasValue).WithMessage(OrderValidationCodes.StopLossShouldBeGreaterThanZero.GetValidationMessage());
        _ = RuleFor(x => x.TakeProfit).GreaterThan(decimal.Zero).When(x => x.TakeProfit.HasValue).WithMessage(OrderValidationCodes.TakeProfitShouldBeGreaterThanZero.GetValidationMessage());

        // Positive quantity requires stop-loss below take-profit, so quantity 5 with 90 and 110
        // passes; negative quantity requires the reverse. The When clause runs this only when both
        // levels have values above zero.
        _ = RuleFor(x => x).Must(x => x.Position.Quantity > decimal.Zero
                                    ? (x.StopLoss < x.TakeProfit && x.StopLoss.HasValue && x.TakeProfit.HasValue)
                                    : (x.StopLoss > x.TakeProfit && x.StopLoss.HasValue && x.TakeProfit.HasValue))
           .When(x => x.Position is not null
                   && x.Position.Quantity != 0
                   && x.StopLoss > 0
                   && x.TakeProfit > 0)
           .WithMessage(OrderValidationCodes.StopLossOrTakeProfitCombinationIsInvalid.GetValidationMessage());
    }
}
