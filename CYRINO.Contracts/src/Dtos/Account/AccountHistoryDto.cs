namespace CYRINO.Contracts.Dtos.Account;

// One bridge read of an account's recorded history, oldest first.
public class AccountHistoryDto
{
    /// <summary>
    /// Balances and cash movements are separate lists, so a deposit shows as a cash movement rather
    /// than as profit on the balance curve.
    /// </summary>
    public string Account { get; set; } = string.Empty;
    public string Currency { get; set; } = string.Empty;
    public IReadOnlyList<AccountBalancePointDto> Balances { get; set; } = [];
    public IReadOnlyList<AccountCashMovementDto> CashMovements { get; set; } = [];
}
