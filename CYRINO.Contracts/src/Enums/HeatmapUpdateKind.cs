/*
 * Heatmap update kinds, from PassStarted through data kinds to PassFinished.
 */
namespace CYRINO.Contracts.Enums;

public enum HeatmapUpdateKind
{
    PassStarted,
    Quote,
    Snapshot,
    MarketCap,
    Shares,
    PassFinished,
}
