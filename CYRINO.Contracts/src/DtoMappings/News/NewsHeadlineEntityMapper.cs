/*
 * Maps a news headline DTO to its entity, merging the single Symbol and the Symbols list into one
 * list with no blanks or repeats.
 */
namespace CYRINO.Contracts.DtoMappings.News;
using CYRINO.Contracts.Entities;
using CYRINO.Contracts.Dtos.News;
using DrabeTia.Mapper.Contracts;

public class NewsHeadlineEntityMapper: ILSCoreMapper<NewsHeadlineDto,NewsHeadlineEntity>
{
    public NewsHeadlineEntity ToMapped(NewsHeadlineDto source)
    {
        var symbols = new List<string>();
        // Symbol goes first so that NewsHeadlineDtoMapper reads it back as the headline's Symbol.
        if (source.Symbol.Length > 0) symbols.Add(source.Symbol);
        // The Contains check runs against the list as it grows, so repeats inside Symbols are
        // dropped too. Example: Symbol "A" with Symbols ["B","A","B",""] gives ["A","B"].
        symbols.AddRange(source.Symbols.Where(x => x.Length > 0 && !symbols.Contains(x)));
        // An empty merged list is stored as null, and so is an empty InstrumentKey.
        return new NewsHeadlineEntity()
        { 
            SourceId = source.SourceId, 
            ProviderCode = source.ProviderCode, 
            ArticleId = source.ArticleId, 
            Time = source.Time, 
            Headline = source.Headline, 
            Summary = source.Summary, 
            Url = source.Url, 
            Symbols = symbols.Count == 0 ? null : symbols, 
            ContractId = source.ContractId, 
            Broker = source.Broker, 
            InstrumentKey = string.IsNullOrEmpty(source.InstrumentKey) ? null : source.InstrumentKey, 
            Language = source.Language, 
            Sentiment = source.Sentiment, 
            Confidence = source.Confidence, 
        };
    }
}
