/*
 * Contract for trade tapes per conId: append trades for a time range, read ranges for a span,
 * prune by day and byte size, and report the size.
 */
using CYRINO.Contracts.Dtos.Charts;

namespace CYRINO.Contracts.Interfaces.IRepositories;

public interface IFootprintTapeRepository
{
    void Append(int conId, DateTimeOffset from, DateTimeOffset to, IReadOnlyList<FootprintTapeTradeDto> trades);
    IReadOnlyList<FootprintTapeRangeDto> Get(int conId, DateTimeOffset from, DateTimeOffset to);
    void Prune(DateOnly keepFrom, long maxBytes);
    long GetSizeBytes();
}
