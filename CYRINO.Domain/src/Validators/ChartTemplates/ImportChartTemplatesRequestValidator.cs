/*
 * Checks a chart template import request in one custom rule and reports at most one failure, under
 * Templates. The checks run in a fixed order (format, non-empty list, a cap of 200, then each
 * template's name and settings), and the first one that fails supplies the message.
 */
using FluentValidation;
using DrabeTia.Validation.Contracts;
using DrabeTia.Validation.Domain;
using CYRINO.Contracts.Enums.ValidationCodes;
using CYRINO.Contracts.Helpers;
using CYRINO.Contracts.Requests.ChartTemplates;

namespace CYRINO.Domain.Validators.ChartTemplates;

public class ImportChartTemplatesRequestValidator : DrabeTiaValidatorBase<ImportChartTemplatesRequest>
{
    public ImportChartTemplatesRequestValidator()
    {
        RuleFor(x => x)
            .Custom((request, context) =>
            {
                // Each branch runs only when the earlier ones pass, so 201 templates in the right
                // format give the cap message. Select is lazy, so checking stops at the first
                // template with an error.
                var firstError = request.Format != "SeltaRa.ChartTemplates"
                    ? ChartTemplateValidationCodes.ChartTemplateFormatIsInvalid.GetValidationMessage()
                    : request.Templates.Count == 0
                        ? ChartTemplateValidationCodes.ChartTemplatesAreRequired.GetValidationMessage()
                        : request.Templates.Count > 200
                            ? ChartTemplateValidationCodes.ImportCannotExceedNTemplates.GetValidationMessage(200)
                            : request.Templates
                                .Select(x => ChartTemplateHelpers.GetNameError(x.Name) ?? ChartTemplateHelpers.GetSettingsError(x.Name.Trim(), x.Settings))
                                .FirstOrDefault(x => x is not null);

                if (firstError is not null)
                {
                    context.AddFailure(nameof(ImportChartTemplatesRequest.Templates), firstError);
                }
            });
    }
}
