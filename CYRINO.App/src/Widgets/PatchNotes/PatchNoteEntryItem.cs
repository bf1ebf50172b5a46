using CYRINO.Contracts.Dtos.PatchNotes;

namespace CYRINO.App.Widgets.PatchNotes;

/// <summary>One change under a release, with the pull request it came from shown as its own reference.</summary>
public record PatchNoteEntryItem
{
    public PatchNoteEntryItem(PatchNoteEntryDto entry)
    {
        Text = entry.Text;
        // A change without a number shows no reference; one numbered 42 shows "#42".
        PullRequestText = entry.PullRequestNumber is { } number ? $"#{number}" : null;
    }

    public string Text { get; }

    public string? PullRequestText { get; }
}
