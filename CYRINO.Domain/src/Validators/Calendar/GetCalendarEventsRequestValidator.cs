/*
 * Requires both the range and the filter of a calendar-events request to be defined members of
 * their enums.
 */
using FluentValidation;
using DrabeTia.Validation.Contracts;
using DrabeTia.Validation.Domain;
using CYRINO.Contracts.Enums;
using CYRINO.Contracts.Requests.Calendar;

namespace CYRINO.Domain.Validators.Calendar;

public class GetCalendarEventsRequestValidator : DrabeTiaValidatorBase<GetCalendarEventsRequest>
{
    public GetCalendarEventsRequestValidator()
    {
        // IsInEnum rejects any numeric value the enum does not declare, such as one cast from an
        // arbitrary integer.
        RuleFor(x => x.Range)
            .IsInEnum()
            .WithMessage(ValidationCodes.CalendarValidationCodes.RangeNotSpecified.GetValidationMessage());

        RuleFor(x => x.Filter)
            .IsInEnum()
            .WithMessage(ValidationCodes.CalendarValidationCodes.FilterNotSpecified.GetValidationMessage());
    }
}
