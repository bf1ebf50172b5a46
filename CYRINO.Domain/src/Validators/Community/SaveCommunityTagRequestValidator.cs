/*
 * Validates saving a community tag. Id is optional but must be positive when given, and Name must
 * be non-blank and 2 to 30 characters after trimming.
 */
using FluentValidation;
using DrabeTia.Validation.Contracts;
using DrabeTia.Validation.Domain;
using CYRINO.Contracts.Enums;
using CYRINO.Contracts.Enums.ValidationCodes;
using CYRINO.Contracts.Requests.Community;

namespace CYRINO.Domain.Validators.Community;

public class SaveCommunityTagRequestValidator : DrabeTiaValidatorBase<SaveCommunityTagRequest>
{
    public SaveCommunityTagRequestValidator()
    {
        // A null Id passes this rule. A value of 0 or a negative value fails.
        RuleFor(x => x.Id)
            .Must(x => !x.HasValue || x.Value > 0)
            .WithMessage((x) => CommunityValidationCodes.InvalidTagId.GetValidationMessage());

        RuleFor(x => x.Name)
            .Must(x => !string.IsNullOrWhiteSpace(x))
            .WithMessage((x) => CommunityValidationCodes.EmptyTagName.GetValidationMessage());

        // Guarded like the empty check above, so a blank name gets one message and Trim never sees
        // null. " x " trims to length 1 and fails.
        RuleFor(x => x.Name)
            .Must(x => x.Trim().Length is >= 2 and <= 30)
            .WithMessage((x) => CommunityValidationCodes.TagNameInvalidLength.GetValidationMessage(2, 30))
            .When(x => !string.IsNullOrWhiteSpace(x.Name));
    }
}
