/*
 * Direction of a cash movement; transfers are kept apart from deposits and withdrawals.
 */
namespace CYRINO.Contracts.Enums;

public enum CashMovementKind
{
    Deposit,
    Withdrawal,
    TransferIn,
    TransferOut,
}
