namespace CYRINO.Contracts.Enums;

public enum XConnectionState
{
    NotConnected,
    NoSession,
    Connected,
    RateLimited,
    SessionExpired,
    Locked,
    ApiChanged,
    Unreachable,
}
