using CYRINO.Contracts.Dtos.FearGreed;

namespace CYRINO.Contracts.Interfaces.IManagers;

/// <summary>
/// The fear/greed index, either read from CNN's feed or computed locally.
/// </summary>
public interface IFearGreedManager
{
    /// <summary>CNN's composite as currently published — the feed's latest reading, not a close, because the score moves with the trading day.</summary>
    Task<FearGreedDto> LoadCnnAsync(CancellationToken cancellationToken = default);

    /// <summary>
    /// Loads the history that Compute and WatchPricesAsync both take, so that history is loaded
    /// once and shared.
    /// </summary>
    Task<FearGreedHistoryDto> LoadHistoryAsync(CancellationToken cancellationToken = default);

    /// <summary>The index as of the history's last completed trading day, against <paramref name="lastPrices"/> marked last.</summary>
    FearGreedDto Compute(FearGreedHistoryDto history, IReadOnlyDictionary<string, double> lastPrices);

    /// <summary>Per-instrument mark-to-market moves as watched ticks arrive — the recomputation triggers.</summary>
    IAsyncEnumerable<FearGreedPriceDto> WatchPricesAsync(FearGreedHistoryDto history, CancellationToken cancellationToken = default);
}
