/*
 * Splits a requested history range into week-long windows the protocol accepts, and maps cTrader
 * balance-change records and closing deals to balance points and signed cash movements. Each money
 * value is scaled by the digit count carried on the record when it has one, falling back to the
 * account-wide count the caller passes. A balance-change type that GetKind leaves unclassified
 * still yields a balance point from ToBalance but no movement from ToMovement.
 */
using CYRINO.Contracts.Dtos.Account;
using CYRINO.Contracts.Enums;
using System.Globalization;

namespace CYRINO.Ctrader.DtoMappings;

internal static class CtraderAccountHistory
{
    /// <summary>The protocol rejects date ranges wider than a week.</summary>
    public static readonly TimeSpan Window = TimeSpan.FromDays(7);

    public static IReadOnlyList<(DateTimeOffset From, DateTimeOffset To)> GetWindows(
        DateTimeOffset from,
        DateTimeOffset to)
    {
        var windows = new List<(DateTimeOffset, DateTimeOffset)>();
        // Windows are back to back and cover from..to exactly: day 0 to day 17 gives 0–7, 7–14 and
        // 14–17; when from is not before to, the list is empty.
        for (DateTimeOffset start = from; start < to; start += Window)
        {
            // Only the last window can be shorter, because it is clipped to the requested end.
            DateTimeOffset end = start + Window < to ? start + Window : to;
            windows.Add((start, end));
        }

        return windows;
    }

    /// <summary>
    /// Any other balance-change type maps to null, which makes ToMovement skip the record.
    /// </summary>
    public static CashMovementKind? GetKind(ProtoOAChangeBalanceType type) => type switch
    {
        ProtoOAChangeBalanceType.BalanceDeposit => CashMovementKind.Deposit,
        ProtoOAChangeBalanceType.BalanceWithdraw => CashMovementKind.Withdrawal,
        ProtoOAChangeBalanceType.BalanceDepositToSubaccount or
            ProtoOAChangeBalanceType.BalanceDepositFromSubaccount or
            ProtoOAChangeBalanceType.BalanceDepositTransfer => CashMovementKind.TransferIn,
        ProtoOAChangeBalanceType.BalanceWithdrawForSubaccount or
            ProtoOAChangeBalanceType.BalanceWithdrawFromSubaccount or
            ProtoOAChangeBalanceType.BalanceWithdrawTransfer => CashMovementKind.TransferOut,
        _ => null
    };

    public static AccountBalancePointDto ToBalance(ProtoOADepositWithdraw cash, uint moneyDigits)
    {
        uint digits = cash.HasMoneyDigits ? cash.MoneyDigits : moneyDigits;
        return new AccountBalancePointDto
        {
            Time = CtraderUnits.FromMilliseconds(cash.ChangeBalanceTimestamp),
            Balance = CtraderUnits.ToMoney(cash.Balance, digits)
        };
    }

    public static AccountCashMovementDto? ToMovement(ProtoOADepositWithdraw cash, uint moneyDigits)
    {
        if (GetKind(cash.OperationType) is not CashMovementKind kind) return null;

        uint digits = cash.HasMoneyDigits ? cash.MoneyDigits : moneyDigits;
        // The sign is taken from the kind rather than from Delta, so withdrawals and outgoing
        // transfers always come out negative and the rest positive.
        decimal amount = Math.Abs(CtraderUnits.ToMoney(cash.Delta, digits));

        // The description uses the external note when present, otherwise the kind's name.
        return new AccountCashMovementDto
        {
            Id = cash.BalanceHistoryId.ToString(CultureInfo.InvariantCulture),
            Time = CtraderUnits.FromMilliseconds(cash.ChangeBalanceTimestamp),
            Amount = kind is CashMovementKind.Withdrawal or CashMovementKind.TransferOut
                ? -amount
                : amount,
            Kind = kind,
            Description = cash.HasExternalNote ? cash.ExternalNote : kind.ToString()
        };
    }

    /// <summary>
    /// The balance a closing deal leaves behind; null for a deal that closes nothing.
    /// </summary>
    public static AccountBalancePointDto? ToBalance(ProtoOADeal deal, uint moneyDigits)
    {
        ProtoOAClosePositionDetail? detail = deal.ClosePositionDetail;
        if (detail is null) return null;

        uint digits = detail.HasMoneyDigits ? detail.MoneyDigits : moneyDigits;
        return new AccountBalancePointDto
        {
            Time = CtraderUnits.FromMilliseconds(deal.ExecutionTimestamp),
            Balance = CtraderUnits.ToMoney(detail.Balance, digits)
        };
    }
}
