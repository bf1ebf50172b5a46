/*
 * Which price series bars are built from: trades or midpoint.
 */
namespace CYRINO.Contracts.Enums;

public enum BarSource
{
    Trades,
    Midpoint,
}
