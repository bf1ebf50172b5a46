/*
 * Footprint trade sides; Ask and Bid share values 1 and 2 with Buy and Sell.
 */
namespace CYRINO.Contracts.Enums;

public enum FootprintSide
{
    Unknown = 0,
    Buy = 1,
    Sell = 2,
    Ask = Buy,
    Bid = Sell,
}
