/*
 * Rejects an earnings data source save request whose Source is not a defined enum member, such as
 * an integer cast to the enum that matches no named value.
 */
using FluentValidation;
using DrabeTia.Validation.Contracts;
using DrabeTia.Validation.Domain;
using CYRINO.Contracts.Enums;
using CYRINO.Contracts.Requests.Settings;

namespace CYRINO.Domain.Validators.Settings;

public class SaveEarningsDataSourceRequestValidator : DrabeTiaValidatorBase<SaveEarningsDataSourceRequest>
{
    public SaveEarningsDataSourceRequestValidator()
    {
        RuleFor(x => x.Source)
            .IsInEnum()
            .WithMessage(ValidationCodes.SettingsValidationCodes.InvalidEarningsSource.GetValidationMessage());
    }
}
