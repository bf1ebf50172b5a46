/*
 * X connection states; NotConnected is zero, the default.
 */
namespace CYRINO.Contracts.Enums;

public enum XConnectionState
{
    NotConnected,
    Connected,
    RateLimited,
    SessionExpired,
    Locked,
    ApiChanged,
    Unreachable,
}
