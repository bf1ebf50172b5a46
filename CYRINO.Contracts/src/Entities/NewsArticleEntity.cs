/*
 * A news article body stored under a key, with its kind and an optional URL.
 */
using CYRINO.Contracts.Enums;

namespace CYRINO.Contracts.Entities;

public class NewsArticleEntity
{
    public string Key { get; set; } = string.Empty;
    public NewsArticleKind Kind { get; set; }
    public string Body { get; set; } = string.Empty;
    public string? Url { get; set; }
}
