/*
 * Kinds of news article content; Text is the zero default.
 */
namespace CYRINO.Contracts.Enums;

public enum NewsArticleKind
{
    Text,
    Html,
    Binary,
    Skeleton,
}
