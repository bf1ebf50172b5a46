/*
 * Bit flags for optional quote data; combine them, e.g. AverageVolume | OpenInterest is 9.
 */
namespace CYRINO.Contracts.Enums;

[Flags]
public enum QuoteExtras
{
    None = 0,
    AverageVolume = 1,
    VolumeRate = 2,
    OptionImpliedVolatility = 4,
    OpenInterest = 8,
}
