/*
 * Passes the cell value to WatchlistHelpers.GetCellValueError. A non-null result becomes a failure
 * on Value with that message, and a null result means the value is accepted, so all cell rules
 * live in that helper.
 */
using FluentValidation;
using DrabeTia.Validation.Contracts;
using DrabeTia.Validation.Domain;
using CYRINO.Contracts.Helpers;
using CYRINO.Contracts.Requests.Watchlists;

namespace CYRINO.Domain.Validators.Watchlists
{
    public class SetWatchlistCellRequestValidator : DrabeTiaValidatorBase<SetWatchlistCellRequest>
    {
        public SetWatchlistCellRequestValidator()
        {
            RuleFor(x => x.Value)
                .Custom((value, context) =>
                    {
                        var error = WatchlistHelpers.GetCellValueError(value);

                        if (error is not null)
                        {
                            context.AddFailure("Value", error);
                        }
                    });
        }
    }
}
