/*
 * Keeps the fetched release notes, when they were fetched, and the last-seen version.
 */
namespace CYRINO.Contracts.Entities;

public class PatchNotesStateEntity
{
    public DateTimeOffset? FetchedAt { get; set; }

    public string? LastSeenVersion { get; set; }

    public List<PatchNotesReleaseEntity> Releases { get; set; } = [];
}
