namespace CYRINO.Contracts.Entities;

/// <summary>
/// A single flat store of all notes. <see cref="Notes"/> is keyed by the owning window's
/// <see cref="WorkspaceWindowEntity.Id"/>, so each scratch pad owns a distinct entry.
/// </summary>
public class NotesEntity
{
    /// <summary>
    /// A window with no entry here has no saved note.
    /// </summary>
    public Dictionary<string, NoteEntity> Notes { get; set; } = [];
}
