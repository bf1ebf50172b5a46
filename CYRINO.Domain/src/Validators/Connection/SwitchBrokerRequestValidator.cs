/*
 * Rejects a broker switch request when the broker value cannot be resolved by
 * OnboardingHelpers.FindBroker.
 */
using FluentValidation;
using DrabeTia.Validation.Contracts;
using DrabeTia.Validation.Domain;
using CYRINO.Contracts.Enums;
using CYRINO.Contracts.Enums.ValidationCodes;
using CYRINO.Contracts.Helpers;
using CYRINO.Contracts.Requests.Connection;

namespace CYRINO.Domain.Validators.Connection;

public class SwitchBrokerRequestValidator : DrabeTiaValidatorBase<SwitchBrokerRequest>
{
    public SwitchBrokerRequestValidator()
    {
        // The request is valid only when FindBroker returns a non-null result for the given value.
        RuleFor(x => x.Broker)
            .Must(x => OnboardingHelpers.FindBroker(x) != null)
            .WithMessage(ConnectionValidationCodes.UnknownBroker.GetValidationMessage());
    }
}
