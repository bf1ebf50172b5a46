/*
 * Kinds of X errors, from Network to ApiChanged.
 */
namespace CYRINO.Contracts.Enums;

public enum XErrorKind
{
    Network,
    RateLimited,
    SessionExpired,
    Locked,
    NotFound,
    Protected,
    ApiChanged,
}
