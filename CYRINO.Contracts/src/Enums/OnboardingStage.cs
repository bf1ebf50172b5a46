/*
 * Onboarding stages in order, ending in Completed or Skipped.
 */
namespace CYRINO.Contracts.Enums;

public enum OnboardingStage
{
    Welcome,
    ChooseBroker,
    Connect,
    Tutorial,
    Completed,
    Skipped,
}
