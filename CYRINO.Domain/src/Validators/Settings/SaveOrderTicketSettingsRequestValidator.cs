/*
 * Checks the saved order ticket defaults. The side and time in force must be defined enum values.
 * The order type, quantity and step sizes are judged by OrderTicketHelpers predicates, and the
 * limits passed to each message are fixed here.
 */
using FluentValidation;
using DrabeTia.Validation.Domain;
using CYRINO.Contracts.Enums;
using CYRINO.Contracts.Requests.Settings;
using CYRINO.Contracts.Helpers;
using DrabeTia.Validation.Contracts;

namespace CYRINO.Domain.Validators.Settings;

public class SaveOrderTicketSettingsRequestValidator : DrabeTiaValidatorBase<SaveOrderTicketSettingsRequest>
{
    public SaveOrderTicketSettingsRequestValidator()
    {
        // IsInEnum rejects integers cast to the enum that match no named member.
        RuleFor(x => x.DefaultSide)
            .IsInEnum()
            .WithMessage(ValidationCodes.SettingsValidationCodes.DefaultSideInvalid.GetValidationMessage());

        // Whether an order type may be a default is decided by the helper, not by enum membership.
        RuleFor(x => x.DefaultOrderType)
            .Must(OrderTicketHelpers.IsDefaultOrderType)
            .WithMessage(ValidationCodes.SettingsValidationCodes.DefaultOrderTypeInvalid.GetValidationMessage());

        // The 1000000 only fills the message text. Whether a quantity is accepted is decided
        // entirely by the helper.
        RuleFor(x => x.DefaultQuantity)
            .Must(OrderTicketHelpers.IsDefaultQuantity)
            .WithMessage(ValidationCodes.SettingsValidationCodes.DefaultQuantityInvalid.GetValidationMessage(1000000m));

        RuleFor(x => x.DefaultTimeInForce)
            .IsInEnum()
            .WithMessage(ValidationCodes.SettingsValidationCodes.DefaultTimeInForceInvalid.GetValidationMessage());

        // The small and large percent steps share one predicate and one message. Nothing here
        // checks that the small step is below the large step.
        RuleFor(x => x.PercentStepSmall)
            .Must(OrderTicketHelpers.IsPercentStep)
            .WithMessage(ValidationCodes.SettingsValidationCodes.PercentStepOutOfRange.GetValidationMessage(50m));

        RuleFor(x => x.PercentStepLarge)
            .Must(OrderTicketHelpers.IsPercentStep)
            .WithMessage(ValidationCodes.SettingsValidationCodes.PercentStepOutOfRange.GetValidationMessage(50m));

        // The point steps follow the same pattern as the percent steps, with 100000 given to the
        // message.
        RuleFor(x => x.PointStepSmall)
            .Must(OrderTicketHelpers.IsPointStep)
            .WithMessage(ValidationCodes.SettingsValidationCodes.PointStepOutOfRange.GetValidationMessage(100000m));

        RuleFor(x => x.PointStepLarge)
            .Must(OrderTicketHelpers.IsPointStep)
            .WithMessage(ValidationCodes.SettingsValidationCodes.PointStepOutOfRange.GetValidationMessage(100000m));
    }
}
