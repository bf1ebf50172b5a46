/*
 * Common base for setting rows: a fixed title and description, observable visibility and enabled
 * flags that both start true, and a Matches check that passes the title, description and private
 * keywords to the shared search helper.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CYRINO.Contracts.Helpers;

namespace CYRINO.App.Widgets.Settings;

public abstract partial class SettingItemViewModel : ObservableObject
{
    private readonly string? _keywords;

    protected SettingItemViewModel(string title, string? description = null, string? keywords = null)
    {
        _keywords = keywords;
        Title = title;
        Description = description;
        IsVisible = true;
        IsEnabled = true;
    }

    public string Title { get; }
    public string? Description { get; }
    public bool HasDescription => !string.IsNullOrEmpty(Description);
    [ObservableProperty] public partial bool IsVisible { get; set; }
    [ObservableProperty] public partial bool IsEnabled { get; set; }

    public bool Matches(string query) => SettingsSearchHelpers.Matches(query, Title, Description, _keywords);
}
