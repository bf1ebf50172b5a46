using FluentValidation;
using DrabeTia.Validation.Contracts;
using DrabeTia.Validation.Domain;
using CYRINO.Contracts.Enums.ValidationCodes;
using CYRINO.Contracts.Helpers;
using CYRINO.Contracts.Requests.Watchlists;

namespace CYRINO.Domain.Validators.Watchlists;

/// <summary>
/// Validates a watchlist file: its format, at least one and at most 200 entries, each with a
/// contract id or a symbol.
/// </summary>
public class ImportWatchlistRequestValidator : DrabeTiaValidatorBase<ImportWatchlistRequest>
{
    public ImportWatchlistRequestValidator()
    {
        RuleFor(x => x.Format)
            .Equal(WatchlistFileHelpers.Format)
            .WithMessage(WatchlistValidationCodes.FileCorrupted.GetValidationMessage());

        // The two bounds report separately: an empty list gets WVC_016, and more than 200 items
        // gets the limit message. Exactly 200 items pass.
        RuleFor(x => x.Items.Count)
            .GreaterThan(0)
            .WithMessage(WatchlistValidationCodes.WVC_016.GetValidationMessage())
            .LessThanOrEqualTo(200)
            .WithMessage(WatchlistValidationCodes.WatchlistItemLimit.GetValidationMessage(200));

        RuleFor(x => x.Items).Custom((items, context) =>
        {
            // Only the first item with neither a positive ConId nor a non-blank symbol is
            // reported. Its zero-based FindIndex position goes to DescribeItem.
            int index = items.ToList().FindIndex(x => x.Contract is not { ConId: > 0 } && string.IsNullOrWhiteSpace(x.Contract?.Symbol));
            if (index >= 0)
                context.AddFailure(WatchlistValidationCodes.WVC_021.GetValidationMessage(WatchlistFileHelpers.DescribeItem(items[index].Contract, index)));
        });
    }
}
