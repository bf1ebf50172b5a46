/*
 * License states; Unlicensed is zero, the value of an unset field.
 */
namespace CYRINO.Contracts.Enums;

public enum LicenseState
{
    Unlicensed,
    Active,
    GracePeriod,
    Expired,
    Revoked,
    Disabled,
}
