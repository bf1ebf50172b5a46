/*
 * Groups an account's daily snapshots and cash movements under the account identifier; both lists
 * start empty.
 */
namespace CYRINO.Contracts.Entities;

public class AccountHistoryEntity {
  public string Account { get; set; } = string.Empty;
  public List<AccountDaySnapshotEntity> Days { get; set; } = [];
  public List<CashMovementEntity> CashMovements { get; set; } = [];
}
