/*
 * Attaches shared style and Fibonacci level checks to any validator, reaching the value through
 * the given expression. Each check is its own RuleFor, so each failure carries its own message
 * code. Every rule passes on null, so an absent style or level list is never an error.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using FluentValidation;
using DrabeTia.Validation.Contracts;
using CYRINO.Contracts.Dtos.ChartDrawings;
using CYRINO.Contracts.Enums;
using CYRINO.Contracts.Helpers;

namespace CYRINO.Domain.Validators.ChartDrawings;

/// <summary>
/// Extension-методы для AbstractValidator, которые добавляют переиспользуемые
/// rule-наборы. Сами правила — в
/// <see cref="ChartDrawingHelpers"/>; здесь только их подключение к FluentValidation.
///
/// Каждый extension ожидает Expression на DTO/слой, через который достигает
/// <see cref="ChartDrawingStyleDto"/> или списка уровней Фибо. Это позволяет
/// применять один набор правил к разным запросам (Create и Update).
/// </summary>
public static class ChartDrawingRuleExtensions
{
    public static void AddStyleRules<T>(
        this AbstractValidator<T> validator,
        Expression<Func<T, ChartDrawingStyleDto?>> style)
    {
        validator.RuleFor(style)
            .Must(x => x == null || ChartDrawingHelpers.IsValidColor(x.Color))
            .WithMessage(ValidationCodes.ChartDrawingValidationCodes.InvalidColor.GetValidationMessage());

        // Enum.IsDefined rejects an integer cast to the enum that is not a named member.
        validator.RuleFor(style)
            .Must(x => x == null || Enum.IsDefined(x.LineStyle))
            .WithMessage(ValidationCodes.ChartDrawingValidationCodes.InvalidLineStyle.GetValidationMessage());

        // The message is formatted with the bounds 1 and 4; the limit itself is checked by the
        // helper.
        validator.RuleFor(style)
            .Must(x => x == null || ChartDrawingHelpers.IsValidLineWidth(x.LineWidth))
            .WithMessage(ValidationCodes.ChartDrawingValidationCodes.InvalidLineWidth
                .GetValidationMessage(1d, 4d));
    }

    public static void AddFibLevelRules<T>(
        this AbstractValidator<T> validator,
        Expression<Func<T, List<ChartDrawingFibLevelDto>?>> levels)
    {
        // Both an empty list and one over 24 fail: 0 levels fails, 1 to 24 pass, 25 fails.
        validator.RuleFor(levels)
            .Must(x => x == null || (x.Count > 0 && x.Count <= 24))
            .WithMessage(ValidationCodes.ChartDrawingValidationCodes.InvalidFibLevelCount
                .GetValidationMessage(24));

        // A null entry fails here, so this is the rule that reports it.
        validator.RuleFor(levels)
            .Must(x => x == null || x.All(l => l != null && ChartDrawingHelpers.IsValidFibLevel(l.Value)))
            .WithMessage(ValidationCodes.ChartDrawingValidationCodes.InvalidFibLevelValue
                .GetValidationMessage(
                    -10d,
                    10d));

        // Uniqueness is skipped when any entry is null, which leaves that failure to the value
        // rule and keeps nulls away from the helper.
        validator.RuleFor(levels)
            .Must(x => x == null || x.Any(l => l == null) || ChartDrawingHelpers.HasUniqueFibLevels(x))
            .WithMessage(ValidationCodes.ChartDrawingValidationCodes.DuplicateFibLevelValue.GetValidationMessage());

        // Level color is optional: a null entry or a null color passes.
        validator.RuleFor(levels)
            .Must(x => x == null || x.All(l => l?.Color == null || ChartDrawingHelpers.IsValidColor(l.Color)))
            .WithMessage(ValidationCodes.ChartDrawingValidationCodes.InvalidColor.GetValidationMessage());
    }
}
