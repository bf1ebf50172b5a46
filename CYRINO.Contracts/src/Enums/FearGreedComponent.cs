/*
 * Seven fear and greed component kinds; Momentum is the zero default.
 */
namespace CYRINO.Contracts.Enums;

public enum FearGreedComponent
{
    Momentum,
    StockPriceStrength,
    Breadth,
    PutCallOptions,
    JunkBonds,
    Volatility,
    SafeHaven,
}
