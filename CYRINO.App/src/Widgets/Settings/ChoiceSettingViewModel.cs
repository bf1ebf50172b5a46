/*
 * Pairs a fixed option list, set once in the constructor, with a selected Value that notifies
 * observers; the base class handles title, description and search matching.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using System.Collections.Generic;

namespace CYRINO.App.Widgets.Settings;

public partial class ChoiceSettingViewModel : SettingItemViewModel
{
    public ChoiceSettingViewModel(string title, IReadOnlyList<object?> options, string? description = null, string? keywords = null) : base(title, description, keywords)
    {
        Options = options;
    }

    public IReadOnlyList<object?> Options { get; }
    [ObservableProperty]
    public partial object? Value { get; set; }
}
