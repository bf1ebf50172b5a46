/*
 * Validates a save request by running the shared name check and then the settings check, reporting
 * each failure under its own property.
 */
using FluentValidation;
using DrabeTia.Validation.Domain;
using CYRINO.Contracts.Helpers;
using CYRINO.Contracts.Requests.ChartTemplates;

namespace CYRINO.Domain.Validators.ChartTemplates;

public class SaveChartTemplateRequestValidator : DrabeTiaValidatorBase<SaveChartTemplateRequest>
{
    public SaveChartTemplateRequestValidator()
    {
        RuleFor(x => x)
            .Custom((request, context) =>
            {
                var nameError = ChartTemplateHelpers.GetNameError(request.Name);
                if (nameError is not null)
                {
                    context.AddFailure(nameof(SaveChartTemplateRequest.Name), nameError);
                    // Returning here keeps Trim from running on a name that failed, and it means
                    // at most one failure is reported.
                    return;
                }

                // Settings are checked against the trimmed name.
                var settingsError = ChartTemplateHelpers.GetSettingsError(request.Name.Trim(), request.Settings);
                if (settingsError is not null)
                {
                    context.AddFailure(nameof(SaveChartTemplateRequest.Settings), settingsError);
                }
            });
    }
}
