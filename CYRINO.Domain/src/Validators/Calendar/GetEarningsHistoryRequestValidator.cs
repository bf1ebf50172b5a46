/*
 * Requires an earnings-history request to name a symbol.
 */
using FluentValidation;
using DrabeTia.Validation.Contracts;
using DrabeTia.Validation.Domain;
using CYRINO.Contracts.Enums;
using CYRINO.Contracts.Requests.Calendar;

namespace CYRINO.Domain.Validators.Calendar;

public class GetEarningsHistoryRequestValidator : DrabeTiaValidatorBase<GetEarningsHistoryRequest>
{
    public GetEarningsHistoryRequestValidator()
    {
        // Null, empty and whitespace-only symbols all fail, and the text is not checked any
        // further.
        RuleFor(x => x.Symbol)
            .Must(x => !string.IsNullOrWhiteSpace(x))
            .WithMessage(ValidationCodes.CalendarValidationCodes.EarningsHistorySymbolNotSpecified.GetValidationMessage());
    }
}
