/*
 * Holds one earnings report for a symbol and date. The EPS figures and the report instant are
 * nullable, so unknown values stay null.
 */
using CYRINO.Contracts.Enums;

namespace CYRINO.Contracts.Dtos.Calendar;

public class EarningsReportDto
{
    public string Symbol { get; set; } = string.Empty;
    public DateOnly Date { get; set; }
    public CalendarEventTime Time { get; set; }
    public DateTimeOffset? ReportedAt { get; set; }
    public decimal? EpsEstimate { get; set; }
    public decimal? EpsActual { get; set; }
    public decimal? EpsSurprisePercent { get; set; }
}
