/*
 * Trading modes, Live or Paper; Live is value zero.
 */
namespace CYRINO.Contracts.Enums;

public enum TradingMode
{
    Live,
    Paper,
}
