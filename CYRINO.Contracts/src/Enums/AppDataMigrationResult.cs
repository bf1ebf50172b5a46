/*
 * Outcome of moving app data: nothing to move, moved, or failed.
 */
namespace CYRINO.Contracts.Enums;

public enum AppDataMigrationResult
{
    NotNeeded,
    Moved,
    Failed,
}
