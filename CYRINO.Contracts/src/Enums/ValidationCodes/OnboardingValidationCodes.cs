/*
 * Lists the two onboarding validation codes, OVC_001 (value 0) and OVC_002 (value 1), each with
 * one alias; they are separate from the OVC_ members of OrderValidationCodes.
 */
using DrabeTia.Validation.Contracts;

namespace CYRINO.Contracts.Enums.ValidationCodes;
public enum OnboardingValidationCodes
{
    [DrabeTiaValidationMessage("Pick one of the listed brokers.")]
    OVC_001,
    [DrabeTiaValidationMessage("{0} isn't supported yet.")]
    OVC_002,

    // Names callers use for the codes above.
    [DrabeTiaValidationMessage("Pick one of the listed brokers.")]
    UnknownBroker = OVC_001,
    [DrabeTiaValidationMessage("{0} isn't supported yet.")]
    BrokerNotAvailable = OVC_002,
}
