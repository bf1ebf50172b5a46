/*
 * Checks a request to move a price alert: the new price and the current price must each be finite
 * and positive, and each reports its own code.
 */
using FluentValidation;
using DrabeTia.Validation.Domain;
using DrabeTia.Validation.Contracts;
using CYRINO.Contracts.Enums;
using CYRINO.Contracts.Requests.PriceAlerts;

namespace CYRINO.Domain.Validators.PriceAlerts
{
    public class MovePriceAlertRequestValidator : DrabeTiaValidatorBase<MovePriceAlertRequest>
    {
        public MovePriceAlertRequestValidator()
        {
            // double.IsFinite rejects NaN and infinities, and positive infinity would otherwise
            // pass the > 0 test.
            RuleFor(x => x.Price)
                .Must(x => double.IsFinite(x) && x > 0)
                .WithMessage(ValidationCodes.PriceAlertValidationCodes.AwaitingPriceRequired.GetValidationMessage());

            // CurrentPrice is nullable, and a null value fails here.
            RuleFor(x => x.CurrentPrice)
                .Must(x => x.HasValue && double.IsFinite(x.Value) && x.Value > 0)
                .WithMessage(ValidationCodes.PriceAlertValidationCodes.CurrentPriceRequired.GetValidationMessage());
        }
    }
}
