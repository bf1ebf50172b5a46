using CommunityToolkit.Mvvm.ComponentModel;
using CYRINO.App.ViewModels;
using CYRINO.App.Workspace;
using CYRINO.Contracts.Dtos.Settings;
using CYRINO.Contracts.Interfaces.IManagers;

namespace CYRINO.App.Widgets.Notes;

/// <summary>
/// Shows one note and writes every edit through the notes manager, which saves it after a pause.
/// The note's id is kept in the widget's placement, so the same note comes back after a restart.
/// </summary>
public partial class NotesViewModel : ViewModelBase, IWidgetState, IDisposable
{
    private readonly INotesManager _notes;
    private string _noteId;

    public NotesViewModel(INotesManager notes)
    {
        _notes = notes;
        _noteId = notes.Open();
        Text = notes.GetText(_noteId);
        notes.Changed += OnChanged;
    }

    [ObservableProperty]
    public partial string Text { get; set; } = string.Empty;

    partial void OnTextChanged(string value) => _notes.SetText(_noteId, value);

    public void LoadState(WidgetPlacementDto placement)
    {
        if (placement.NoteId is not { } id || id == _noteId) return;

        _notes.Close(_noteId);
        _noteId = _notes.Open(id);
        Text = _notes.GetText(_noteId);
    }

    public void SaveState(WidgetPlacementDto placement) => placement.NoteId = _noteId;

    /// <summary>Another notepad showing the same note wrote to it.</summary>
    private void OnChanged(string noteId)
    {
        if (noteId == _noteId) Text = _notes.GetText(noteId);
    }

    public void Dispose()
    {
        _notes.Changed -= OnChanged;
        _notes.Flush();
        _notes.Close(_noteId);
    }
}
