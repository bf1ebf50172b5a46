/*
 * Checks an earnings-results request for a set date and a bounded symbol list.
 */
using FluentValidation;
using DrabeTia.Validation.Contracts;
using DrabeTia.Validation.Domain;
using CYRINO.Contracts.Enums;
using CYRINO.Contracts.Requests.Calendar;

namespace CYRINO.Domain.Validators.Calendar;

public class GetEarningsResultsRequestValidator : DrabeTiaValidatorBase<GetEarningsResultsRequest>
{
    public GetEarningsResultsRequestValidator()
    {
        // default(DateOnly) is the minimum date, so an unset date fails.
        RuleFor(x => x.Date)
            .NotEqual(default(DateOnly))
            .WithMessage(ValidationCodes.CalendarValidationCodes.EarningsResultsDateNotSpecified.GetValidationMessage());

        // An empty list passes; 2000 symbols pass and 2001 fail.
        RuleFor(x => x.Symbols.Count)
            .LessThanOrEqualTo(2000)
            .WithMessage(ValidationCodes.CalendarValidationCodes.EarningsResultsSymbolsTooMany.GetValidationMessage(2000.ToString()));
    }
}
