/*
 * Checks a new-account request's email and password with FluentValidation rules, each failure
 * carrying a message built from an account validation code. A blank email fails only the emptiness
 * rule, because When guards skip the length and format rules, and a null password fails only the
 * minimum-length rule.
 */
using System;
using FluentValidation;
using DrabeTia.Validation.Contracts;
using DrabeTia.Validation.Domain;
using CYRINO.Contracts.Enums;
using CYRINO.Contracts.Requests.AppAccount;

namespace CYRINO.Domain.Validators.AppAccount;

public class CreateAccountRequestValidator : DrabeTiaValidatorBase<CreateAccountRequest>
{
    public CreateAccountRequestValidator()
    {
        RuleFor(x => x.Email)
            .Must(x => !string.IsNullOrWhiteSpace(x))
            .WithMessage(ValidationCodes.AppAccountValidationCodes.Empty.GetValidationMessage());

        // The When guard keeps Trim from running on a null email, and length is measured after
        // trimming, so padded input with up to 320 real characters passes.
        RuleFor(x => x.Email)
            .Must(x => x.Trim().Length <= 320)
            .When(x => !string.IsNullOrWhiteSpace(x.Email))
            .WithMessage(ValidationCodes.AppAccountValidationCodes.TooLong.GetValidationMessage(320));

        RuleFor(x => x.Email)
            .EmailAddress(FluentValidation.Validators.EmailValidationMode.AspNetCoreCompatible)
            .When(x => !string.IsNullOrWhiteSpace(x.Email))
            .WithMessage(ValidationCodes.AppAccountValidationCodes.EmailAddressIsNotValid.GetValidationMessage());

        RuleFor(x => x.Password)
            .Must(x => x != null && x.Length >= 10)
            .WithMessage(ValidationCodes.AppAccountValidationCodes.PasswordTooShort.GetValidationMessage(10));

        RuleFor(x => x.Password)
            .Must(x => x.Length <= 256)
            .When(x => x.Password != null)
            .WithMessage(ValidationCodes.AppAccountValidationCodes.PasswordTooLong.GetValidationMessage(256));
    }
}
