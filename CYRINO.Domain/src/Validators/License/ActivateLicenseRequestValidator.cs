/*
 * Checks that a license key, once normalized, is non-empty and at most 200 characters.
 */
using FluentValidation;
using DrabeTia.Validation.Contracts;
using DrabeTia.Validation.Domain;
using CYRINO.Contracts.Enums;
using CYRINO.Contracts.Helpers;
using CYRINO.Contracts.Requests.License;

namespace CYRINO.Domain.Validators.License;

public class ActivateLicenseRequestValidator : DrabeTiaValidatorBase<ActivateLicenseRequest>
{
    public ActivateLicenseRequestValidator()
    {
        RuleFor(x => x.Key)
            .Must(x => LicenseHelpers.NormalizeKey(x).Length > 0)
            .WithMessage(ValidationCodes.LicenseValidationCodes.KeyEmpty.GetValidationMessage());

        // A separate rule gives each failure its own code; both rules measure the normalized key
        // rather than the raw input.
        RuleFor(x => x.Key)
            .Must(x => LicenseHelpers.NormalizeKey(x).Length <= 200)
            .WithMessage(ValidationCodes.LicenseValidationCodes.KeyTooLong.GetValidationMessage(200));
    }
}
