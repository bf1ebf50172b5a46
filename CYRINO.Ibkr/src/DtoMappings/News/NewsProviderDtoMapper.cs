using IBKR.Net;
using DrabeTia.Mapper.Contracts;
using CYRINO.Contracts.Dtos.News;

namespace CYRINO.Ibkr.DtoMappings.News;

/// <summary>
/// Maps <see cref="NewsProvider"/> to the client DTO.
/// </summary>
public class NewsProviderDtoMapper : ILSCoreMapper<NewsProvider, NewsProviderDto>
{
    /// <summary>
    /// Maps a provider entry to its DTO.
    /// </summary>
    /// <param name="source">The provider entry.</param>
    /// <returns>The mapped DTO.</returns>
    public NewsProviderDto ToMapped(NewsProvider source)
    {
        // Code and name are copied as they are, with no trimming or defaulting.
        return new NewsProviderDto
        {
            Code = source.Code,
            Name = source.Name
        };
    }
}
