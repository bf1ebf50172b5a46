using CYRINO.Contracts.Enums;

namespace CYRINO.Contracts.Dtos.AccountPerformance;

// One deposit, withdrawal or transfer; Amount is in the base currency, AmountInCurrency in Currency.
public class CashMovementDto
{
    public DateOnly Date { get; set; }
    public CashMovementKind Kind { get; set; }
    public double Amount { get; set; }
    public double AmountInCurrency { get; set; }
    public string Currency { get; set; } = string.Empty;
    public string Description { get; set; } = string.Empty;
}
