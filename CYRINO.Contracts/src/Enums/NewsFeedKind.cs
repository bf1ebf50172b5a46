/*
 * News feed kinds, Rss or Sec; Rss is the zero default.
 */
namespace CYRINO.Contracts.Enums;

public enum NewsFeedKind
{
    Rss,
    Sec,
}
