namespace CYRINO.Contracts.Interfaces.IManagers;

/// <summary>
/// Local plain-text notes, one file each: app data on the Windows client, and — under the same
/// contract — browser storage where the host unloads (the cloud instance) and the tablet's sandbox.
/// Every method is a synchronous local-store call, so none cross the websocket envelope: the same
/// bodies run in Blazor Server, on the Maui tablet, and — compiled straight to Razor components —
/// inside the browser. This is what the headless-shell feature audit counts among the contract
/// surface; every other manager reads the broker.
/// </summary>
public interface INotesManager
{
    /// <summary>Raised after a note's text changes — on the UI thread, so subscribers need no marshaling. Observers drain their opener's save before reading; <see cref="Open"/> does, the hook is the one place a note's text enters memory — and on both clients a launch arrives in a listener that was not up yet and flushes again once one takes it.</summary>
    event Action<string>? Changed;

    /// <summary>
    /// Names a fresh note unless <paramref name="noteId"/> names an open one, whose current text
    /// comes back instead — how a second window of the same id asks for a duplicate. A slot is
    /// booked first, its file born on the first edit, so a burst of launches cannot claim the
    /// same name; on the browser client that booking rides the open-notes ledger and is counted,
    /// and only the creation forgoes one of the burst's round trips — the task ruled the burst not
    /// worth the dozen calls a faster variant would add.
    /// </summary>
    string Open(string? noteId = null);

    /// <summary>
    /// Close takes the id that Open returned.
    /// </summary>
    void Close(string noteId);

    /// <summary>
    /// Reads through SetText's debounce; the text returned may not be on disk yet.
    /// </summary>
    string GetText(string noteId);

    /// <summary>Debounced save — one write per burst of edits, a final one on clean shutdown.</summary>
    void SetText(string noteId, string text);

    /// <summary>
    /// Writes now for an open note rather than when the burst ends or the window closes — the
    /// leading edge of a burst. The note is which NoteWindow.razor's close handler knows already.
    /// </summary>
    void Flush();
}
