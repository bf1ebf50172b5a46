/*
 * Checks each supplied name and value against the input metadata of the same name in the request's
 * definition, adding failures under that input name. The checks run in a fixed order, and the
 * first failing check skips the rest for that input, so each input gets at most one failure while
 * the other inputs are still checked.
 */
using FluentValidation;
using DrabeTia.Validation.Contracts;
using DrabeTia.Validation.Domain;
using CYRINO.Contracts.Dtos.Indicators;
using CYRINO.Contracts.Enums;
using CYRINO.Contracts.Enums.ValidationCodes;
using CYRINO.Contracts.Requests.Indicators;

namespace CYRINO.Domain.Validators.Indicators;

/// <summary>
/// Validates a request to update indicator inputs by checking each supplied value
/// against the indicator definition's input metadata, producing one validation
/// failure per offending field keyed by the input name.
/// </summary>
public class UpdateIndicatorInputsRequestValidator : DrabeTiaValidatorBase<UpdateIndicatorInputsRequest>
{
    /// <summary>
    /// Initializes a new instance of the <see cref="UpdateIndicatorInputsRequestValidator"/> class and configures the validation rules.
    /// </summary>
    public UpdateIndicatorInputsRequestValidator()
    {
        RuleFor(x => x)
            .Custom((request, context) =>
            {
                foreach (var (name, value) in request.Inputs)
                {
                    // Names must match exactly, including case. If the definition repeats a name,
                    // the first entry is used.
                    var inputDto = request.Definition.Inputs.FirstOrDefault(x => x.Name == name);

                    if (inputDto is null)
                    {
                        context.AddFailure(name, IndicatorValidationCodes.IndicatorInputNotFound.GetValidationMessage(name));
                        continue;
                    }

                    // NaN is rejected here because it compares false against min and max and would
                    // otherwise pass both range checks.
                    if (!double.IsFinite(value))
                    {
                        context.AddFailure(name, IndicatorValidationCodes.IndicatorInputNotFinite.GetValidationMessage(name));
                        continue;
                    }

                    // Whole numbers only: 14.5 rounds to 14, is not equal to it, and fails; 14
                    // passes.
                    if (inputDto.Type == IndicatorInputType.Int && value != Math.Round(value))
                    {
                        context.AddFailure(name, IndicatorValidationCodes.IndicatorInputNotInteger.GetValidationMessage(name));
                        continue;
                    }

                    // Only exactly 0 or 1 is accepted, so 0.5 and 2 both fail.
                    if (inputDto.Type == IndicatorInputType.Bool && value is not (0d or 1d))
                    {
                        context.AddFailure(name, IndicatorValidationCodes.IndicatorInputNotBoolean.GetValidationMessage(name));
                        continue;
                    }

                    // A missing bound skips its check. Bounds are inclusive, so a value equal to
                    // min passes.
                    if (inputDto.Min is { } min && value < min)
                    {
                        context.AddFailure(name,
                            IndicatorValidationCodes.IndicatorInputBelowMinimum.GetValidationMessage(name, Format(min)));
                        continue;
                    }

                    if (inputDto.Max is { } max && value > max)
                    {
                        context.AddFailure(name,
                            IndicatorValidationCodes.IndicatorInputAboveMaximum.GetValidationMessage(name, Format(max)));
                    }
                }
            });
    }

    /// <summary>
    /// Up to four decimals with trailing zeros dropped: 2.0 gives "2" and 0.123456 gives "0.1235".
    /// </summary>
    private static string Format(double value) =>
        value.ToString("0.####", System.Globalization.CultureInfo.CurrentCulture);
}
