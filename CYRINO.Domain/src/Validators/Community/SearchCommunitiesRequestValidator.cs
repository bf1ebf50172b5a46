/*
 * Validates a community search. It checks paging bounds, an optional search text of at most 100
 * trimmed characters, and an optional positive tag filter.
 */
using FluentValidation;
using DrabeTia.Validation.Contracts;
using DrabeTia.Validation.Domain;
using CYRINO.Contracts.Enums;
using CYRINO.Contracts.Enums.ValidationCodes;
using CYRINO.Contracts.Requests.Community;

namespace CYRINO.Domain.Validators.Community;

public class SearchCommunitiesRequestValidator : DrabeTiaValidatorBase<SearchCommunitiesRequest>
{
    public SearchCommunitiesRequestValidator()
    {
        // The rule targets the whole request, so a bad CurrentPage or a bad PageSize (outside 1 to
        // 100) raises one combined pagination failure.
        RuleFor(x => x)
            .Must(x => x.CurrentPage >= 1 && x.PageSize is >= 1 and <= 100)
            .WithMessage(CommunityValidationCodes.PaginationParametersRange.GetValidationMessage(100));

        // A null search passes. Padding spaces are not counted toward the 100-character limit.
        RuleFor(x => x.Search)
            .Must(x => x is null || x.Trim().Length <= 100)
            .WithMessage(CommunityValidationCodes.SearchMaximumLength.GetValidationMessage(100));

        // Omitting the tag filter is allowed. A supplied 0 or negative value fails.
        RuleFor(x => x.TagId)
            .Must(x => !x.HasValue || x.Value > 0)
            .WithMessage(CommunityValidationCodes.InvalidTagId.GetValidationMessage());
    }
}
