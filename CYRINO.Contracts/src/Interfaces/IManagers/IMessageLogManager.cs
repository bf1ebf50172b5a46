using CYRINO.Contracts.Dtos.Messages;
using CYRINO.Contracts.Enums;

namespace CYRINO.Contracts.Interfaces.IManagers;

/// <summary>
/// In-app message log.
/// </summary>
public interface IMessageLogManager
{
    /// <summary>
    /// Raised after each entry is written — including entries dropped by the size cap,
    /// whose callers previously had no way to observe the attempt at all.
    /// </summary>
    event Action<MessageDto> MessageAdded;
    /// <summary>
    /// GetAll returns a snapshot list; Clear empties the log and raises no MessageAdded.
    /// </summary>
    IReadOnlyList<MessageDto> GetAll();
    void Add(MessageSeverity severity, string source, string text, Exception? exception = null);
    void Clear();
}
