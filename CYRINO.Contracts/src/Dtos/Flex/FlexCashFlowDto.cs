/*
 * One cash flow row from a Flex report, with the same amount, currency and kind fields as
 * CashMovementDto, plus its account and transaction id.
 */
using CYRINO.Contracts.Enums;

namespace CYRINO.Contracts.Dtos.Flex;

public class FlexCashFlowDto
{
    public string Account { get; set; } = string.Empty;
    public DateOnly Date { get; set; }
    public string TransactionId { get; set; } = string.Empty;
    public CashMovementKind Kind { get; set; }
    public double Amount { get; set; }
    public double AmountInCurrency { get; set; }
    public string Currency { get; set; } = string.Empty;
    public string Description { get; set; } = string.Empty;
}
