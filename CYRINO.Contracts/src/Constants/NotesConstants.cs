/*
 * Holds a single one-second span, set at type initialization.
 */
namespace CYRINO.Contracts.Constants;

public static class NotesConstants
{
    public static readonly TimeSpan SaveDebounce = TimeSpan.FromSeconds(1);
}
