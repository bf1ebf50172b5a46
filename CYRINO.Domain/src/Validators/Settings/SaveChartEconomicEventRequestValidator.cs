/*
 * Requires a chart economic event to have a non-empty Name and Country, each at most 200
 * characters. Both fields share one message code for a missing value and another for excess
 * length, so a request failing on both fields gets two identical messages.
 */
using CYRINO.Contracts.Requests.Settings;
using DrabeTia.Validation.Domain;
using FluentValidation;
using DrabeTia.Validation.Contracts;
using CYRINO.Contracts.Enums;

namespace CYRINO.Domain.Validators.Settings;

public class SaveChartEconomicEventRequestValidator : DrabeTiaValidatorBase<SaveChartEconomicEventRequest>
{
    public SaveChartEconomicEventRequestValidator()
    {
        RuleFor(x => x.Name)
            .NotEmpty()
            .WithMessage(ValidationCodes.SettingsValidationCodes.ChartEventMissingNameOrCountry.GetValidationMessage());

        RuleFor(x => x.Country)
            .NotEmpty()
            .WithMessage(ValidationCodes.SettingsValidationCodes.ChartEventMissingNameOrCountry.GetValidationMessage());

        // An empty value passes this length check and fails only the NotEmpty rule above.
        RuleFor(x => x.Name)
            .MaximumLength(200)
            .WithMessage(ValidationCodes.SettingsValidationCodes.ChartEventNameOrCountryTooLong.GetValidationMessage(200));

        RuleFor(x => x.Country)
            .MaximumLength(200)
            .WithMessage(ValidationCodes.SettingsValidationCodes.ChartEventNameOrCountryTooLong.GetValidationMessage(200));
    }
}
