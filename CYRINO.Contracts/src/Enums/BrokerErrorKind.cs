/*
 * Broker error categories; Unknown is zero and so the default.
 */
namespace CYRINO.Contracts.Enums;

public enum BrokerErrorKind
{
    Unknown,
    NotConnected,
    Rejected,
    UnknownInstrument,
    NoFreeLine,
    NotSubscribed,
    LimitReached,
    RateLimited,
    Auth,
}
