namespace CYRINO.Contracts.Enums;

public enum FootprintBarState
{
    Loading,
    Ready,
    Partial,
    Complete,
    Live,
    Unclassified,
    Unavailable,
    Failed,
}
