/*
 * Bit flags for news source capabilities; combine with |, and All sets all five bits, 31.
 */
namespace CYRINO.Contracts.Enums;

[Flags]
public enum NewsSourceCapabilities
{
    None = 0,
    Live = 1,
    History = 2,
    BySymbol = 4,
    BroadTape = 8,
    Articles = 16,
    All = Live | History | BySymbol | BroadTape | Articles,
}
