using System.Text.RegularExpressions;
using CYRINO.Contracts.Dtos.PatchNotes;
using CYRINO.Contracts.Dtos.Updates;
using CYRINO.Contracts.Entities;
using CYRINO.Contracts.Enums;

namespace CYRINO.Contracts.Helpers;

/// <summary>
/// Pure helpers for the What's-new feature: parsing release notes and converting
/// between cached entities and client DTOs.
/// </summary>
public static partial class PatchNotesHelpers
{
    /// <summary>Splits an exported GitHub Markdown body into its flat list of release "what's changed" entries.</summary>
    public static List<PatchNoteEntryDto> ParseEntries(string? body)
    {
        List<PatchNoteEntryDto> entries = [];

        if (string.IsNullOrWhiteSpace(body))
        {
            return entries;
        }

        bool inNewContributors = false;

        // Splitting on '\n' alone leaves '\r' from CRLF bodies, which Trim then removes.
        foreach (string line in body.Split('\n'))
        {
            string entry = line.Trim();

            if (entry.Length == 0)
            {
                continue;
            }

            // Any heading resets the flag, so only lines under a "New Contributors" heading are
            // skipped.
            if (entry.StartsWith('#'))
            {
                inNewContributors = entry.Contains("New Contributors", StringComparison.OrdinalIgnoreCase);

                continue;
            }

            // The last test drops horizontal rules such as "---" or "***", and empty bullet marks.
            if (inNewContributors
                || entry.StartsWith("**Full Changelog**", StringComparison.Ordinal)
                || entry.StartsWith("<!--", StringComparison.Ordinal)
                || entry.All(x => x is ' ' or '*' or '-' or '_'))
            {
                continue;
            }

            // Only the first leading bullet is removed, so nested markers in the text stay.
            string text = BulletRegex().Replace(entry, string.Empty, 1).Trim();

            if (text.Length == 0)
            {
                continue;
            }

            PatchNoteEntryDto note = new()
            {
                Text = text
            };

            // The "by @user in link" suffix is cut from the text; its link supplies the
            // pull-request number.
            Match author = AuthorSuffixRegex().Match(text);

            if (author.Success)
            {
                note.Text = text[..author.Index].TrimEnd();

                SetPullRequest(note, author.Groups["link"].Value);
            }

            // An entry that was only an author suffix ends up empty and is dropped.
            if (note.Text.Length > 0)
            {
                entries.Add(note);
            }
        }

        return entries;
    }

    /// <summary>GitHub release detail → cache entity.</summary>
    public static PatchNotesReleaseEntity ToEntity(AppReleaseDto release)
    {
        return new PatchNotesReleaseEntity
        {
            Tag = release.Tag,
            PageUrl = release.PageUrl,
            PublishedAt = release.PublishedAt,
            Body = release.Body
        };
    }

    /// <summary>Cached GitHub release → render-ready client DTO for <paramref name="currentVersion"/>.</summary>
    public static PatchNotesReleaseDto ToRelease(PatchNotesReleaseEntity release, string currentVersion)
    {
        string version = UpdateHelpers.NormalizeVersion(release.Tag);

        return new PatchNotesReleaseDto
        {
            Version = version,
            PageUrl = GetPageUrl(release.PageUrl),
            PublishedAt = release.PublishedAt,
            IsCurrent = UpdateHelpers.Compare(version, currentVersion) == 0,
            Entries = ParseEntries(release.Body)
        };
    }

    /// <summary>Assembles the client DTO from cached releases and request state.</summary>
    public static PatchNotesStatusDto CreateStatus(
        PatchNotesState state,
        string currentVersion,
        PatchNotesStateEntity cache,
        string? error = null
    )
    {
        return new PatchNotesStatusDto
        {
            State = state,
            CurrentVersion = currentVersion,
            FetchedAt = cache.FetchedAt,
            Error = error,
            Releases = cache.Releases
                .Select(x => ToRelease(x, currentVersion))
                .OrderByDescending(x => x.PublishedAt ?? DateTimeOffset.MinValue)
                .ToList()
        };
    }

    /// <summary>
    /// True when the version went live since the user was last shown the notes (and the
    /// user has been shown them before). A dev build is never "new".
    /// </summary>
    public static bool IsNewVersion(string? lastSeenVersion, string currentVersion)
    {
        return lastSeenVersion is not null
            && !UpdateHelpers.IsDevVersion(currentVersion)
            && UpdateHelpers.IsNewer(currentVersion, lastSeenVersion);
    }

    /// <summary>Replaces GitHub page links with the app's download page; other links pass through.</summary>
    public static string GetPageUrl(string? pageUrl)
    {
        // Subdomains count as well, but a host merely ending in "github.com" without the dot does
        // not.
        if (Uri.TryCreate(pageUrl, UriKind.Absolute, out Uri? uri)
            && (uri.Host.Equals("github.com", StringComparison.OrdinalIgnoreCase)
                || uri.Host.EndsWith(".github.com", StringComparison.OrdinalIgnoreCase)))
        {
            return "https://app-downloads.example/download/";
        }

        // A null or relative input is returned unchanged, so null passes through despite the
        // non-null return type.
        return pageUrl!;
    }

    /// <summary>Sets the PR number from an entry's link, either a pull-request URL or a bare "#number".</summary>
    private static void SetPullRequest(PatchNoteEntryDto entry, string link)
    {
        Match pull = PullUrlRegex().Match(link);

        if (!pull.Success)
        {
            pull = PullNumberRegex().Match(link);
        }

        if (pull.Success)
        {
            // Digits-only captures can still exceed int range, which makes int.Parse throw.
            entry.PullRequestNumber = int.Parse(pull.Groups["number"].Value);
        }
    }

    [GeneratedRegex(@"^[*+-]\s+")]
    private static partial Regex BulletRegex();

    /// <summary>
    /// Anchored at the end, so only a trailing attribution matches; login characters include dots,
    /// hyphens and brackets.
    /// </summary>
    [GeneratedRegex(@"\s+by\s+@[\w.\-\[\]]+\s+in\s+(?<link>\S+)$")]
    private static partial Regex AuthorSuffixRegex();

    [GeneratedRegex(@"^https?://\S+/pull/(?<number>\d+)/?$")]
    private static partial Regex PullUrlRegex();

    [GeneratedRegex(@"^#(?<number>\d+)$")]
    private static partial Regex PullNumberRegex();
}
