using CYRINO.Contracts.Enums;

namespace CYRINO.Contracts.Dtos.Onboarding;

/// <summary>
/// One step of the tutorial: a card of words, and, for some of them, what the trader has to do on the app
/// before the card changes.
/// </summary>
public class TutorialStepDto
{
	/// <summary>Which step this is.</summary>
	public TutorialStep Step { get; init; }

	/// <summary>The title of the step.</summary>
	public required string Title { get; init; }

	/// <summary>The words of the card.</summary>
	public required string Body { get; init; }

	/// <summary>
	/// The control the pointer is drawn to, or <see cref="TutorialAnchor.None"/>
	/// for a step that has nothing on the app to show.
	/// </summary>
	public TutorialAnchor Anchor { get; init; }

	/// <summary>
	/// The one control the trader is asked to drive on this step, <see cref="TutorialAction.None"/> on a step
	/// that is finished by Continue.
	/// </summary>
	public TutorialAction WaitsFor { get; init; }

	/// <summary>What the trader is asked to do.</summary>
	public string? Task { get; init; } = null;
}
