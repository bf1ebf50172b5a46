using IBKR.Net;
using DrabeTia.Mapper.Contracts;
using CYRINO.Contracts.Dtos.News;
using CYRINO.Contracts.Enums;
using CYRINO.Contracts.Helpers;

namespace CYRINO.Ibkr.DtoMappings.News;

/// <summary>
/// Maps <see cref="NewsArticle"/> to the client DTO, stamping the content
/// <see cref="NewsArticleKind"/>: an <see cref="IBKR.Net.NewsArticleType.Binary"/> article is
/// marked <see cref="NewsArticleKind.Binary"/>; any other body is classified by its text.
/// The body is passed through unchanged.
/// </summary>
public class NewsArticleDtoMapper : ILSCoreMapper<NewsArticle, NewsArticleDto>
{
    /// <summary>
    /// Maps a provider article to its DTO.
    /// </summary>
    /// <param name="source">The provider article.</param>
    /// <returns>The mapped DTO.</returns>
    public NewsArticleDto ToMapped(NewsArticle source)
    {
        // Only Binary is taken from the provider type; every other type falls back to
        // classifying the text itself, so two articles of the same provider type can get different
        // kinds.
        return new NewsArticleDto
        {
            Kind = source.Type == NewsArticleType.Binary
                ? NewsArticleKind.Binary
                : NewsHelpers.GetTextKind(source.Text),
            Body = source.Text
        };
    }
}
