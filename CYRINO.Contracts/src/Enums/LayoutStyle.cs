/*
 * Layout styles, Cards or Flush; Cards is the zero default.
 */
namespace CYRINO.Contracts.Enums;

public enum LayoutStyle
{
    Cards,
    Flush,
}
