/*
 * Validates a community message, which needs a positive community id and text that is not blank
 * and is at most 2000 characters after trimming.
 */
using FluentValidation;
using DrabeTia.Validation.Contracts;
using DrabeTia.Validation.Domain;
using CYRINO.Contracts.Enums.ValidationCodes;
using CYRINO.Contracts.Requests.Community;

namespace CYRINO.Domain.Validators.Community;

public class SendCommunityMessageRequestValidator : DrabeTiaValidatorBase<SendCommunityMessageRequest>
{
    public SendCommunityMessageRequestValidator()
    {
        RuleFor(x => x.CommunityId)
            .GreaterThan(0)
            .WithMessage(CommunityValidationCodes.CommunityIdIsRequired.GetValidationMessage());

        RuleFor(x => x.Text)
            .Must(x => !string.IsNullOrWhiteSpace(x))
            .WithMessage(CommunityValidationCodes.MessageTextIsRequired.GetValidationMessage());

        // Null is let through here so that Trim cannot throw, since the earlier Text rule already
        // rejects it. Leading and trailing whitespace does not count toward the limit.
        RuleFor(x => x.Text)
            .Must(x => x is null || x.Trim().Length <= 2000)
            .WithMessage(CommunityValidationCodes.MessageTextMustBeBetween1And5000Characters.GetValidationMessage(2000));
    }
}
