/*
 * Checks a news subscription: at least one provider, and any supplied contract must carry a
 * positive ConId or a non-blank Symbol.
 */
using FluentValidation;
using DrabeTia.Validation.Contracts;
using DrabeTia.Validation.Domain;
using CYRINO.Contracts.Dtos.Contracts;
using CYRINO.Contracts.Enums;
using CYRINO.Contracts.Requests.News;

namespace CYRINO.Domain.Validators.News;

public class SubscribeNewsRequestValidator : DrabeTiaValidatorBase<SubscribeNewsRequest>
{
    public SubscribeNewsRequestValidator()
    {
        RuleFor(x => x.Providers)
            .NotEmpty()
            .WithMessage(ValidationCodes.NewsValidationCodes.ProvidersRequired.GetValidationMessage());

        // A null contract bypasses this rule because When covers the Must before it; ConId 0 with
        // Symbol "ABC" still passes.
        RuleFor(x => x.Contract)
            .Must(x => x.ConId > 0 || !string.IsNullOrWhiteSpace(x.Symbol))
            .When(x => x.Contract is not null)
            .WithMessage(ValidationCodes.NewsValidationCodes.ContractEmpty.GetValidationMessage());
    }
}
