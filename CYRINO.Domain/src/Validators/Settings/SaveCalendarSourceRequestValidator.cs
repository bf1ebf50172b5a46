/*
 * Rejects a calendar source save request whose Source is not a defined enum member, such as an
 * integer cast to the enum that matches no named value.
 */
using FluentValidation;
using DrabeTia.Validation.Contracts;
using DrabeTia.Validation.Domain;
using CYRINO.Contracts.Enums;
using CYRINO.Contracts.Requests.Settings;

namespace CYRINO.Domain.Validators.Settings;

public class SaveCalendarSourceRequestValidator : DrabeTiaValidatorBase<SaveCalendarSourceRequest>
{
    public SaveCalendarSourceRequestValidator()
    {
        RuleFor(x => x.Source)
            .IsInEnum()
            .WithMessage(ValidationCodes.SettingsValidationCodes.InvalidCalendarSource.GetValidationMessage());
    }
}
