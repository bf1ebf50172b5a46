/*
 * Eight prop programmes; TwoStepChallenge is zero, the default.
 */
namespace CYRINO.Contracts.Enums;

public enum PropProgramme
{
    TwoStepChallenge,
    TwoStepVerification,
    TwoStepFtmoAccount,
    OneStepChallenge,
    OneStepFtmoAccount,
    FreeTrial,
    Instant,
    ProMax,
}
