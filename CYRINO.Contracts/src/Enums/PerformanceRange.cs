/*
 * Performance ranges, from Week through YearToDate to All.
 */
namespace CYRINO.Contracts.Enums;

public enum PerformanceRange
{
    Week,
    Month,
    YearToDate,
    All,
}
