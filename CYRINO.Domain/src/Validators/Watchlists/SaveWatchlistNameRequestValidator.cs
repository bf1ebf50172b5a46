/*
 * Checks a watchlist name in two independent rules: the name must not be null, empty or
 * whitespace, and its trimmed length must be 40 characters or fewer.
 */
using FluentValidation;
using DrabeTia.Validation.Contracts;
using DrabeTia.Validation.Domain;
using CYRINO.Contracts.Enums.ValidationCodes;
using CYRINO.Contracts.Requests.Watchlists;

namespace CYRINO.Domain.Validators.Watchlists
{
    public class SaveWatchlistNameRequestValidator : DrabeTiaValidatorBase<SaveWatchlistNameRequest>
    {
        public SaveWatchlistNameRequestValidator()
        {
            RuleFor(x => x.Name)
                .Must(x => !string.IsNullOrWhiteSpace(x))
                .WithMessage(WatchlistValidationCodes.WatchlistNameRequired.GetValidationMessage());

            // Null is coalesced so Trim cannot throw. A whitespace-only name trims to empty and
            // passes this rule, so it fails only the required rule. "  abc  " counts as 3.
            RuleFor(x => (x.Name ?? string.Empty).Trim())
                .MaximumLength(40)
                .WithMessage(WatchlistValidationCodes.WatchlistNameMaxLength.GetValidationMessage(40));
        }
    }
}
