/*
 * Sources that earnings data can come from; SecResults is the zero default.
 */
namespace CYRINO.Contracts.Enums;

public enum EarningsDataSource
{
    SecResults,
    YahooResults,
    NasdaqResults,
    YahooHistory,
}
