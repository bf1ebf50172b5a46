/*
 * Contract for a news archive kept by day: list days, read or append headlines and articles,
 * delete a day, report the size in bytes and clear it all.
 */
using CYRINO.Contracts.Entities;

namespace CYRINO.Contracts.Interfaces.IRepositories;

public interface INewsArchiveRepository
{
    IReadOnlyList<DateOnly> GetDays();
    IReadOnlyList<NewsHeadlineEntity> GetHeadlines(DateOnly day);
    void AppendHeadlines(DateOnly day, IReadOnlyList<NewsHeadlineEntity> headlines);
    IReadOnlyList<NewsArticleEntity> GetArticles(DateOnly day);
    void AppendArticle(DateOnly day, NewsArticleEntity article);
    void DeleteDay(DateOnly day);
    long GetSizeBytes();
    void Clear();
}
