/*
 * Patch notes loading states, starting at Idle (0).
 */
namespace CYRINO.Contracts.Enums;

public enum PatchNotesState
{
    Idle,
    Loading,
    Loaded,
    Failed,
}
