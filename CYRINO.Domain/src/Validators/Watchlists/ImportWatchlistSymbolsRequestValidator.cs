using FluentValidation;
using DrabeTia.Validation.Contracts;
using DrabeTia.Validation.Domain;
using CYRINO.Contracts.Enums.ValidationCodes;
using CYRINO.Contracts.Helpers;
using CYRINO.Contracts.Requests.Watchlists;

namespace CYRINO.Domain.Validators.Watchlists;

/// <summary>Validates a plain symbol list: at least one and at most 200 symbols, each a ticker.</summary>
public class ImportWatchlistSymbolsRequestValidator : DrabeTiaValidatorBase<ImportWatchlistSymbolsRequest>
{
    public ImportWatchlistSymbolsRequestValidator()
    {
        // A list of exactly 200 symbols passes, and 201 fails.
        RuleFor(x => x.Symbols.Count)
            .GreaterThan(0)
            .WithMessage(WatchlistValidationCodes.WVC_016.GetValidationMessage())
            .LessThanOrEqualTo(200)
            .WithMessage(WatchlistValidationCodes.WatchlistItemLimit.GetValidationMessage(200));

        // Each symbol is checked on its own, so several bad symbols produce several failures, each
        // naming its symbol.
        RuleForEach(x => x.Symbols)
            .Must(WatchlistFileHelpers.IsValidSymbol)
            .WithMessage((_, symbol) => WatchlistValidationCodes.WVC_018.GetValidationMessage(symbol));
    }
}
