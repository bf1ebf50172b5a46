using CYRINO.Contracts.Helpers;
using CYRINO.Contracts.Interfaces.IManagers;
using CYRINO.Contracts.Requests.Calendar;
using Microsoft.Extensions.Hosting;

namespace CYRINO.App.Services;

/// <summary>
/// Loads this week's economic releases once at start, so the calendar and charts find them cached.
/// </summary>
public class EconomicCalendarPrefill : BackgroundService
{
    private readonly IEconomicEventManager _economicEventManager;
    private readonly TimeProvider _timeProvider;

    public EconomicCalendarPrefill(IEconomicEventManager economicEventManager, TimeProvider timeProvider)
    {
        _economicEventManager = economicEventManager;
        _timeProvider = timeProvider;
    }

    protected override async Task ExecuteAsync(CancellationToken stoppingToken)
    {
        var from = AccountPerformanceHelpers.GetWeekStart(DateOnly.FromDateTime(_timeProvider.GetLocalNow().DateTime));
        var request = new GetEconomicReleasesRequest { From = from, To = from.AddDays(6) };
        await foreach (var _ in _economicEventManager.GetReleasesAsync(request, stoppingToken))
        {
        }
    }
}
