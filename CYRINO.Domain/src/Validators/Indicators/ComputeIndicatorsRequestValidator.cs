/*
 * Checks an indicator-computation request: the bars must be present and the indicator list is
 * capped.
 */
using FluentValidation;
using DrabeTia.Validation.Contracts;
using DrabeTia.Validation.Domain;
using CYRINO.Contracts.Enums;
using CYRINO.Contracts.Requests.Indicators;

namespace CYRINO.Domain.Validators.Indicators;

public class ComputeIndicatorsRequestValidator : DrabeTiaValidatorBase<ComputeIndicatorsRequest>
{
    public ComputeIndicatorsRequestValidator()
    {
        RuleFor(x => x.Bars)
            .NotNull()
            .WithMessage(ValidationCodes.IndicatorValidationCodes.BarsRequired.GetValidationMessage());

        // Sixteen entries pass and seventeen fail; the limit is also passed to the message so the
        // text and the check agree.
        RuleFor(x => x.Indicators)
            .Must(x => x.Count <= 16)
            .WithMessage(ValidationCodes.IndicatorValidationCodes.InstancesLimitExceeded.GetValidationMessage(16));
    }
}
