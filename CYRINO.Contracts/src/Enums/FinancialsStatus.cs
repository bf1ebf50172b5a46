/*
 * Financials availability states; Unavailable is zero, so an unset field reads Unavailable.
 */
namespace CYRINO.Contracts.Enums;

public enum FinancialsStatus
{
    Unavailable,
    Available,
    NotFiled,
    NotApplicable,
}
