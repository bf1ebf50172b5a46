/*
 * Validates a community update with one rule per field: a positive community id, a required name
 * of 3 to 50 trimmed characters, an optional description of at most 500 trimmed characters, and a
 * required positive tag id.
 */
using FluentValidation;
using DrabeTia.Validation.Contracts;
using DrabeTia.Validation.Domain;
using CYRINO.Contracts.Enums.ValidationCodes;
using CYRINO.Contracts.Requests.Community;

namespace CYRINO.Domain.Validators.Community;

public class UpdateCommunityRequestValidator : DrabeTiaValidatorBase<UpdateCommunityRequest>
{
    public UpdateCommunityRequestValidator()
    {
        RuleFor(x => x.CommunityId)
            .GreaterThan(0)
            .WithMessage(CommunityValidationCodes.CommunityIdIsRequired.GetValidationMessage());

        RuleFor(x => x.Name)
            .Must(x => !string.IsNullOrWhiteSpace(x))
            .WithMessage(CommunityValidationCodes.NameIsRequired.GetValidationMessage());

        // The When guard skips this rule for blank names, which the previous rule reports, and
        // keeps Trim off null. For example, "  ab  " trims to 2 characters and fails.
        RuleFor(x => x.Name)
            .Must(x => { var trimmedLength = x.Trim().Length; return trimmedLength >= 3 && trimmedLength <= 50; })
            .When(x => !string.IsNullOrWhiteSpace(x.Name))
            .WithMessage(CommunityValidationCodes.NameMustBeBetween3And50Characters.GetValidationMessage(3, 50));

        RuleFor(x => x.Description)
            .Must(x => x is null || x.Trim().Length <= 500)
            .WithMessage(CommunityValidationCodes.DescriptionMustBeLessThan500Characters.GetValidationMessage(500));

        // A null TagId fails, as does zero or a negative value.
        RuleFor(x => x.TagId)
            .Must(x => x.HasValue && x.Value > 0)
            .WithMessage(CommunityValidationCodes.TagIdIsRequired.GetValidationMessage());
    }
}
