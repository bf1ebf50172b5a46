/*
 * Checks a headline request: providers present, a limit from 1 to 300, and any supplied contract
 * identifying something.
 */
using FluentValidation;
using DrabeTia.Validation.Contracts;
using DrabeTia.Validation.Domain;
using CYRINO.Contracts.Dtos.Contracts;
using CYRINO.Contracts.Enums;
using CYRINO.Contracts.Requests.News;

namespace CYRINO.Domain.Validators.News;

public class GetNewsHeadlinesRequestValidator : DrabeTiaValidatorBase<GetNewsHeadlinesRequest>
{
    public GetNewsHeadlinesRequestValidator()
    {
        RuleFor(x => x.Providers)
            .NotEmpty()
            .WithMessage(ValidationCodes.NewsValidationCodes.ProvidersRequired.GetValidationMessage());

        RuleFor(x => x.Limit)
            .InclusiveBetween(1, 300)
            .WithMessage(ValidationCodes.NewsValidationCodes.LimitOutOfRange.GetValidationMessage(300));

        // The When guard skips this check for a null contract; otherwise a ConId above 0 or a
        // non-blank Symbol is enough, so ConId 0 with Symbol "  " fails.
        RuleFor(x => x.Contract)
            .Must(x => x.ConId > 0 || !string.IsNullOrWhiteSpace(x.Symbol))
            .When(x => x.Contract is not null)
            .WithMessage(ValidationCodes.NewsValidationCodes.ContractEmpty.GetValidationMessage());
    }
}
