/*
 * One cash movement of an account, with an exact time and a decimal Amount, unlike the
 * date-and-double CashMovementDto.
 */
using CYRINO.Contracts.Enums;

namespace CYRINO.Contracts.Dtos.Account;

public class AccountCashMovementDto
{
    public string Id { get; set; } = string.Empty;
    public DateTimeOffset Time { get; set; }
    public decimal Amount { get; set; }
    public CashMovementKind Kind { get; set; }
    public string Description { get; set; } = string.Empty;
}
