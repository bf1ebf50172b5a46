using FluentValidation;
using DrabeTia.Validation.Contracts;
using DrabeTia.Validation.Domain;
using CYRINO.Contracts.Enums.ValidationCodes;
using CYRINO.Contracts.Helpers;
using CYRINO.Contracts.Requests.X;

namespace CYRINO.Domain.Validators.X;

/// <summary>Validates a followed X handle: 1 to 15 letters, digits or underscores.</summary>
public class AddXAccountRequestValidator : DrabeTiaValidatorBase<AddXAccountRequest>
{
    public AddXAccountRequestValidator()
    {
        // The 15 is only formatted into the message; the length check itself is done by
        // IsValidHandle.
        RuleFor(x => x.Handle)
            .Must(XHelpers.IsValidHandle)
            .WithMessage(XValidationCodes.XVC_003.GetValidationMessage(15));
    }
}
