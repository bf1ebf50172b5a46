/*
 * Checks a create request using only its own data: instrument, kind, points and text, then the
 * shared style and Fibonacci rules. Rules that depend on several fields target the whole request.
 */
using System.Linq;
using FluentValidation;
using DrabeTia.Validation.Contracts;
using DrabeTia.Validation.Domain;
using CYRINO.Contracts.Enums;
using CYRINO.Contracts.Helpers;
using CYRINO.Contracts.Requests.ChartDrawings;

namespace CYRINO.Domain.Validators.ChartDrawings;

/// <summary>
/// Stateless-валидатор Create-запроса. Никаких обращений к стору/инструментам.
/// </summary>
public class CreateChartDrawingRequestValidator : DrabeTiaValidatorBase<CreateChartDrawingRequest>
{
    public CreateChartDrawingRequestValidator()
    {
        // The whole request is passed because the helper derives the instrument id from it, and an
        // empty id fails.
        RuleFor(x => x)
            .Must(x => ChartDrawingHelpers.GetInstrumentId(x).Length > 0)
            .WithMessage(ValidationCodes.ChartDrawingValidationCodes.InvalidInstrument.GetValidationMessage());

        RuleFor(x => x.Kind)
            .IsInEnum()
            .WithMessage(ValidationCodes.ChartDrawingValidationCodes.InvalidKind.GetValidationMessage());

        // The allowed point count depends on Kind, and a null Points list counts as zero points.
        RuleFor(x => x)
            .Must(x => ChartDrawingHelpers.HasValidPointCount(x.Kind, x.Points?.Count ?? 0))
            .WithMessage(ValidationCodes.ChartDrawingValidationCodes.InvalidPointCount.GetValidationMessage());

        // Each point must exist and have a finite price, so NaN or infinity fails.
        RuleFor(x => x.Points)
            .Must(x => x == null || x.All(p => p != null && double.IsFinite(p.Price)))
            .WithMessage(ValidationCodes.ChartDrawingValidationCodes.InvalidPricePoint.GetValidationMessage());

        // Text: для CustomIcon обязателен и не пустой, для остальных — опционально;
        // в любом случае в пределах лимита. Когда Kind=CustomIcon и Text пуст → ошибка.
        RuleFor(x => x.Text)
            .Must(x => !string.IsNullOrWhiteSpace(x))
            .When(x => x.Kind == ChartDrawingKind.CustomIcon)
            .WithMessage(ValidationCodes.ChartDrawingValidationCodes.InvalidText.GetValidationMessage());

        // Length is measured after trimming, so surrounding spaces do not count toward 500. This
        // rule applies to every kind.
        RuleFor(x => x.Text)
            .Must(x => x == null || x.Trim().Length <= 500)
            .WithMessage(ValidationCodes.ChartDrawingValidationCodes.InvalidTextLength.GetValidationMessage(500));

        this.AddStyleRules(x => x.Style);
        this.AddFibLevelRules(x => x.FibLevels);
    }
}
