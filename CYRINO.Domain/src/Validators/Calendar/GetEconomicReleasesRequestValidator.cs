/*
 * Checks that an economic-releases request has an ordered From-To window spanning fewer than 366
 * days.
 */
using FluentValidation;
using DrabeTia.Validation.Contracts;
using DrabeTia.Validation.Domain;
using CYRINO.Contracts.Enums;
using CYRINO.Contracts.Requests.Calendar;

namespace CYRINO.Domain.Validators.Calendar;

public class GetEconomicReleasesRequestValidator : DrabeTiaValidatorBase<GetEconomicReleasesRequest>
{
    public GetEconomicReleasesRequestValidator()
    {
        // Equal ends pass as a one-day window.
        RuleFor(x => x)
            .Must(x => x.From <= x.To)
            .WithMessage(ValidationCodes.CalendarValidationCodes.EconomicReleaseWindowOrderInvalid.GetValidationMessage());

        // A day-number difference of 365 passes and 366 fails. A reversed window gives a negative
        // difference and passes here, so only the order rule reports it.
        RuleFor(x => x)
            .Must(x => x.To.DayNumber - x.From.DayNumber < 366)
            .WithMessage(ValidationCodes.CalendarValidationCodes.EconomicReleaseWindowTooWide.GetValidationMessage(366.ToString()));
    }
}
