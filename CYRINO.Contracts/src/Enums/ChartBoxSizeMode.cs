/*
 * How box size is set: by ATR, as a fixed value, or as a percent.
 */
namespace CYRINO.Contracts.Enums;

public enum ChartBoxSizeMode
{
    Atr,
    Fixed,
    Percent,
}
