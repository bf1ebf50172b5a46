namespace CYRINO.Contracts.Entities;

/// <summary>
/// One saved scratch-note: its markdown text and the moment it was last written.
/// </summary>
public class NoteEntity
{
    /// <summary>
    /// Empty text, not null, when nothing has been written.
    /// </summary>
    public string Text { get; set; } = string.Empty;
    public DateTimeOffset UpdatedAt { get; set; }
}
