/*
 * Checks a chart-drawing update for an id, a usable point list and optional text of bounded
 * length.
 */
using FluentValidation;
using DrabeTia.Validation.Contracts;
using DrabeTia.Validation.Domain;
using CYRINO.Contracts.Enums;
using CYRINO.Contracts.Requests.ChartDrawings;

namespace CYRINO.Domain.Validators.ChartDrawings;

public class UpdateChartDrawingRequestValidator : DrabeTiaValidatorBase<UpdateChartDrawingRequest>
{
    public UpdateChartDrawingRequestValidator()
    {
        // NotEmpty rejects null and the id type's default value.
        RuleFor(x => x.Id)
            .NotEmpty()
            .WithMessage(ValidationCodes.ChartDrawingValidationCodes.ChartDrawingIdNotSpecified.GetValidationMessage());

        // A null list fails the pattern. Otherwise the list needs 1 to 2000 points, each non-null
        // with a finite price, so NaN or infinity fails.
        RuleFor(x => x.Points)
            .Must(x => x is { Count: > 0 and <= 2000 } && x.All(p => p is not null && double.IsFinite(p.Price)))
            .WithMessage(ValidationCodes.ChartDrawingValidationCodes.ChartDrawingPointsInvalid.GetValidationMessage());

        // Null text passes. Otherwise only the trimmed length counts, so 500 characters with
        // surrounding spaces still pass.
        RuleFor(x => x.Text)
            .Must(x => x is null || x.Trim().Length <= 500)
            .WithMessage(ValidationCodes.ChartDrawingValidationCodes.ChartDrawingTextTooLong.GetValidationMessage(500));
    }
}
