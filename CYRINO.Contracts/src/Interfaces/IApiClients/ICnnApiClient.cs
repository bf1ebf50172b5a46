using CYRINO.Contracts.Dtos.FearGreed;

namespace CYRINO.Contracts.Interfaces.IApiClients;

// One call to LT.Api (HttpApiClient): CNN's Fear & Greed index, read from whichever
// LT.RestApiHosting instance is running. The value isn't streamed, so a desktop timer is all
// the caller needs.
public interface ICnnApiClient
{
    // null on a calendar day without a published value (weekend, holiday). Throws
    // NewsSourceException when the hosting instance or CNN can't be reached this cycle.
    Task<FearGreedDto?> GetFearGreedAsync(DateOnly? from = null, CancellationToken cancellationToken = default);
}
