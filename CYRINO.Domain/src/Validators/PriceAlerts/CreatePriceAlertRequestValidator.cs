/*
 * Checks a request to create a price alert: the contract must be present and resolved, the alert
 * price and the current price must be finite and above zero, and an optional note may hold at most
 * 200 characters after trimming.
 */
using FluentValidation;
using DrabeTia.Validation.Domain;
using CYRINO.Contracts.Enums;
using CYRINO.Contracts.Helpers;
using CYRINO.Contracts.Requests.PriceAlerts;
using DrabeTia.Validation.Contracts;

namespace CYRINO.Domain.Validators.PriceAlerts;

public class CreatePriceAlertRequestValidator : DrabeTiaValidatorBase<CreatePriceAlertRequest>
{
    public CreatePriceAlertRequestValidator()
    {
        RuleFor(x => x.Contract)
            .Must(x => x is not null && ContractHelpers.IsResolved(x))
            .WithMessage(ValidationCodes.PriceAlertValidationCodes.ResolvedContractRequired.GetValidationMessage());

        // double.IsFinite rejects NaN and both infinities, and the strict comparison also rejects
        // zero.
        RuleFor(x => x.Price)
            .Must(x => double.IsFinite(x) && x > 0)
            .WithMessage(ValidationCodes.PriceAlertValidationCodes.PriceInvalid.GetValidationMessage());

        // CurrentPrice can be null, and the property pattern fails on null, so a missing current
        // price is rejected.
        RuleFor(x => x.CurrentPrice)
            .Must(x => x is { } value && double.IsFinite(value) && value > 0)
            .WithMessage(ValidationCodes.PriceAlertValidationCodes.CurrentPriceInvalid.GetValidationMessage());

        // Only leading and trailing whitespace is trimmed before counting, so 195 characters plus
        // ten trailing spaces pass. A null note passes.
        RuleFor(x => x.Note)
            .Must(x => x is null || x.Trim().Length <= 200)
            .WithMessage(ValidationCodes.PriceAlertValidationCodes.NoteTooLong
                .GetValidationMessage(200));
    }
}
