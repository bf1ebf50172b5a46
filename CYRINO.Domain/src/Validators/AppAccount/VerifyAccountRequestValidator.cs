/*
 * Checks a verification request for a positive registration id, a six-digit code, and a non-empty
 * email and password, reporting each failure with an account validation-code message.
 */
using System.Linq;
using FluentValidation;
using DrabeTia.Validation.Contracts;
using DrabeTia.Validation.Domain;
using CYRINO.Contracts.Enums;
using CYRINO.Contracts.Requests.AppAccount;

namespace CYRINO.Domain.Validators.AppAccount;

public class VerifyAccountRequestValidator : DrabeTiaValidatorBase<VerifyAccountRequest>
{
    public VerifyAccountRequestValidator()
    {
        RuleFor(x => x.RegistrationId)
            .Must(x => x.HasValue && x.Value > 0)
            .WithMessage(ValidationCodes.AppAccountValidationCodes.InvalidCode.GetValidationMessage());

        // The null test short-circuits before Trim, and surrounding spaces are ignored, so "
        // 012345 " passes while "12345a" or "1234567" fails.
        RuleFor(x => x.Code)
            .Must(x => x != null && x.Trim().Length == 6 && x.Trim().All(c => char.IsAsciiDigit(c)))
            .WithMessage(ValidationCodes.AppAccountValidationCodes.VerificationCodeInvalid.GetValidationMessage());

        RuleFor(x => x.Email)
            .Must(x => !string.IsNullOrWhiteSpace(x))
            .WithMessage(ValidationCodes.AppAccountValidationCodes.Empty.GetValidationMessage());

        // Only a null or empty password fails here, so a whitespace-only password passes, unlike
        // the email rule above.
        RuleFor(x => x.Password)
            .Must(x => !string.IsNullOrEmpty(x))
            .WithMessage(ValidationCodes.AppAccountValidationCodes.PasswordEmpty.GetValidationMessage());
    }
}
