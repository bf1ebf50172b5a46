/*
 * Accepts an order-book subscription only for a resolved contract and a row count between 1 and
 * 50.
 */
using FluentValidation;
using DrabeTia.Validation.Contracts;
using DrabeTia.Validation.Domain;
using CYRINO.Contracts.Enums;
using CYRINO.Contracts.Helpers;
using CYRINO.Contracts.Requests.MarketDepth;

namespace CYRINO.Domain.Validators.MarketDepth;

public class SubscribeOrderBookRequestValidator : DrabeTiaValidatorBase<SubscribeOrderBookRequest>
{
    public SubscribeOrderBookRequestValidator()
    {
        RuleFor(x => x.Contract)
            .Must(ContractHelpers.IsResolved)
            .WithMessage(ValidationCodes.ContractValidationCodes.ConIdRequired.GetValidationMessage());

        // Both ends are inclusive: 1 and 50 pass, 0 and 51 fail; the message receives 50 as the
        // upper bound.
        RuleFor(x => x.Rows)
            .InclusiveBetween(1, 50)
            .WithMessage(ValidationCodes.MarketDepthValidationCodes.RowsOutOfRange.GetValidationMessage(50));
    }
}
