using FluentValidation;
using DrabeTia.Validation.Contracts;
using DrabeTia.Validation.Domain;
using CYRINO.Contracts.Enums;
using CYRINO.Contracts.Enums.ValidationCodes;
using CYRINO.Contracts.Requests.Flex;

namespace CYRINO.Domain.Validators.Flex;

/// <summary>
/// Validates a request to save Flex Web Service settings. A token is required whenever a
/// query ID is supplied and must be alphanumeric; the activity query ID is required whenever
/// a token is supplied, and every supplied query ID must be numeric.
/// </summary>
public class SaveFlexSettingsRequestValidator : DrabeTiaValidatorBase<SaveFlexSettingsRequest>
{
    /// <summary>
    /// Initializes a new instance of the <see cref="SaveFlexSettingsRequestValidator"/> class and configures the validation rules.
    /// </summary>
    public SaveFlexSettingsRequestValidator()
    {
        // A token is required as soon as either query ID is present.
        RuleFor(x => x.Token)
            .NotEmpty()
            .When(x => x.ActivityQueryId.Length > 0 || x.TradeConfirmQueryId.Length > 0)
            .WithMessage(FlexValidationCodes.TokenRequired.GetValidationMessage());

        // Format checks run only on a non-empty token, so an empty token yields the required
        // message alone instead of two failures. A valid token is 10 to 64 ASCII letters or
        // digits.
        RuleFor(x => x.Token)
            .Length(10, 64)
            .Must(value => value.All(char.IsAsciiLetterOrDigit))
            .When(x => x.Token.Length > 0)
            .WithMessage(FlexValidationCodes.TokenInvalid.GetValidationMessage(10, 64));

        // A token without an activity query ID is rejected, while the trade confirmation query ID
        // stays optional.
        RuleFor(x => x.ActivityQueryId)
            .NotEmpty()
            .When(x => x.Token.Length > 0)
            .WithMessage(FlexValidationCodes.ActivityQueryIdRequired.GetValidationMessage());

        RuleFor(x => x.ActivityQueryId)
            .Must(BeAQueryId)
            .When(x => x.ActivityQueryId.Length > 0)
            .WithMessage(FlexValidationCodes.QueryIdInvalid.GetValidationMessage(12));

        RuleFor(x => x.TradeConfirmQueryId)
            .Must(BeAQueryId)
            .When(x => x.TradeConfirmQueryId.Length > 0)
            .WithMessage(FlexValidationCodes.QueryIdInvalid.GetValidationMessage(12));
    }

    /// <summary>
    /// Up to 12 ASCII digits, so leading zeros are allowed and a value like 000123 passes.
    /// </summary>
    private static bool BeAQueryId(string value) =>
        value.Length <= 12 && value.All(char.IsAsciiDigit);
}
