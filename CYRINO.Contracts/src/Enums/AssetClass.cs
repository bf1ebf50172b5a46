/*
 * Instrument asset classes; Undetermined comes first, so it is the default value zero.
 */
namespace CYRINO.Contracts.Enums;

public enum AssetClass
{
    Undetermined,
    Stock,
    Option,
    Future,
    Forex,
    Index,
    Crypto,
    Cfd,
    Commodity,
    Bond,
    Fund,
}
