/*
 * Earnings-history contract: one call fetches past earnings reports for a request, and a separate
 * call measures a request into history rows.
 */
using CYRINO.Contracts.Dtos.Calendar;
using CYRINO.Contracts.Requests.Calendar;

namespace CYRINO.Contracts.Interfaces.IManagers;

public interface IEarningsHistoryManager
{
    Task<IReadOnlyList<EarningsReportDto>> GetReportsAsync(GetEarningsHistoryRequest request, CancellationToken cancellationToken = default);
    Task<IReadOnlyList<EarningsHistoryRowDto>> MeasureAsync(MeasureEarningsHistoryRequest request, CancellationToken cancellationToken = default);
}
