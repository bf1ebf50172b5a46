using CYRINO.Contracts.Constants;

namespace CYRINO.Contracts.Helpers;

/// <summary>
/// UI-scale percent logic shared by the control itself and anything that
/// drives it (the View Menu options, the hotkeys).
/// </summary>
public static class UiScaleHelpers
{
    /// <summary>
    /// The percent clamped to the supported range.
    /// </summary>
    public static int Clamp(int percent) =>
        Math.Clamp(
            percent,
            75,
            200);

    /// <summary>
    /// The menu's choices, in order, with the current percent included
    /// when it isn't already a step — an old setting that predates the
    /// current list still offers itself as an option.
    /// </summary>
    public static IReadOnlyList<int> Options(int current) =>
        UiScaleConstants.StepPercents.Contains(current)
            ? UiScaleConstants.StepPercents
            : [
                .. UiScaleConstants.StepPercents.Append(current).Order()
            ];
}
