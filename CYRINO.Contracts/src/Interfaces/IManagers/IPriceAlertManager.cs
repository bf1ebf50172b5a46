/*
 * Contract for price alerts: list, create, move and delete them, bulk-delete the triggered ones
 * for an instrument with a returned count, and WatchAsync with a required token; two events report
 * list changes and each triggered alert.
 */
using CYRINO.Contracts.Dtos.PriceAlerts;
using CYRINO.Contracts.Requests.PriceAlerts;

namespace CYRINO.Contracts.Interfaces.IManagers;

public interface IPriceAlertManager
{
    event Action AlertsChanged;
    event Action<PriceAlertDto> AlertTriggered;
    IReadOnlyList<PriceAlertDto> GetAlerts();
    IReadOnlyList<PriceAlertDto> GetAlerts(string instrumentId);
    PriceAlertDto Create(CreatePriceAlertRequest request);
    PriceAlertDto Move(MovePriceAlertRequest request);
    void Delete(string id);
    int DeleteTriggered(string instrumentId);
    Task WatchAsync(CancellationToken cancellationToken);
}
