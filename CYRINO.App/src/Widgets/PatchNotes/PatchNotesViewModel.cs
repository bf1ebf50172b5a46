/*
 * Mirrors the patch notes manager's status as bindable state. It takes the current status at
 * construction, then reapplies each StatusChanged notification on the Avalonia UI thread. Apply
 * derives the loading and error flags and a status message, and replaces the release list only
 * when its content differs. Refresh is handed to the manager and disabled while loading. Dispose
 * unhooks the event so the manager no longer holds this view model.
 */
using System.Collections.ObjectModel;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using CYRINO.App.Stores;
using CYRINO.App.ViewModels;
using CYRINO.Contracts.Dtos.PatchNotes;
using CYRINO.Contracts.Enums;
using CYRINO.Contracts.Interfaces.IManagers;

namespace CYRINO.App.Widgets.PatchNotes;

/// <summary>
/// Drives the patch notes widget and the releases it shows.
/// </summary>
public partial class PatchNotesViewModel : ViewModelBase, IDisposable
{
    private readonly IPatchNotesManager _patchNotesManager;
    private readonly DisplayTimeStore _displayTime;

    /// <summary>The releases being shown, newest first.</summary>
    public ObservableCollection<PatchNotesReleaseItem> Releases { get; } = [];

    public PatchNotesViewModel(IPatchNotesManager patchNotesManager, DisplayTimeStore displayTime)
    {
        _patchNotesManager = patchNotesManager;
        _displayTime = displayTime;

        // Applied directly, so the widget shows the current state before any change event arrives.
        Apply(patchNotesManager.Status);
        patchNotesManager.StatusChanged += OnStatusChanged;
    }

    [ObservableProperty] public partial string? StatusText { get; set; }

    [ObservableProperty] public partial bool IsError { get; set; }

    /// <summary>
    /// Raising CanExecuteChanged makes the refresh button re-enable once loading ends.
    /// </summary>
    [ObservableProperty, NotifyCanExecuteChangedFor(nameof(RefreshCommand))] public partial bool IsLoading { get; set; }

    [RelayCommand(CanExecute = nameof(CanRefresh))]
    private Task RefreshAsync() => _patchNotesManager.RefreshAsync();

    private bool CanRefresh() => !IsLoading;

    public void Dispose()
    {
        _patchNotesManager.StatusChanged -= OnStatusChanged;
        GC.SuppressFinalize(this);
    }

    /// <summary>
    /// Notifications may come from another thread, and bound collections and properties must change
    /// on the UI thread.
    /// </summary>
    private void OnStatusChanged(PatchNotesStatusDto status) => Avalonia.Threading.Dispatcher.UIThread.Post(() => Apply(status));

    private void Apply(PatchNotesStatusDto status)
    {
        IsLoading = status.State == PatchNotesState.Loading;
        IsError = status.State == PatchNotesState.Failed;

        var hasReleases = status.Releases.Count > 0;
        // A message appears only when there is something to explain. For example, Failed with
        // three saved releases shows the error plus a note, while Loaded with releases gives null.
        StatusText = status.State switch
        {
            PatchNotesState.Loading when !hasReleases => "Loading the patch notes…",
            PatchNotesState.Failed when hasReleases => $"{status.Error} Showing the notes saved earlier.",
            PatchNotesState.Failed => status.Error,
            PatchNotesState.Loaded when !hasReleases => "No releases yet.",
            _ => null
        };

        // Skip the rebuild when nothing changed, so a busy stream doesn't rebuild the page for nothing.
        var releases = status.Releases.Select(x => new PatchNotesReleaseItem(x, _displayTime)).ToList();
        // This uses PatchNotesReleaseItem's value equality, so a status with identical releases
        // leaves the collection untouched.
        if (releases.SequenceEqual(Releases))
            return;

        Releases.Clear();
        foreach (var item in releases)
            Releases.Add(item);
    }
}
