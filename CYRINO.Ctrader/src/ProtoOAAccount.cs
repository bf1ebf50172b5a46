/*
 * Declares the enums that account-level cTrader Open API messages use: access rights, weekdays,
 * account and lifetime types, permission scopes, change operations, commission types, and balance
 * and bonus changes. Each member's number is the value exchanged with the server. Its OriginalName
 * attribute holds the protobuf name that Google.Protobuf reflection uses, for instance when a
 * message is formatted as JSON. Renumbering or renaming a member would therefore change how server
 * values are read and written.
 */
#pragma warning disable 1591, 0612, 3021, 8981
#region Designer generated code

using pb = global::Google.Protobuf;
using pbc = global::Google.Protobuf.Collections;
using pbr = global::Google.Protobuf.Reflection;
using scg = global::System.Collections.Generic;
#region Messages
/// <summary>
/// These are plain values, not flags: NoLogin (3) would pass HasFlag(CloseOnly) (1), so compare
/// with == instead.
/// </summary>
internal enum ProtoOAAccessRights {
  [pbr::OriginalName("FULL_ACCESS")] FullAccess = 0,
  [pbr::OriginalName("CLOSE_ONLY")] CloseOnly = 1,
  [pbr::OriginalName("NO_TRADING")] NoTrading = 2,
  [pbr::OriginalName("NO_LOGIN")] NoLogin = 3,
}

/// <summary>
/// The numbering differs from System.DayOfWeek, where Sunday is 0 and Monday is 1. A direct cast
/// therefore turns System.DayOfWeek.Sunday into None and leaves Sunday = 7 with no System
/// counterpart, so convert by name or with an explicit map.
/// </summary>
internal enum ProtoOADayOfWeek {
  [pbr::OriginalName("NONE")] None = 0,
  [pbr::OriginalName("MONDAY")] Monday = 1,
  [pbr::OriginalName("TUESDAY")] Tuesday = 2,
  [pbr::OriginalName("WEDNESDAY")] Wednesday = 3,
  [pbr::OriginalName("THURSDAY")] Thursday = 4,
  [pbr::OriginalName("FRIDAY")] Friday = 5,
  [pbr::OriginalName("SATURDAY")] Saturday = 6,
  [pbr::OriginalName("SUNDAY")] Sunday = 7,
}

/// <summary>
/// Hedged is 0, so default(ProtoOAAccountType) is Hedged.
/// </summary>
internal enum ProtoOAAccountType {
  [pbr::OriginalName("HEDGED")] Hedged = 0,
  [pbr::OriginalName("NETTED")] Netted = 1,
  [pbr::OriginalName("SPREAD_BETTING")] SpreadBetting = 2,
}

/// <summary>
/// No member has the value 0, so default(ProtoOAAccountLifetimeType) is an unnamed value whose
/// ToString() gives "0"; a switch over it needs a default branch.
/// </summary>
internal enum ProtoOAAccountLifetimeType {
  [pbr::OriginalName("UNLIMITED")] Unlimited = 1,
  [pbr::OriginalName("LIMITED_INACTIVITY")] LimitedInactivity = 2,
  [pbr::OriginalName("LIMITED_CREATION")] LimitedCreation = 3,
  [pbr::OriginalName("LIMITED_CREATION_FREE")] LimitedCreationFree = 4,
}

/// <summary>
/// Any value other than 0 or 1 has no name here and falls through a switch that only covers these
/// two members.
/// </summary>
internal enum ProtoOAClientPermissionScope {
  [pbr::OriginalName("SCOPE_VIEW")] ScopeView = 0,
  [pbr::OriginalName("SCOPE_TRADE")] ScopeTrade = 1,
}

/// <summary>
/// The value 2 has no member, so a 2 from the server stays a bare number after casting and matches
/// none of the three cases.
/// </summary>
internal enum ProtoOACrudOperation {
  [pbr::OriginalName("PROTO_OA_CREATE")] ProtoOaCreate = 1,
  [pbr::OriginalName("PROTO_OA_UPDATE")] ProtoOaUpdate = 3,
  [pbr::OriginalName("PROTO_OA_DELETE")] ProtoOaDelete = 4,
}

/// <summary>
///  Commission type (incorrect commission type will invalid any trade operation)
/// </summary>
internal enum ProtoOACommissionType {
  /// <summary>
  /// Commission per 1 000 000 units * USD_conversion_fee
  /// </summary>
  [pbr::OriginalName("USD_PER_MILLION_USD")] UsdPerMillionUsd = 1,
  /// <summary>
  /// Commission for each closed lot * USD_conversion_fee
  /// </summary>
  [pbr::OriginalName("USD_PER_LOT")] UsdPerLot = 2,
  /// <summary>
  /// % of deal value
  /// </summary>
  [pbr::OriginalName("PERCENTAGE_OF_VALUE")] PercentageOfValue = 3,
  /// <summary>
  /// Amount of quote currency per one lot for symbol, cannot be specified together with USD_PER_LOT and USD_PER_MILLION
  /// </summary>
  [pbr::OriginalName("QUOTE_CCY_PER_LOT")] QuoteCcyPerLot = 4,
}

/// <summary>
/// The numbers skip 2 and 23 to 26, so they cannot be used as array indexes. Direction also does
/// not follow parity: 7 and 8 are both deposits, 13 and 14 both withdrawals. Read the direction
/// from the member, not from odd or even values.
/// </summary>
internal enum ProtoOAChangeBalanceType {
  [pbr::OriginalName("BALANCE_DEPOSIT")] BalanceDeposit = 0,
  [pbr::OriginalName("BALANCE_WITHDRAW")] BalanceWithdraw = 1,
  [pbr::OriginalName("BALANCE_DEPOSIT_STRATEGY_COMMISSION_INNER")] BalanceDepositStrategyCommissionInner = 3,
  [pbr::OriginalName("BALANCE_WITHDRAW_STRATEGY_COMMISSION_INNER")] BalanceWithdrawStrategyCommissionInner = 4,
  [pbr::OriginalName("BALANCE_DEPOSIT_IB_COMMISSIONS")] BalanceDepositIbCommissions = 5,
  [pbr::OriginalName("BALANCE_WITHDRAW_IB_SHARED_PERCENTAGE")] BalanceWithdrawIbSharedPercentage = 6,
  [pbr::OriginalName("BALANCE_DEPOSIT_IB_SHARED_PERCENTAGE_FROM_SUB_IB")] BalanceDepositIbSharedPercentageFromSubIb = 7,
  [pbr::OriginalName("BALANCE_DEPOSIT_IB_SHARED_PERCENTAGE_FROM_BROKER")] BalanceDepositIbSharedPercentageFromBroker = 8,
  [pbr::OriginalName("BALANCE_DEPOSIT_REBATE")] BalanceDepositRebate = 9,
  [pbr::OriginalName("BALANCE_WITHDRAW_REBATE")] BalanceWithdrawRebate = 10,
  [pbr::OriginalName("BALANCE_DEPOSIT_STRATEGY_COMMISSION_OUTER")] BalanceDepositStrategyCommissionOuter = 11,
  [pbr::OriginalName("BALANCE_WITHDRAW_STRATEGY_COMMISSION_OUTER")] BalanceWithdrawStrategyCommissionOuter = 12,
  /// <summary>
  /// Withdrawing bonus funds by broker
  /// </summary>
  [pbr::OriginalName("BALANCE_WITHDRAW_BONUS_COMPENSATION")] BalanceWithdrawBonusCompensation = 13,
  [pbr::OriginalName("BALANCE_WITHDRAW_IB_SHARED_PERCENTAGE_TO_BROKER")] BalanceWithdrawIbSharedPercentageToBroker = 14,
  [pbr::OriginalName("BALANCE_DEPOSIT_DIVIDENDS")] BalanceDepositDividends = 15,
  [pbr::OriginalName("BALANCE_WITHDRAW_DIVIDENDS")] BalanceWithdrawDividends = 16,
  [pbr::OriginalName("BALANCE_WITHDRAW_GSL_CHARGE")] BalanceWithdrawGslCharge = 17,
  [pbr::OriginalName("BALANCE_WITHDRAW_ROLLOVER")] BalanceWithdrawRollover = 18,
  [pbr::OriginalName("BALANCE_DEPOSIT_NONWITHDRAWABLE_BONUS")] BalanceDepositNonwithdrawableBonus = 19,
  [pbr::OriginalName("BALANCE_WITHDRAW_NONWITHDRAWABLE_BONUS")] BalanceWithdrawNonwithdrawableBonus = 20,
  [pbr::OriginalName("BALANCE_DEPOSIT_SWAP")] BalanceDepositSwap = 21,
  [pbr::OriginalName("BALANCE_WITHDRAW_SWAP")] BalanceWithdrawSwap = 22,
  [pbr::OriginalName("BALANCE_DEPOSIT_MANAGEMENT_FEE")] BalanceDepositManagementFee = 27,
  [pbr::OriginalName("BALANCE_WITHDRAW_MANAGEMENT_FEE")] BalanceWithdrawManagementFee = 28,
  [pbr::OriginalName("BALANCE_DEPOSIT_PERFORMANCE_FEE")] BalanceDepositPerformanceFee = 29,
  [pbr::OriginalName("BALANCE_WITHDRAW_FOR_SUBACCOUNT")] BalanceWithdrawForSubaccount = 30,
  [pbr::OriginalName("BALANCE_DEPOSIT_TO_SUBACCOUNT")] BalanceDepositToSubaccount = 31,
  [pbr::OriginalName("BALANCE_WITHDRAW_FROM_SUBACCOUNT")] BalanceWithdrawFromSubaccount = 32,
  [pbr::OriginalName("BALANCE_DEPOSIT_FROM_SUBACCOUNT")] BalanceDepositFromSubaccount = 33,
  [pbr::OriginalName("BALANCE_WITHDRAW_COPY_FEE")] BalanceWithdrawCopyFee = 34,
  [pbr::OriginalName("BALANCE_WITHDRAW_INACTIVITY_FEE")] BalanceWithdrawInactivityFee = 35,
  [pbr::OriginalName("BALANCE_DEPOSIT_TRANSFER")] BalanceDepositTransfer = 36,
  [pbr::OriginalName("BALANCE_WITHDRAW_TRANSFER")] BalanceWithdrawTransfer = 37,
  /// <summary>
  /// Deposit of bonus money converted from non-withdrawable to withdrawable
  /// </summary>
  [pbr::OriginalName("BALANCE_DEPOSIT_CONVERTED_BONUS")] BalanceDepositConvertedBonus = 38,
  /// <summary>
  /// 39 is the highest named value; anything above it stays an unnamed number after casting.
  /// </summary>
  [pbr::OriginalName("BALANCE_DEPOSIT_NEGATIVE_BALANCE_PROTECTION")] BalanceDepositNegativeBalanceProtection = 39,
}

/// <summary>
/// BonusDeposit is 0, so default(ProtoOAChangeBonusType) reads as a deposit.
/// </summary>
internal enum ProtoOAChangeBonusType {
  [pbr::OriginalName("BONUS_DEPOSIT")] BonusDeposit = 0,
  [pbr::OriginalName("BONUS_WITHDRAW")] BonusWithdraw = 1,
}
#endregion

#endregion Designer generated code
