/*
 * Outcomes of a license check: Granted (0) and nine other outcomes.
 */
namespace CYRINO.Contracts.Enums;

public enum LicenseCheckOutcome
{
    Granted,
    NotFound,
    Expired,
    Revoked,
    Disabled,
    Unreachable,
    ActivationLimitReached,
    NotPermitted,
    Rejected,
    NotActivated,
}
