/*
 * Link groups: None (0) followed by ten colors, Red through White.
 */
namespace CYRINO.Contracts.Enums;

public enum LinkGroup
{
    None,
    Red,
    Green,
    Blue,
    Yellow,
    Orange,
    Purple,
    Cyan,
    Pink,
    Lime,
    White,
}
