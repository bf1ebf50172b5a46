/*
 * Checks an economic-history request for a name and a lookback window of one to 1095 days.
 */
using FluentValidation;
using DrabeTia.Validation.Contracts;
using DrabeTia.Validation.Domain;
using CYRINO.Contracts.Enums;
using CYRINO.Contracts.Requests.Calendar;

namespace CYRINO.Domain.Validators.Calendar;

public class GetEconomicHistoryRequestValidator : DrabeTiaValidatorBase<GetEconomicHistoryRequest>
{
    public GetEconomicHistoryRequestValidator()
    {
        // NotEmpty fails null and empty values, and for strings also whitespace-only ones.
        RuleFor(x => x.Name)
            .NotEmpty()
            .WithMessage(ValidationCodes.CalendarValidationCodes.EconomicHistoryNameNotSpecified.GetValidationMessage());

        // Both bounds are inclusive: 0 fails, 1 and 1095 pass, and 1096 fails.
        RuleFor(x => x.LookbackDays)
            .InclusiveBetween(1, 1095)
            .WithMessage(ValidationCodes.CalendarValidationCodes.EconomicHistoryLookbackDaysOutOfRange.GetValidationMessage(1.ToString(), 1095.ToString()));
    }
}
