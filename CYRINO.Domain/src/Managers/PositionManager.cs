/*
 * Reads open positions from the broker client, either as a one-off sorted list or as a live
 * stream. While a stream runs, it keeps a per-account snapshot in the snapshot cache. After every
 * update the stream rebuilds that account's list, so GetPositionsSnapshot can answer without
 * calling the broker. Each account's entry is flushed when the stream ends. PnL updates are passed
 * through with every money field run through Clean.
 */
using CYRINO.Contracts.Dtos.Cache;
using CYRINO.Contracts.Dtos.Positions;
using CYRINO.Contracts.Enums;
using CYRINO.Contracts.Helpers;
using CYRINO.Contracts.Interfaces.IApiClients;
using CYRINO.Contracts.Interfaces.IManagers;

namespace CYRINO.Domain.Managers;

public class PositionManager : IPositionManager
{
    private IBrokerClient _brokerClient;
    private ISnapshotCacheManager _snapshotCacheManager;

    public PositionManager(IBrokerClient brokerClient, ISnapshotCacheManager snapshotCacheManager)
    {
        _brokerClient = brokerClient;
        _snapshotCacheManager = snapshotCacheManager;
    }

    public async Task<IReadOnlyList<PositionDto>> GetPositionsAsync(
        CancellationToken cancellationToken = default)
    {
        // Returns an empty list instead of calling the broker while disconnected.
        if (!_brokerClient.IsConnected)
            return [];

        var positions = await _brokerClient.GetPositionsAsync(cancellationToken);

        // Zero-quantity rows are dropped, and sorting by account then symbol gives a stable order.
        return positions
            .Where(x => x.Quantity != 0)
            .OrderBy(x => x.Account)
            .ThenBy(x => x.Symbol)
            .ToList();
    }

    public async IAsyncEnumerable<PositionDto> SubscribePositionsAsync(
        [System.Runtime.CompilerServices.EnumeratorCancellation] CancellationToken cancellationToken = default)
    {
        // Holds the latest row per position key; a zero quantity removes the key, so the map only
        // ever contains non-zero positions.
        var map = new Dictionary<string, PositionDto>();
        var touchedAccounts = new HashSet<string>();
        try
        {
            await foreach (var position in _brokerClient.SubscribePositionsAsync(cancellationToken))
            {
                var key = position.GetKey();
                if (position.Quantity == 0)
                    map.Remove(key);
                else
                    map[key] = position;

                touchedAccounts.Add(position.Account);

                // Saved before the yield, so the account's cache entry already reflects this
                // update when the consumer receives it; only the rows of the updated account are
                // written.
                _snapshotCacheManager.Save(
                    CacheType.Snapshots,
                    CacheHelpers.GetAccountKey("positions", position.Account),
                    map.Values.Where(x => x.Account == position.Account).ToList());

                // Every update is yielded, including zero-quantity ones that were just removed
                // from the map.
                yield return position;
            }
        }
        finally
        {
            // Drop account-scoped entries when the subscription ends so stale
            // rows from an old session can never leak into the new one.
            foreach (var account in touchedAccounts)
                _snapshotCacheManager.Flush(CacheType.Snapshots, CacheHelpers.GetAccountKey("positions", account));
        }
    }

    /// <summary>
    /// Returns whatever list the stream last saved for the account; once a stream ends, its finally
    /// block has flushed that entry.
    /// </summary>
    public CachedDto<IReadOnlyList<PositionDto>> GetPositionsSnapshot(string account) =>
        _snapshotCacheManager.GetStale<IReadOnlyList<PositionDto>>(CacheType.Snapshots, CacheHelpers.GetAccountKey("positions", account));

    public async IAsyncEnumerable<PositionPnlDto> SubscribePnlAsync(
        PositionDto position,
        [System.Runtime.CompilerServices.EnumeratorCancellation] CancellationToken cancellationToken = default)
    {
        await foreach (var dto in _brokerClient.SubscribePositionPnlAsync(position, cancellationToken))
            yield return new PositionPnlDto
            {
                Position = dto.Position,
                DailyPnl = dto.DailyPnl.Clean(),
                UnrealizedPnl = dto.UnrealizedPnl.Clean(),
                RealizedPnl = dto.RealizedPnl.Clean(),
                MarketValue = dto.MarketValue.Clean(),
            };
    }
}
