/*
 * Checks a request to close a position. The position must exist and be open, with a resolved
 * contract and a non-blank account. An optional close quantity must fit within the open size.
 * Every rule after the first runs only when the position is non-null, and after the quantity check
 * only when it is also open, so a missing or flat position does not also report contract, account
 * or quantity failures.
 */
using System;
using FluentValidation;
using DrabeTia.Validation.Domain;
using DrabeTia.Validation.Contracts;
using CYRINO.Contracts.Enums;
using CYRINO.Contracts.Helpers;
using CYRINO.Contracts.Requests.Orders;

namespace CYRINO.Domain.Validators.Orders
{
    public class ClosePositionRequestValidator : DrabeTiaValidatorBase<ClosePositionRequest>
    {
        public ClosePositionRequestValidator()
        {
            RuleFor(x => x.Position)
                .NotNull()
                .WithMessage(ValidationCodes.OrderValidationCodes.PositionRequired.GetValidationMessage());

            // The When guard keeps this rule from dereferencing a null Position, which the NotNull
            // rule above already reports.
            RuleFor(x => x.Position.Quantity)
                .NotEqual(0)
                .When(x => x.Position != null)
                .WithMessage(ValidationCodes.OrderValidationCodes.PositionNotOpen.GetValidationMessage());

            RuleFor(x => x.Position.Contract)
                .Must(ContractHelpers.IsResolved)
                .When(x => x.Position is { Quantity: not 0 })
                .WithMessage(ValidationCodes.OrderValidationCodes.ContractNotResolved.GetValidationMessage());

            RuleFor(x => x.Position.Account)
                .Must(x => !string.IsNullOrWhiteSpace(x))
                .When(x => x.Position is { Quantity: not 0 })
                .WithMessage(ValidationCodes.OrderValidationCodes.AccountCodeInvalid.GetValidationMessage());

            // A null Quantity skips this check. Math.Abs covers short positions: a position of -5
            // accepts 1 to 5, and rejects 0 or 6.
            RuleFor(x => x.Quantity)
                .Must((request, quantity) => quantity > 0 && quantity <= Math.Abs(request.Position.Quantity))
                .When(x => x.Quantity.HasValue && x.Position is { Quantity: not 0 })
                .WithMessage(ValidationCodes.OrderValidationCodes.CloseQuantityInvalid.GetValidationMessage());
        }
    }
}
