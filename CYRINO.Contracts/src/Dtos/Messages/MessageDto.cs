using CYRINO.Contracts.Enums;

namespace CYRINO.Contracts.Dtos.Messages;

/// <summary>
/// A message from TWS or the Gateway.
/// </summary>
public class MessageDto
{
	/// <summary>How serious the message is.</summary>
	public MessageSeverity Severity { get; set; }

	/// <summary>
	/// When the Client heard it.
	/// </summary>
	public DateTimeOffset Time { get; set; }

	/// <summary>Where it came from.</summary>
	public string Source { get; set; } = string.Empty;

	/// <summary>What it says.</summary>
	public string Text { get; set; } = string.Empty;
}
