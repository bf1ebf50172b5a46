/*
 * Validates a rename request by running the shared chart template name check and recording any
 * message it returns as a failure on Name.
 */
using FluentValidation;
using DrabeTia.Validation.Domain;
using CYRINO.Contracts.Helpers;
using CYRINO.Contracts.Requests.ChartTemplates;

namespace CYRINO.Domain.Validators.ChartTemplates;

public class RenameChartTemplateRequestValidator : DrabeTiaValidatorBase<RenameChartTemplateRequest>
{
    public RenameChartTemplateRequestValidator()
    {
        RuleFor(x => x)
            .Custom((request, context) =>
            {
                var nameError = ChartTemplateHelpers.GetNameError(request.Name);
                // A null result means the name passed, and no other field is checked.
                if (nameError is not null)
                {
                    context.AddFailure(nameof(RenameChartTemplateRequest.Name), nameError);
                }
            });
    }
}
