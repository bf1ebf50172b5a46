/*
 * Fear and greed bands, ordered from ExtremeFear (0) to ExtremeGreed (4).
 */
namespace CYRINO.Contracts.Enums;

public enum FearGreedBand
{
    ExtremeFear,
    Fear,
    Neutral,
    Greed,
    ExtremeGreed,
}
