/*
 * One daily profit-and-loss reading for an account at a point in time.
 */
namespace CYRINO.Contracts.Entities;

public class PnlSampleEntity
{
    public string Account { get; set; } = string.Empty;
    public DateTimeOffset Time { get; set; }
    public double DailyPnl { get; set; }
}
