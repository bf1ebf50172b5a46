/*
 * Describes a settings entry that shows numbered guide steps, where a step may list label/value
 * pairs and an optional link.
 */
namespace CYRINO.App.Widgets.Settings;

public record GuideValueViewModel(string Label, string Value);

public record GuideStepViewModel(int Number, string Text, IReadOnlyList<GuideValueViewModel> Values, string? LinkText = null, string? Url = null)
{
    /// <summary>
    /// A step with an empty Values list reports false, so the view can hide the values block.
    /// </summary>
    public bool HasValues => Values.Count > 0;

    /// <summary>
    /// Only Url is checked, so a step with LinkText but no Url reports no link.
    /// </summary>
    public bool HasLink => Url is not null;
}

public class GuideSettingViewModel : SettingItemViewModel
{
    public GuideSettingViewModel(string title, IReadOnlyList<GuideStepViewModel> steps, string? description = null, string? keywords = null)
        : base(title, description, keywords)
    {
        Steps = steps;
    }

    public IReadOnlyList<GuideStepViewModel> Steps { get; }
}
