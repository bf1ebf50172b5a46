/*
 * Footprint bar states; the last four names are aliases, e.g. Live equals Unclassified (2).
 */
namespace CYRINO.Contracts.Enums;

public enum FootprintBarState
{
    Loading,
    Complete,
    Unclassified,
    Failed,
    Ready = Complete,
    Partial = Unclassified,
    Live = Unclassified,
    Unavailable = Failed,
}
