/*
 * Lists the allowed UI scale steps in percent, ascending from 75 to 200.
 */
namespace CYRINO.Contracts.Constants;

public static class UiScaleConstants
{
    public static readonly IReadOnlyList<int> StepPercents = [75, 80, 90, 100, 110, 125, 150, 175, 200];
}
