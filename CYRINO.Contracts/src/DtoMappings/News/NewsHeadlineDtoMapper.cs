/*
 * Maps a stored news headline to its DTO and fills the single Symbol field from the entity's
 * symbol list.
 */
namespace CYRINO.Contracts.DtoMappings.News;
using CYRINO.Contracts.Entities;
using CYRINO.Contracts.Dtos.News;
using DrabeTia.Mapper.Contracts;

public class NewsHeadlineDtoMapper: ILSCoreMapper<NewsHeadlineEntity,NewsHeadlineDto>
{
    public NewsHeadlineDto ToMapped(NewsHeadlineEntity source)
    {
        // Symbol is the first entry of Symbols, or an empty string when the list is null or empty.
        // Symbols becomes a new list, empty when null. Example: ["AAPL","MSFT"] gives Symbol
        // "AAPL" and both entries in Symbols.
        return new NewsHeadlineDto()
        { 
            SourceId = source.SourceId, 
            ProviderCode = source.ProviderCode, 
            ArticleId = source.ArticleId, 
            Time = source.Time, 
            Headline = source.Headline, 
            Summary = source.Summary, 
            Url = source.Url, 
            Symbol = source.Symbols?.FirstOrDefault() ?? string.Empty, 
            Symbols = source.Symbols is { } symbols ? [.. symbols] : [], 
            ContractId = source.ContractId, 
            Broker = source.Broker, 
            InstrumentKey = source.InstrumentKey ?? string.Empty, 
            Language = source.Language, 
            Sentiment = source.Sentiment, 
            Confidence = source.Confidence, 
        };
    }
}
