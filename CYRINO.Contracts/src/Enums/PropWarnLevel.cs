/*
 * Prop warning levels, rising from None (0) to Breach (4).
 */
namespace CYRINO.Contracts.Enums;

public enum PropWarnLevel
{
    None,
    Notice,
    Warning,
    Critical,
    Breach,
}
