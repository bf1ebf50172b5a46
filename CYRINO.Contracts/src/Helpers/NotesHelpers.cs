using CYRINO.Contracts.Entities;

namespace CYRINO.Contracts.Helpers;

/// <summary>The pure rules the notes widget follows; no UI, no threading, no storage.</summary>
public static class NotesHelpers
{
    /// <summary>A fresh note id.</summary>
    public static string NewId() => Guid.NewGuid().ToString("N");

    /// <summary>
    /// The note the widget steps to next: one not yet <paramref name="shown"/>, or <c>null</c>
    /// when every note has been shown.
    /// </summary>
    /// <remarks>
    /// Among several, the one with the latest <see cref="NoteEntity.UpdatedAt"/> comes first,
    /// and the id settles any further tie.
    /// </remarks>
    public static string? PickUnshown(NotesEntity notes, IReadOnlyCollection<string> shown) =>
        notes.Notes
            .Where(x => !shown.Contains(x.Key))
            .OrderByDescending(x => x.Value.UpdatedAt)
            .ThenBy(x => x.Key, StringComparer.Ordinal)
            .Select(x => x.Key)
            .FirstOrDefault();

    /// <summary>The note's text, or empty for a key the notes no longer have.</summary>
    public static string GetText(NotesEntity notes, string noteId) =>
        notes.Notes.TryGetValue(noteId, out NoteEntity? note) ? note.Text : string.Empty;

    /// <summary>
    /// Writes a note, and answers whether it changed; the caller saves the layout when it did,
    /// and not when it did not. Text that is empty after the edit removes the note instead of
    /// leaving an empty one behind.
    /// </summary>
    /// <param name="now">
    /// Passed in rather than read, so the rule is testable and the order of two notes in the
    /// picker is exact.
    /// </param>
    public static bool SetText(NotesEntity notes, string noteId, string text, DateTimeOffset now)
    {
        // Comparing with GetText treats a missing note as empty text, so clearing a note that
        // doesn't exist, or writing the same text again, reports no change and leaves UpdatedAt
        // alone.
        if (GetText(notes, noteId) == text)
        {
            return false;
        }

        // Only an exactly empty string removes the note; whitespace-only text is stored as a note.
        if (text.Length == 0)
        {
            notes.Notes.Remove(noteId);
        }
        else
        {
            // A new entity rather than an in-place edit, so a copy made by Copy keeps the old text
            // and time.
            notes.Notes[noteId] = new NoteEntity { Text = text, UpdatedAt = now };
        }

        // True both for a write and for a removal, since either changes what the layout holds.
        return true;
    }

    /// <summary>A copy of <paramref name="notes"/>, with each note copied as well.</summary>
    public static NotesEntity Copy(NotesEntity notes) => new()
    {
        Notes = notes.Notes.ToDictionary(x => x.Key, x => new NoteEntity { Text = x.Value.Text, UpdatedAt = x.Value.UpdatedAt })
    };
}
