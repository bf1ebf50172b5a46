using IBKR.Net;
using DrabeTia.Mapper.Contracts;
using CYRINO.Contracts.Dtos.News;
using CYRINO.Contracts.Helpers;

namespace CYRINO.Ibkr.DtoMappings.News;

/// <summary>
/// Maps an IBKR <c>tickNews</c> headline to the client <see cref="NewsHeadlineDto"/>: the time is
/// converted to UTC, the headline is trimmed, and the sentiment fields are parsed from the
/// <c>extraData</c> blob.
/// </summary>
public class NewsHeadlineDtoMapper : ILSCoreMapper<NewsHeadline, NewsHeadlineDto>
{
    /// <summary>
    /// Maps a provider headline to its DTO, converting the timestamp to UTC, trimming the headline,
    /// and parsing any sentiment metadata.
    /// </summary>
    /// <param name="source">The provider headline.</param>
    /// <returns>The mapped DTO.</returns>
    public NewsHeadlineDto ToMapped(NewsHeadline source)
    {
        // IBKR's extraData carries the sentiment fields.
        NewsExtraDataDto extra = NewsHelpers.ParseExtraData(source.ExtraData);

        // Headline.Trim() throws when the provider sends a null headline. Language, sentiment and
        // confidence come only from the parsed extraData, never from the headline.
        return new NewsHeadlineDto
        {
            ProviderCode = source.ProviderCode,
            ArticleId = source.ArticleId,
            Time = source.Time.ToUniversalTime(),
            Headline = source.Headline.Trim(),
            Language = extra.Language,
            Sentiment = extra.Sentiment,
            Confidence = extra.Confidence
        };
    }
}
