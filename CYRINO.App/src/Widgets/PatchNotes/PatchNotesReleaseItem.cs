/*
 * Turns a release DTO into display-ready values. The publish date is formatted through
 * DisplayTimeStore, the page address is parsed, and each entry is wrapped. Equality is written by
 * hand so that two items built from the same release data compare equal, which the view model
 * relies on to skip rebuilding an unchanged list.
 */
using CYRINO.App.Stores;
using CYRINO.Contracts.Dtos.PatchNotes;

namespace CYRINO.App.Widgets.PatchNotes;

/// <summary>One release as the widget renders it: a version, a date, and the changes under it.</summary>
public record PatchNotesReleaseItem
{
    public PatchNotesReleaseItem(PatchNotesReleaseDto release, DisplayTimeStore displayTime)
    {
        Version = release.Version;
        // A release without a publish date shows an empty date rather than null.
        DateText = release.PublishedAt is { } published ? displayTime.Format(published, "d MMM yyyy") : string.Empty;
        IsCurrent = release.IsCurrent;
        // A relative or malformed address gives null, so no page link is offered.
        PageUri = Uri.TryCreate(release.PageUrl, UriKind.Absolute, out var page) ? page : null;
        Entries = release.Entries.Select(x => new PatchNoteEntryItem(x)).ToList();
    }

    public string Version { get; }

    public string DateText { get; }

    public bool IsCurrent { get; }

    public Uri? PageUri { get; }

    public IReadOnlyList<PatchNoteEntryItem> Entries { get; }

    public bool HasNoEntries => Entries.Count == 0;

    /// <summary>
    /// Entries is a List, which compares by reference, so entries are compared one by one using
    /// PatchNoteEntryItem's record equality.
    /// </summary>
    public virtual bool Equals(PatchNotesReleaseItem? other) =>
        other is not null
        && Version == other.Version
        && DateText == other.DateText
        && IsCurrent == other.IsCurrent
        && PageUri == other.PageUri
        && Entries.SequenceEqual(other.Entries);

    /// <summary>
    /// Only some of the compared fields are hashed; equal items still get equal hashes.
    /// </summary>
    public override int GetHashCode() => HashCode.Combine(Version, DateText, IsCurrent);
}
