/*
 * Tracks onboarding progress; a new instance starts at the Completed stage with no broker or step
 * set.
 */
using CYRINO.Contracts.Enums;

namespace CYRINO.Contracts.Entities;

public class OnboardingEntity
{
    public OnboardingStage Stage { get; set; } = OnboardingStage.Completed;
    public BrokerKind? Broker { get; set; }
    public TutorialStep? Step { get; set; }
    public bool RememberBroker { get; set; }
}
