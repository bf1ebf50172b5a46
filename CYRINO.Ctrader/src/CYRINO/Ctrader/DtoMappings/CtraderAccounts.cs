using CYRINO.Contracts.Dtos.Account;
using CYRINO.Contracts.Dtos.Contracts;
using CYRINO.Contracts.Dtos.Positions;

namespace CYRINO.Ctrader.DtoMappings;

/// <summary>A copy of the account state: its values and its open positions.</summary>
public sealed record CtraderAccountSnapshot(
    IReadOnlyList<AccountValueDto> Values, IReadOnlyDictionary<long, CtraderPositionState> Positions);

/// <summary>One open position as the account state holds it.</summary>
public sealed record CtraderPositionState(decimal? UsedMargin);

public static class CtraderAccounts
{
    public static IReadOnlyList<AccountValueDto> ToValues(CtraderAccountSnapshot snapshot, string account, DateTimeOffset now)
        => snapshot.Values;
}

internal static class CtraderPrices
{
    public static PositionPnlDto ToPositionPnl(ProtoOAPositionUnrealizedPnL pnl, uint moneyDigits, decimal? usedMargin,
        ContractDto contract, string currency, string account, DateTimeOffset now) => new()
    {
        UnrealizedPnl = (double)CtraderUnits.ToMoney(pnl.NetUnrealizedPnL, moneyDigits),
    };
}
