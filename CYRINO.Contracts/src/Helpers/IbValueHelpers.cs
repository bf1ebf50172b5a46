/*
 * Treats null, NaN, infinity and double.MaxValue as absent and returns null for them.
 */
namespace CYRINO.Contracts.Helpers;

public static class IbValueHelpers
{
    public static double? Clean(this double? value)
    {
        return value.HasValue && value.Value != double.MaxValue && double.IsFinite(value.Value)
            ? value
            : null;
    }
}
