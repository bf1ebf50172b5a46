/*
 * Order time-in-force choices; Day is zero, the default.
 */
namespace CYRINO.Contracts.Enums;

public enum TimeInForce
{
    Day,
    Gtc,
    Ioc,
    Gtd,
    Fok,
}
