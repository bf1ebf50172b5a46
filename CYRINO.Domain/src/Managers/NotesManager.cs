/*
 * Keeps the notes in memory, loaded from the repository on first use, and counts how many times
 * each note is open. An edit changes the in-memory notes, marks them dirty and restarts a one-shot
 * timer. When the timer fires, or on Flush or Dispose, a copy of the notes is saved. _lock guards
 * the notes, the open counts, the timer and the dirty flag, while _saveLock lets only one save run
 * at a time.
 */
using System.IO;
using System.Threading;
using Microsoft.Extensions.Logging;
using CYRINO.Contracts.Constants;
using CYRINO.Contracts.Entities;
using CYRINO.Contracts.Enums;
using CYRINO.Contracts.Helpers;
using CYRINO.Contracts.Interfaces.IManagers;
using CYRINO.Contracts.Interfaces.IRepositories;

namespace CYRINO.Domain.Managers;

/// <inheritdoc cref="INotesManager"/>
public class NotesManager(INotesRepository repository, IMessageLogManager messageLogManager, TimeProvider timeProvider, ILogger<NotesManager> logger) : INotesManager, IDisposable
{
    private readonly Lock _lock = new();
    private readonly Lock _saveLock = new();
    private NotesEntity? _notes;
    /// <summary>
    /// Open count per note id. A note stays in the dictionary only while its count is above zero.
    /// </summary>
    private readonly Dictionary<string, int> _shown = [];
    private ITimer? _timer;
    private bool _dirty;

    /// <inheritdoc />
    public event Action<string>? Changed;

    /// <inheritdoc />
    public string Open(string? noteId = null)
    {
        using (_lock.EnterScope())
        {
            // An explicit id wins. Otherwise a note that isn't open yet is picked, and a new id is
            // made only when none is left. Example: Open("a") twice gives a count of 2, and two
            // Close("a") calls remove it, so it can be picked again.
            var id = noteId ?? NotesHelpers.PickUnshown(_notes ??= repository.Get(), _shown.Keys) ?? NotesHelpers.NewId();
            _shown[id] = _shown.GetValueOrDefault(id) + 1;
            return id;
        }
    }

    /// <inheritdoc />
    public void Close(string noteId)
    {
        using (_lock.EnterScope())
        {
            if (!_shown.TryGetValue(noteId, out var count))
            {
                return;
            }
            if (count > 1)
            {
                _shown[noteId] = count - 1;
                return;
            }
            _shown.Remove(noteId);
        }
    }

    /// <inheritdoc />
    public string GetText(string noteId)
    {
        using (_lock.EnterScope())
        {
            return NotesHelpers.GetText(_notes ??= repository.Get(), noteId);
        }
    }

    /// <inheritdoc />
    public void SetText(string noteId, string text)
    {
        using (_lock.EnterScope())
        {
            // When the helper reports no change, nothing is marked dirty, no save is scheduled and
            // no event is raised.
            if (!NotesHelpers.SetText(_notes ??= repository.Get(), noteId, text, timeProvider.GetUtcNow()))
            {
                return;
            }
            _dirty = true;
            if (_timer == null)
            {
                // The timer fires once, and each later edit pushes it back by SaveDebounce, so a
                // run of quick edits is saved once, after the last one.
                _timer = timeProvider.CreateTimer(_ =>
                {
                    Flush();
                }, null, NotesConstants.SaveDebounce, Timeout.InfiniteTimeSpan);
            }
            else
            {
                _timer.Change(NotesConstants.SaveDebounce, Timeout.InfiniteTimeSpan);
            }
        }
        // Raised after the lock is released, so handlers don't run while other callers wait on it.
        Changed?.Invoke(noteId);
    }

    /// <inheritdoc />
    public void Flush()
    {
        using (_saveLock.EnterScope())
        {
            // The snapshot is taken under _lock, and the write happens under _saveLock only: the timer and the shutdown never race
            // over the same file.
            NotesEntity notes;
            using (_lock.EnterScope())
            {
                if (!_dirty || _notes == null)
                {
                    return;
                }
                notes = NotesHelpers.Copy(_notes);
                // Cleared before the write, so an edit made during the save marks the notes dirty
                // again, and the next flush saves that edit.
                _dirty = false;
            }
            try
            {
                repository.Save(notes);
                logger.LogDebug("Notes saved");
            }
            catch (Exception ex) when (ex is IOException or UnauthorizedAccessException)
            {
                using (_lock.EnterScope())
                {
                    // Only I/O and access failures set the flag back, so a later flush retries.
                    // Other exceptions propagate with the flag already cleared.
                    _dirty = true;
                }
                messageLogManager.Add(MessageSeverity.Error, "Notes", $"Couldn't save the notes: {ex.Message}", ex);
            }
        }
    }

    /// <summary>Stops the save timer and saves any pending change.</summary>
    public void Dispose()
    {
        using (_lock.EnterScope())
        {
            _timer?.Dispose();
            _timer = null;
        }
        Flush();
    }
}
