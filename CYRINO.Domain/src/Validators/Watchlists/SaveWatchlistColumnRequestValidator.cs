/*
 * Passes the requested column name to WatchlistHelpers.GetColumnNameError. A non-null result
 * becomes a failure on Name carrying that message, and a null result means the name is valid, so
 * the helper alone defines the rules.
 */
using FluentValidation;
using DrabeTia.Validation.Contracts;
using DrabeTia.Validation.Domain;
using CYRINO.Contracts.Helpers;
using CYRINO.Contracts.Requests.Watchlists;

namespace CYRINO.Domain.Validators.Watchlists
{
    public class SaveWatchlistColumnRequestValidator : DrabeTiaValidatorBase<SaveWatchlistColumnRequest>
    {
        public SaveWatchlistColumnRequestValidator()
        {
            RuleFor(x => x.Name)
                .Custom((name, context) =>
                    {
                        var error = WatchlistHelpers.GetColumnNameError(name);

                        if (error is not null)
                        {
                            context.AddFailure("Name", error);
                        }
                    });
        }
    }
}
