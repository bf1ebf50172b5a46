/*
 * Prop max loss modes; Static is zero and the default.
 */
namespace CYRINO.Contracts.Enums;

public enum PropMaxLossMode
{
    Static,
    EndOfDayTrailing,
    IntradayTrailing,
}
