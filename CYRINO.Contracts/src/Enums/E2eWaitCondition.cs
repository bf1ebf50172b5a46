/*
 * Conditions an E2e wait can check for; Exists is the zero default.
 */
namespace CYRINO.Contracts.Enums;

public enum E2eWaitCondition
{
    Exists,
    Visible,
    Enabled,
    Gone,
}
