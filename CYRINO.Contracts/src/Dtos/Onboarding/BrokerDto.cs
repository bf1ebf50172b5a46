using CYRINO.Contracts.Enums;

namespace CYRINO.Contracts.Dtos.Onboarding;

/// <summary>
/// A broker Pollux knows how to connect to.
/// </summary>
public class BrokerDto
{
	/// <summary>Which one this is.</summary>
	public BrokerKind Kind { get; init; }

	/// <summary>The name it is shown as in the picker.</summary>
	public required string Name { get; init; }

	/// <summary>One line about it.</summary>
	public required string Description { get; init; }

	/// <summary>False for a broker Pollux does not connect to yet.</summary>
	public bool IsAvailable { get; init; } = true;
}
