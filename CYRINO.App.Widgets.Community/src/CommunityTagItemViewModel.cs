/*
 * Backs an editable tag row. Name and IsLtOnly start from the tag DTO, and IsChanged compares the
 * edits against that DTO. SaveCommand is enabled only while there is a change and no save is busy.
 * Reset swaps in a new baseline DTO.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using CYRINO.App.ViewModels;
using CYRINO.Contracts.Dtos.Community;

namespace CYRINO.App.Widgets.Community;

/// <summary>
/// Editable tag row with an CYRINO-only toggle.
/// </summary>
public partial class CommunityTagItemViewModel : ViewModelBase
{
    public CommunityTagItemViewModel(CommunityTagDto tag, Func<CommunityTagItemViewModel, Task> save)
    {
        Tag = tag;
        Name = tag.Name;
        IsLtOnly = tag.IsLtOnly;
        SaveCommand = new AsyncRelayCommand(() => save(this), () => IsChanged && !IsBusy);
    }

    public CommunityTagDto Tag { get; private set; }

    public long Id => Tag.Id;

    public int MaxNameLength => 30;

    [NotifyPropertyChangedFor(nameof(IsChanged))]
    [ObservableProperty]
    public partial string Name { get; set; }

    [NotifyPropertyChangedFor(nameof(IsChanged))]
    [ObservableProperty]
    public partial bool IsLtOnly { get; set; }

    [ObservableProperty]
    public partial bool IsBusy { get; set; }

    /// <summary>
    /// Trims the edited name before comparing and treats null as empty, so "News " against a saved
    /// "News" counts as unchanged; toggling IsLtOnly alone counts as a change.
    /// </summary>
    public bool IsChanged => (Name?.Trim() ?? string.Empty) != Tag.Name
                             || IsLtOnly != Tag.IsLtOnly;

    public IAsyncRelayCommand SaveCommand { get; }

    /// <summary>
    /// IsChanged also depends on Tag, and setting Name or IsLtOnly to an equal value raises
    /// nothing, so IsChanged and the command state are refreshed explicitly.
    /// </summary>
    public void Reset(CommunityTagDto tag)
    {
        Tag = tag;
        Name = tag.Name;
        IsLtOnly = tag.IsLtOnly;
        OnPropertyChanged(nameof(IsChanged));
        SaveCommand.NotifyCanExecuteChanged();
    }

    partial void OnNameChanged(string value) => SaveCommand?.NotifyCanExecuteChanged();

    partial void OnIsLtOnlyChanged(bool value) => SaveCommand?.NotifyCanExecuteChanged();

    partial void OnIsBusyChanged(bool value) => SaveCommand?.NotifyCanExecuteChanged();
}
