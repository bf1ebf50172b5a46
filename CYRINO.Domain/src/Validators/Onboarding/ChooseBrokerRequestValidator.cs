/*
 * Accepts a broker choice only if the onboarding lookup finds it and it is marked available.
 */
using FluentValidation;
using DrabeTia.Validation.Contracts;
using DrabeTia.Validation.Domain;
using CYRINO.Contracts.Enums;
using CYRINO.Contracts.Helpers;
using CYRINO.Contracts.Requests.Onboarding;

namespace CYRINO.Domain.Validators.Onboarding;

public class ChooseBrokerRequestValidator : DrabeTiaValidatorBase<ChooseBrokerRequest>
{
    public ChooseBrokerRequestValidator()
    {
        RuleFor(x => x.Broker)
            .Must(x => OnboardingHelpers.FindBroker(x) is not null)
            .WithMessage(ValidationCodes.OnboardingValidationCodes.UnknownBroker.GetValidationMessage());

        // Unknown brokers yield true here so only UnknownBroker is reported; the message names the
        // found broker, falling back to ToString when the lookup returns null.
        RuleFor(x => x.Broker)
            .Must(x => OnboardingHelpers.FindBroker(x)?.IsAvailable ?? true)
            .WithMessage(x => ValidationCodes.OnboardingValidationCodes.BrokerNotAvailable
                .GetValidationMessage(OnboardingHelpers.FindBroker(x.Broker)?.Name ?? x.Broker.ToString()));
    }
}
