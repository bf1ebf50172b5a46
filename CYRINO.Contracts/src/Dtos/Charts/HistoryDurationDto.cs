using CYRINO.Contracts.Enums;

namespace CYRINO.Contracts.Dtos.Charts;

/// <summary>
/// Value-type duration stored as an int count plus a unit, built through named factories.
/// </summary>
public readonly record struct HistoryDurationDto(int Value, HistoryDurationUnit Unit)
{
    /// <summary>
    /// Seconds and Days accept a long but clamp it to int.MaxValue before the cast, so
    /// 3,000,000,000 becomes 2,147,483,647 instead of wrapping, while negative values pass through
    /// unchanged.
    /// </summary>
    public static HistoryDurationDto Seconds(long value) => new(
        (int)Math.Min(value, int.MaxValue),
        HistoryDurationUnit.Seconds);

    public static HistoryDurationDto Days(long value) => new(
        (int)Math.Min(value, int.MaxValue),
        HistoryDurationUnit.Days);

    /// <summary>
    /// Weeks, Months and Years take an int directly, so no clamping is needed.
    /// </summary>
    public static HistoryDurationDto Weeks(int value) => new(value, HistoryDurationUnit.Weeks);

    public static HistoryDurationDto Months(int value) => new(value, HistoryDurationUnit.Months);

    public static HistoryDurationDto Years(int value) => new(value, HistoryDurationUnit.Years);
}
