/*
 * Split orientations, Horizontal (0) or Vertical (1).
 */
namespace CYRINO.Contracts.Enums;

public enum SplitOrientation
{
    Horizontal,
    Vertical,
}
