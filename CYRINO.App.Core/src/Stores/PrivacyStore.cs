using CommunityToolkit.Mvvm.ComponentModel;
using CYRINO.App.Helpers;
using CYRINO.Contracts.Interfaces.IManagers;

namespace CYRINO.App.Stores;

/// <summary>
/// The app-wide "hide sensitive values" setting — a single toggle, mirrored to
/// <see cref="Sensitive.IsHidden"/> for the value-masking converters, and persisted to
/// the setting on every change. Seeded from the persisted setting at construction.
/// </summary>
public partial class PrivacyStore : ObservableObject
{
    private readonly ISettingsManager _settingsManager;

    public PrivacyStore(ISettingsManager settingsManager)
    {
        _settingsManager = settingsManager;
        // Assigned before Sensitive.IsHidden is set here; the change hook also runs for a true
        // seed, rewriting the same value.
        IsSensitiveHidden = settingsManager.GetHideSensitiveValues();
        Sensitive.IsHidden = IsSensitiveHidden;
    }

    [ObservableProperty] public partial bool IsSensitiveHidden { get; set; }

    partial void OnIsSensitiveHiddenChanged(bool value)
    {
        Sensitive.IsHidden = value;
        _settingsManager.SaveHideSensitiveValues(value);
    }
}
