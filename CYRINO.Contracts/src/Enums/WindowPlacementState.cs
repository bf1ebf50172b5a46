/*
 * Window placement states; Normal is zero and the default.
 */
namespace CYRINO.Contracts.Enums;

public enum WindowPlacementState
{
    Normal,
    Maximized,
    Fullscreen,
}
