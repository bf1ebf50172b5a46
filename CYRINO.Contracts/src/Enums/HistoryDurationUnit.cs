/*
 * Units for a history duration, from Seconds up to Years.
 */
namespace CYRINO.Contracts.Enums;

public enum HistoryDurationUnit
{
    Seconds,
    Days,
    Weeks,
    Months,
    Years,
}
