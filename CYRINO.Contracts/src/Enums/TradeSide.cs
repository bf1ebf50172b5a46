/*
 * Trade sides, Long or Short; Long is value zero.
 */
namespace CYRINO.Contracts.Enums;

public enum TradeSide
{
    Long,
    Short,
}
