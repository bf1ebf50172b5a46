/*
 * Validates a request to create a community. Name must be non-blank and 3 to 50 characters after
 * trimming. Description may be null or at most 500 trimmed characters. TagId must be present and
 * positive.
 */
using FluentValidation;
using DrabeTia.Validation.Contracts;

using DrabeTia.Validation.Domain;
using CYRINO.Contracts.Enums;
using CYRINO.Contracts.Enums.ValidationCodes;
using CYRINO.Contracts.Requests.Community;

namespace CYRINO.Domain.Validators.Community;

public class CreateCommunityRequestValidator : DrabeTiaValidatorBase<CreateCommunityRequest>
{
    public CreateCommunityRequestValidator()
    {
        RuleFor(x => x.Name)
            .Must(x => !string.IsNullOrWhiteSpace(x))
            .WithMessage((x) => CommunityValidationCodes.EmptyName.GetValidationMessage());

        // The When guard skips this rule for a null or blank Name, so Trim is never called on null
        // and a blank name reports only the empty-name message. Length is counted after trimming,
        // so "  ab  " has length 2 and fails.
        RuleFor(x => x.Name)
            .Must(x => x.Trim().Length is >= 3 and <= 50)
            .WithMessage((x) => CommunityValidationCodes.NameInvalidLength.GetValidationMessage(3, 50))
            .When(x => !string.IsNullOrWhiteSpace(x.Name));

        // Surrounding whitespace does not count, so 505 characters with 10 padding spaces still
        // pass.
        RuleFor(x => x.Description)
            .Must(x => x is null || x.Trim().Length <= 500)
            .WithMessage((x) => CommunityValidationCodes.DescriptionMaximumLength.GetValidationMessage(500));

        // A null TagId and a TagId of 0 both fail with the same tag-required message.
        RuleFor(x => x.TagId)
            .Must(x => x.HasValue && x.Value > 0)
            .WithMessage((x) => CommunityValidationCodes.TagRequired.GetValidationMessage());
    }
}
