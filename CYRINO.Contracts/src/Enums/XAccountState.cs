/*
 * States an X account can be in; New is zero.
 */
namespace CYRINO.Contracts.Enums;

public enum XAccountState
{
    New,
    Active,
    Paused,
    RateLimited,
    NotFound,
    Protected,
    Error,
}
