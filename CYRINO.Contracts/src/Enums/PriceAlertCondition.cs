/*
 * Price alert conditions: crossing up (0) or crossing down (1).
 */
namespace CYRINO.Contracts.Enums;

public enum PriceAlertCondition
{
    CrossingUp,
    CrossingDown,
}
