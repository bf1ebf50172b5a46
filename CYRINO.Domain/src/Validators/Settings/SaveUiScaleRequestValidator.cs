/*
 * Accepts a UI scale only when its percent is between 75 and 200, both included. The same bounds
 * are passed into the error message.
 */
using FluentValidation;
using DrabeTia.Validation.Domain;
using CYRINO.Contracts.Enums;
using CYRINO.Contracts.Requests.Settings;
using DrabeTia.Validation.Contracts;

namespace CYRINO.Domain.Validators.Settings;

public class SaveUiScaleRequestValidator : DrabeTiaValidatorBase<SaveUiScaleRequest>
{
    public SaveUiScaleRequestValidator()
    {
        RuleFor(x => x.Percent)
            .InclusiveBetween(75, 200)
            .WithMessage(ValidationCodes.SettingsValidationCodes.UiScaleOutOfRange.GetValidationMessage(75, 200));
    }
}
