/*
 * Contract for pending alerts that OnTriggered adds, GetPending lists and Dismiss or DismissAll
 * remove; Changed carries no data.
 */
using CYRINO.Contracts.Dtos.PriceAlerts;

namespace CYRINO.Contracts.Interfaces.IManagers;

public interface IPriceAlertAlarmManager
{
    event Action? Changed;
    IReadOnlyList<PriceAlertDto> GetPending();
    void OnTriggered(PriceAlertDto alert);
    void Dismiss(string id);
    void DismissAll();
}
