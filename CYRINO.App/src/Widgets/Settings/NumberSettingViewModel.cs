/*
 * A settings row holding an optional decimal Value. Changes to Value raise property-change
 * notifications, and the bounds are fixed when the row is built.
 */
using CommunityToolkit.Mvvm.ComponentModel;

namespace CYRINO.App.Widgets.Settings;

public partial class NumberSettingViewModel : SettingItemViewModel
{
    public NumberSettingViewModel(string title, decimal minimum, decimal maximum, string? description = null, string? keywords = null)
        : base(title, description, keywords)
    {
        Minimum = minimum;
        Maximum = maximum;
    }

    /// <summary>
    /// Minimum and Maximum are stored as given. Nothing here checks them against each other or
    /// against Value.
    /// </summary>
    public decimal Minimum { get; }

    public decimal Maximum { get; }

    [ObservableProperty]
    public partial decimal? Value { get; set; }
}
