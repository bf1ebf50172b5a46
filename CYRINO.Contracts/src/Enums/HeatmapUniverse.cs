/*
 * Heatmap universes; Sp500 is the single member and the default.
 */
namespace CYRINO.Contracts.Enums;

public enum HeatmapUniverse
{
    Sp500,
}
