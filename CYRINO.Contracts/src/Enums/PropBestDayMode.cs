/*
 * Best-day modes for prop rules; Off is zero, the default.
 */
namespace CYRINO.Contracts.Enums;

public enum PropBestDayMode
{
    Off,
    PositiveDays,
    AllDays,
}
