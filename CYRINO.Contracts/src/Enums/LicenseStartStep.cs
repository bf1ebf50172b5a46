/*
 * Steps a license start can end in; Ready is zero.
 */
namespace CYRINO.Contracts.Enums;

public enum LicenseStartStep
{
    Ready,
    LogIn,
    Unreachable,
    NoLicense,
    Failed,
}
