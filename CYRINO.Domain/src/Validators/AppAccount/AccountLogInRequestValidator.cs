/*
 * Checks a log-in request for a present, length-capped, address-shaped email and a present
 * password, each rule reporting its own validation-code message.
 */
using FluentValidation;
using DrabeTia.Validation.Contracts;
using DrabeTia.Validation.Domain;
using CYRINO.Contracts.Enums;
using CYRINO.Contracts.Requests.AppAccount;

namespace CYRINO.Domain.Validators.AppAccount;

/// <summary>
/// Validates <see cref="AccountLogInRequest"/>.
/// </summary>
public class AccountLogInRequestValidator : DrabeTiaValidatorBase<AccountLogInRequest>
{
    public AccountLogInRequestValidator()
    {
        // Whitespace-only emails fail here. The When guards on the later rules skip them, which
        // also keeps Trim from running on null.
        RuleFor(x => x.Email)
            .Must(x => !string.IsNullOrWhiteSpace(x))
            .WithMessage(ValidationCodes.AppAccountValidationCodes.EmailNotSpecified.GetValidationMessage());

        // Reject oversized inputs before email-format validation.
        // 320 matches the RFC 5321 practical mailbox max.
        RuleFor(x => x.Email)
            .Must(x => x.Trim().Length <= 320)
            .When(x => !string.IsNullOrWhiteSpace(x.Email))
            .WithMessage(ValidationCodes.AppAccountValidationCodes.EmailTooLong.GetValidationMessage(320));

        // AspNetCoreCompatible mode looks for an @ that is neither the first nor the last
        // character, not full address syntax.
        RuleFor(x => x.Email)
            .EmailAddress(FluentValidation.Validators.EmailValidationMode.AspNetCoreCompatible)
            .When(x => !string.IsNullOrWhiteSpace(x.Email))
            .WithMessage(ValidationCodes.AppAccountValidationCodes.EmailIsNotValid.GetValidationMessage());

        // Only null or empty fails, so a password of spaces passes.
        RuleFor(x => x.Password)
            .Must(x => !string.IsNullOrEmpty(x))
            .WithMessage(ValidationCodes.AppAccountValidationCodes.PasswordNotSpecified.GetValidationMessage());
    }
}
