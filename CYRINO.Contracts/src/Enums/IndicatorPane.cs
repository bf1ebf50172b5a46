/*
 * Panes an indicator can draw in; Chart is the zero default.
 */
namespace CYRINO.Contracts.Enums;

public enum IndicatorPane
{
    Chart,
    Volume,
    Separate,
}
