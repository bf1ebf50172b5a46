/*
 * Hourly usage record for one license key id: the position lists for the period starting at
 * PeriodStart, plus nullable sent counts for each list.
 */
namespace CYRINO.Contracts.Entities;

public class BetaUsageHourEntity {
  public string LicenseKeyId { get; set; } = string.Empty;
  public DateTimeOffset PeriodStart { get; set; }
  public List<string> Positions { get; set; } = [];
  public List<string> FuturesOrOptionsPositions { get; set; } = [];
  public int? SentPositions { get; set; }
  public int? SentFuturesOrOptionsPositions { get; set; }
}
