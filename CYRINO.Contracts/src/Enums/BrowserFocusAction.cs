/*
 * Focus change to make on a browser: none, apply or clear.
 */
namespace CYRINO.Contracts.Enums;

public enum BrowserFocusAction
{
    None,
    Apply,
    Clear,
}
