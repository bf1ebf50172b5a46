using CYRINO.Contracts.Dtos.News;

namespace CYRINO.Contracts.Interfaces.IManagers;

/// <summary>
/// The on-device news archive — every live headline, each article's text once it has been
/// read, and the user's saved searches. Headlines append and never rewrite; an article's
/// text is stored by <see cref="NewsHeadlineDto.ArticleId"/> under the <c>headlines.ndjson</c>
/// retention cutoff, and two providers serving one ticker share the file because <c>ArticleId</c>
/// carries no provider part. A UI preference, never broker state — and the searches are the one
/// exception to that: they live in roaming storage.
/// </summary>
public interface INewsArchiveManager
{
    /// <summary>Fires after each live append — the full page of headlines just added.</summary>
    event Action<IReadOnlyList<NewsHeadlineDto>>? HeadlinesAdded;

    /// <summary>Appends and returns the headlines that weren't already archived — re-arrivals still carry today's sentiment, but the stored copy stays frozen at first sight.</summary>
    IReadOnlyList<NewsHeadlineDto> Add(IEnumerable<NewsHeadlineDto> headlines);

    /// <summary>The newest-first pages of the archive; filters within, pagination over the survivors.</summary>
    NewsHeadlinesPageDto GetHeadlines(NewsArchiveQueryDto query);

    /// <summary>The stored copy of an already-read article, or null while it hasn't been read on this device.</summary>
    NewsArticleDto? GetArticle(NewsHeadlineDto headline);

    /// <summary>Stores an article next to its head, where the retention cutoff is honored.</summary>
    void SaveArticle(NewsHeadlineDto headline, NewsArticleDto article);

    /// <summary>The archive's disk footprint — headlines, stored articles, and indexes.</summary>
    long GetSizeBytes();

    /// <summary>
    /// Clear removes the whole archive, saved searches included unless the implementation keeps
    /// them apart.
    /// </summary>
    void Clear();

    /// <summary>Drops what the retention horizon has aged out — headlines on open and upgrade, articles on every store half over the classes' own cap.</summary>
    void ApplyRetention();
}
