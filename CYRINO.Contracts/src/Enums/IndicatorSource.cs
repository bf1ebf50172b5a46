/*
 * Whether an indicator is BuiltIn or from a Script; BuiltIn is zero.
 */
namespace CYRINO.Contracts.Enums;

public enum IndicatorSource
{
    BuiltIn,
    Script,
}
