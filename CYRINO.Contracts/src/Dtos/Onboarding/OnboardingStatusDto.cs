using CYRINO.Contracts.Enums;

namespace CYRINO.Contracts.Dtos.Onboarding;

/// <summary>Everything the Client needs to know to decide whether to show onboarding, and in what state.</summary>
public class OnboardingStatusDto
{
	/// <summary>Where in onboarding the Client is.</summary>
	public OnboardingStage Stage { get; init; }

	/// <summary>The broker the trader chose, <c>null</c> until one is chosen.</summary>
	public BrokerKind? Broker { get; init; }

	/// <summary>
	/// Whether the trader ticked "use this connection from now on", so that the broker is remembered between sessions.
	/// </summary>
	public bool RememberBroker { get; init; }

	/// <summary>
	/// The step the trader is on, <c>null</c> when they are not in the tutorial.
	/// </summary>
	public TutorialStepDto? Step { get; init; }

	/// <summary>Which step that is, 1 based.</summary>
	public int StepNumber { get; init; }

	/// <summary>How many steps there are in total.</summary>
	public int StepCount { get; init; }

	/// <summary>
	/// <c>true</c> when the current step is done.
	/// </summary>
	public bool IsStepDone { get; init; }

	/// <summary>
	/// Whether the trader is in the tutorial right now.
	/// </summary>
	public bool IsTutorialRunning => Stage == OnboardingStage.Tutorial && Step != null;

	/// <summary>Whether a broker still has to be chosen.</summary>
	public bool NeedsBroker => Stage is OnboardingStage.Welcome or OnboardingStage.ChooseBroker;

	/// <summary>Whether the broker is asked for when the Client starts.</summary>
	public bool AsksForBrokerOnStart => Stage == OnboardingStage.Welcome || !RememberBroker;

	/// <summary><c>true</c> on the first step.</summary>
	public bool IsFirstStep => StepNumber == 1;

	/// <summary><c>true</c> on the last step.</summary>
	public bool IsLastStep => StepNumber == StepCount && StepCount > 0;
}
