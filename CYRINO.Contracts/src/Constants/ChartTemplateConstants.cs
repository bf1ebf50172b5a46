/*
 * Holds a single read-only one-second time span, set at type initialization.
 */
namespace CYRINO.Contracts.Constants;

public static class ChartTemplateConstants
{
    public static readonly TimeSpan FollowSaveDebounce = TimeSpan.FromSeconds(1);
}
