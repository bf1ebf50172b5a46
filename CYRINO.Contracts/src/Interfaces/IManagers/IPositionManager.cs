/*
 * Contract for positions: a one-off async list, an async stream of positions, a cached snapshot
 * per account, and a profit-and-loss stream for one given position.
 */
using CYRINO.Contracts.Dtos.Cache;
using CYRINO.Contracts.Dtos.Positions;

namespace CYRINO.Contracts.Interfaces.IManagers;

public interface IPositionManager
{
    Task<IReadOnlyList<PositionDto>> GetPositionsAsync(CancellationToken cancellationToken = default);
    IAsyncEnumerable<PositionDto> SubscribePositionsAsync(CancellationToken cancellationToken = default);
    CachedDto<IReadOnlyList<PositionDto>> GetPositionsSnapshot(string account);
    IAsyncEnumerable<PositionPnlDto> SubscribePnlAsync(PositionDto position, CancellationToken cancellationToken = default);
}
