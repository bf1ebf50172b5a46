/*
 * Checks a partial update of a drawing. The id must be set, and style and Fibonacci levels go
 * through the same shared rules as on create when they are sent.
 */
using FluentValidation;
using DrabeTia.Validation.Contracts;
using DrabeTia.Validation.Domain;
using CYRINO.Contracts.Enums;
using CYRINO.Contracts.Requests.ChartDrawings;

namespace CYRINO.Domain.Validators.ChartDrawings;

/// <summary>
/// Stateless-валидатор Update-запроса (partial-update). Kind не трогается; правила
/// можно использовать совместно через <see cref="ChartDrawingRuleExtensions"/>.
/// </summary>
public class UpdateChartDrawingPropertiesRequestValidator : DrabeTiaValidatorBase<UpdateChartDrawingPropertiesRequest>
{
    public UpdateChartDrawingPropertiesRequestValidator()
    {
        // NotEmpty fails on a default or empty id.
        RuleFor(x => x.Id)
            .NotEmpty()
            .WithMessage(ValidationCodes.ChartDrawingValidationCodes.InvalidDrawingId.GetValidationMessage());

        this.AddStyleRules(x => x.Style);
        this.AddFibLevelRules(x => x.FibLevels);
    }
}
