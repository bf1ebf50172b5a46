/*
 * Progress of a browser focus: none, searching, applied or missing.
 */
namespace CYRINO.Contracts.Enums;

public enum BrowserFocusState
{
    None,
    Searching,
    Applied,
    Missing,
}
