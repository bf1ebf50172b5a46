/*
 * Impact levels of economic events, plus Holiday; None is zero.
 */
namespace CYRINO.Contracts.Enums;

public enum EconomicImpact
{
    None,
    Low,
    Medium,
    High,
    Holiday,
}
