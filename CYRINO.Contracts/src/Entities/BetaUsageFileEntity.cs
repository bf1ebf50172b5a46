/*
 * Container for a list of hourly usage records, empty by default.
 */
namespace CYRINO.Contracts.Entities;

public class BetaUsageFileEntity {
  public List<BetaUsageHourEntity> Hours { get; set; } = [];
}
