/*
 * Sends one symbol's earnings reports together with its contract id; Reports defaults to an empty
 * list.
 */
using CYRINO.Contracts.Dtos.Calendar;

namespace CYRINO.Contracts.Requests.Calendar;

public class MeasureEarningsHistoryRequest
{
    public string Symbol { get; set; } = string.Empty;

    public int ConId { get; set; }

    public IReadOnlyList<EarningsReportDto> Reports { get; set; } = [];
}
