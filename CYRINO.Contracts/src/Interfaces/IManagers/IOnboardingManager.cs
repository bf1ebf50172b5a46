/*
 * Onboarding contract: broker selection and tutorial steps are driven by calls that return
 * nothing, alongside a status snapshot and the change event carrying it.
 */
using CYRINO.Contracts.Dtos.Onboarding;
using CYRINO.Contracts.Enums;
using CYRINO.Contracts.Requests.Onboarding;

namespace CYRINO.Contracts.Interfaces.IManagers;

public interface IOnboardingManager
{
    OnboardingStatusDto Status { get; }
    event Action<OnboardingStatusDto> StatusChanged;

    IReadOnlyList<BrokerDto> GetBrokers();
    void ChooseBroker(ChooseBrokerRequest request);
    void SetRememberBroker(bool remember);
    void NextStep();
    void PreviousStep();
    void SkipTutorial();
    void RestartTutorial();
    void ReportAction(TutorialAction action);
}
