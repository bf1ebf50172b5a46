/*
 * Gives one account's total value on a date, in a named currency.
 */
using System;

namespace CYRINO.Contracts.Dtos.Flex;

public class FlexNavDto
{
    public string Account { get; set; } = string.Empty;
    public DateOnly Date { get; set; }
    public decimal Total { get; set; }
    public string Currency { get; set; } = string.Empty;
}
