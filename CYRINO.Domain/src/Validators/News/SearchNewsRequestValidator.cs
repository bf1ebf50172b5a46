/*
 * Requires a search query of at least two meaningful characters and a result limit from 1 to 300.
 */
using FluentValidation;
using DrabeTia.Validation.Contracts;
using DrabeTia.Validation.Domain;
using CYRINO.Contracts.Enums;
using CYRINO.Contracts.Requests.News;

namespace CYRINO.Domain.Validators.News;

public class SearchNewsRequestValidator : DrabeTiaValidatorBase<SearchNewsRequest>
{
    public SearchNewsRequestValidator()
    {
        // A null query counts as empty and whitespace is trimmed first, so " a " fails with length
        // 1.
        RuleFor(x => x.Query)
            .Must(x => (x ?? string.Empty).Trim().Length >= 2)
            .WithMessage(ValidationCodes.NewsValidationCodes.QueryTooShort.GetValidationMessage(2));

        RuleFor(x => x.Limit)
            .InclusiveBetween(1, 300)
            .WithMessage(ValidationCodes.NewsValidationCodes.LimitOutOfRange.GetValidationMessage(300));
    }
}
