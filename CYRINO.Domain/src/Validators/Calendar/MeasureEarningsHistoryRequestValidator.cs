/*
 * Checks a measure-earnings-history request for a symbol and at most 40 reports.
 */
using FluentValidation;
using DrabeTia.Validation.Contracts;
using DrabeTia.Validation.Domain;
using CYRINO.Contracts.Enums;
using CYRINO.Contracts.Requests.Calendar;

namespace CYRINO.Domain.Validators.Calendar;

public class MeasureEarningsHistoryRequestValidator : DrabeTiaValidatorBase<MeasureEarningsHistoryRequest>
{
    public MeasureEarningsHistoryRequestValidator()
    {
        // Reuses the earnings-history symbol message code; whitespace-only symbols fail.
        RuleFor(x => x.Symbol)
            .Must(x => !string.IsNullOrWhiteSpace(x))
            .WithMessage(ValidationCodes.CalendarValidationCodes.EarningsHistorySymbolNotSpecified.GetValidationMessage());

        // An empty report list passes; 40 reports pass and 41 fail.
        RuleFor(x => x.Reports.Count)
            .LessThanOrEqualTo(40)
            .WithMessage(ValidationCodes.CalendarValidationCodes.EarningsReportsMustLessThan.GetValidationMessage(40.ToString()));
    }
}
