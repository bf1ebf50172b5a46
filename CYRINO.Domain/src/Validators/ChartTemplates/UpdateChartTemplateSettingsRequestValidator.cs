/*
 * Validates a settings update by first requiring an Id and then running the shared settings check,
 * adding at most one failure.
 */
using FluentValidation;
using DrabeTia.Validation.Contracts;
using DrabeTia.Validation.Domain;
using CYRINO.Contracts.Enums.ValidationCodes;
using CYRINO.Contracts.Helpers;
using CYRINO.Contracts.Requests.ChartTemplates;

namespace CYRINO.Domain.Validators.ChartTemplates;

public class UpdateChartTemplateSettingsRequestValidator : DrabeTiaValidatorBase<UpdateChartTemplateSettingsRequest>
{
    public UpdateChartTemplateSettingsRequestValidator()
    {
        RuleFor(x => x)
            .Custom((request, context) =>
            {
                if (string.IsNullOrWhiteSpace(request.Id))
                {
                    context.AddFailure(nameof(UpdateChartTemplateSettingsRequest.Id), ChartTemplateValidationCodes.ChartTemplateIdIsRequired.GetValidationMessage());
                    // A null, empty or whitespace Id ends the rule, so the settings are not
                    // checked.
                    return;
                }

                // The fixed label "Template" is passed where the save and import validators pass
                // the trimmed template name.
                var settingsError = ChartTemplateHelpers.GetSettingsError("Template", request.Settings);
                if (settingsError is not null)
                {
                    context.AddFailure(nameof(UpdateChartTemplateSettingsRequest.Settings), settingsError);
                }
            });
    }
}
