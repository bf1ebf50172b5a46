using CYRINO.Contracts.Dtos.Heatmap;
using CYRINO.Contracts.Enums;

namespace CYRINO.Contracts.Interfaces.IManagers;

/// <summary>
/// Heatmap load and live watch. WatchAsync expects the list LoadStocksAsync returned.
/// </summary>
public interface IHeatmapManager
{
    /// <summary>
    /// One pass over a universe: enumeration, then every name's previous close
    /// and its float off the endpoint's fundamentals XML. <paramref name="progress"/>
    /// reports quoted/named part-phases so the page can run a dual bar.
    /// </summary>
    Task<IReadOnlyList<HeatmapStockDto>> LoadStocksAsync(HeatmapUniverse universe, IProgress<HeatmapProgressDto>? progress = null, CancellationToken cancellationToken = default);

    /// <summary>
    /// Live last prices per stock until the caller stops listening — one lightweight
    /// snapshot stream per name, no Greeks model, at most one round of 100 per pass.
    /// <paramref name="lookUpShares"/> is the SP500 setting's "lookup missing shares" hook,
    /// moot here: the lookup already runs at load.
    /// </summary>
    IAsyncEnumerable<HeatmapUpdateDto> WatchAsync(IReadOnlyList<HeatmapStockDto> stocks, bool lookUpShares, CancellationToken cancellationToken = default);
}
