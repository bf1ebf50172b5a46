using CommunityToolkit.Mvvm.ComponentModel;
using CYRINO.App.Helpers;
using CYRINO.Contracts.Helpers;
using CYRINO.Contracts.Interfaces.IManagers;
using CYRINO.Contracts.Requests.Settings;

namespace CYRINO.App.Stores;

/// <summary>A whole-interface size option; <see cref="Percent"/> is the display name ("110%").</summary>
public sealed record UiScaleOption(int Percent)
{
    public override string ToString() => $"{Percent}%";
}

/// <summary>
/// The app-wide UI scale — a whole-interface zoom applied to <see cref="UiScale.Factor"/>.
/// Seeded from the persisted setting; <c>_loaded</c> stays false while loading, so the setting
/// is written on user changes only, not at construction.
/// </summary>
public partial class UiScaleStore : ObservableObject
{
    private readonly ISettingsManager _settingsManager;
    private readonly bool _loaded;

    public UiScaleStore(ISettingsManager settingsManager)
    {
        _settingsManager = settingsManager;
        var current = settingsManager.GetUiScalePercent();
        // Options are built from the stored percent, so Selected finds a match for it.
        Options = [.. UiScaleHelpers.Options(current).Select(x => new UiScaleOption(x))];
        Percent = current;
        // Set only after Percent, so the seeding assignment applies the factor without writing the
        // setting back.
        _loaded = true;
    }

    public IReadOnlyList<UiScaleOption> Options { get; }

    [ObservableProperty, NotifyPropertyChangedFor(nameof(Selected))] public partial int Percent { get; set; }

    /// <summary>The option matching <see cref="Percent"/>; setting it updates <see cref="Percent"/>.</summary>
    public UiScaleOption? Selected
    {
        get => Options.FirstOrDefault(x => x.Percent == Percent);
        set
        {
            if (value is not null)
            {
                Percent = value.Percent;
            }
        }
    }

    partial void OnPercentChanged(int value)
    {
        if (_loaded)
        {
            _settingsManager.SaveUiScale(new() { Percent = value });
        }

        // Converts percent to a factor, e.g. 110 gives 1.1; applied on every change, including the
        // initial seed.
        UiScale.Factor = value / 100.0;
    }
}
