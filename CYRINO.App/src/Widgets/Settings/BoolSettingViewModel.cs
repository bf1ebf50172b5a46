/*
 * Holds one on/off setting; the base class supplies title, description and search keywords, and
 * Value raises change notifications.
 */
using CommunityToolkit.Mvvm.ComponentModel;

namespace CYRINO.App.Widgets.Settings;

public partial class BoolSettingViewModel : SettingItemViewModel
{
    public BoolSettingViewModel(string title, string? description = null, string? keywords = null) : base(title, description, keywords)
    {

    }

    [ObservableProperty]
    public partial bool Value { get; set; }
}
