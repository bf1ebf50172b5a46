/*
 * Validates paging of a community's message list: CommunityId must be positive and Limit must be
 * between 1 and 100.
 */
using FluentValidation;
using DrabeTia.Validation.Contracts;
using DrabeTia.Validation.Domain;
using CYRINO.Contracts.Enums;
using CYRINO.Contracts.Enums.ValidationCodes;
using CYRINO.Contracts.Requests.Community;

namespace CYRINO.Domain.Validators.Community;

public class GetCommunityMessagesRequestValidator : DrabeTiaValidatorBase<GetCommunityMessagesRequest>
{
    public GetCommunityMessagesRequestValidator()
    {
        RuleFor(x => x.CommunityId)
            .GreaterThan(0)
            .WithMessage(CommunityValidationCodes.InvalidCommunityId.GetValidationMessage());

        // Both ends are inclusive, so 1 and 100 pass while 0 and 101 fail. The message is given
        // only the upper bound.
        RuleFor(x => x.Limit)
            .InclusiveBetween(1, 100)
            .WithMessage(CommunityValidationCodes.LimitRange.GetValidationMessage(100));
    }
}
