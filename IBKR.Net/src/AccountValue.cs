/*
 * Immutable record holding one tagged account value as text, with its currency.
 */
namespace IBKR.Net;

public sealed record AccountValue(string Account, string Tag, string Value, string Currency);
