/*
 * Option quote columns; Bid is zero and the default.
 */
namespace CYRINO.Contracts.Enums;

public enum OptionQuoteColumn
{
    Bid,
    Ask,
    Last,
    Volume,
}
